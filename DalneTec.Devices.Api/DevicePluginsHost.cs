using DalneTec.Common;
using DalneTec.Devices.Api.Level1;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using DalneTec.Devices.IOModules;
using DalneTec.Tags;
using CommonServiceLocator;

namespace DalneTec.Devices.Api
{
    /// <summary>
    /// This is the host class that can be used to access the instruments using MEF (Managed Extensibility Framework)
    /// </summary>
    [Export(typeof(IDevicePluginHost))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DevicePluginsHost : IDevicePluginHost
    {
        /// <summary>
        /// Holds the composition container
        /// </summary>
        private CompositionContainer _container;

        /// <summary>
        /// List with supported devices
        /// </summary>
        private List<SupportedDevice> _availableDevices;

        /// <summary>
        /// List with available plugins
        /// </summary>
        [ImportMany(AllowRecomposition = true)]
        public ExportFactory<Device, IDeviceMetaDataCapabilities>[] Factories { get; set; }

        [ImportMany]
        public ExportFactory<IDeviceSettingsUI, IDeviceMetaDataCapabilities>[] UISettingsFactories { get; set; }

        /// <summary>
        /// Gets all of the available/supported devices
        /// </summary>
        public IEnumerable<SupportedDevice> AvailableDevices
        {
            get => _availableDevices;
        }

        /// <summary>
        /// This method will start the MEF composition
        /// </summary>
        private void Compose()
        {
            try
            {
                var catalog = new DirectoryCatalog(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DalneTec.Devices.*.dll");

                var exportProvider = new ComposablePartExportProvider();
                _container = new CompositionContainer(catalog, exportProvider);

                // The export provider needs the container as its source before anything is
                // resolved; this is set through reflection by property name, so a renamed or
                // missing property fails here and is only logged.
                exportProvider.GetType().GetProperty("SourceProvider").SetValue(exportProvider, _container);
            }
            catch (Exception ex)
            {
                // A load failure is logged and swallowed, leaving the container null, so every
                // later lookup on this host will throw.
                ErrorLogService.Error(GetType(), "Exception when attempting to load a DLL", ex, "Compose");
            }
        }

        /// <summary>
        /// This function will return the device type without the version number at the end
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static string GetDeviceType(string type)
        {
            // Special case for SDS
            if((int)ServiceLocator.Current.GetInstance<SettingsBase>().ProductCode == 600)
            {
                if (type == "BelCamera" || type == "FTIEA")
                {
                    // Product code 600 sends these two camera types to the SDS settings screen;
                    // this check runs first so they never fall through to the shared
                    // CameraSettings.
                    return "SDSCameraSettings"; // If we are in SDS mode, we want to use the SDSCameraSettings not the CameraSettings
                }
            } // Otherwise, we want to use the CameraSettings

            // These camera types share one settings screen, so their settings UI and metadata are
            // looked up under CameraSettings rather than their own type.
            if (type == "ARC" || type == "ARCBorescope" || type == "FTIEA" || type == "BelCamera" || type == "DanuCamera") 
            {
                return "CameraSettings";
            }

            return type;
        }

        /// <summary>
        /// Starts the host
        /// </summary>
        public void Run()
        {
            // Composition must finish before the device list is built, because that list reads the
            // factories from the container.
            Compose();

            BuildAvailableDevices();
        }

        /// <summary>
        /// Gets a device instance matching the given type
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public Device GetDeviceInstance(string deviceType)
        {
            Device device = null;

            // Factories are read from the container's shared host instance rather than this
            // object, so lookups use the instance whose imports the container satisfied.
            var factory = ((DevicePluginsHost)_container.GetExportedValue<IDevicePluginHost>()).Factories.FirstOrDefault(f => f.Metadata.DeviceType == deviceType);
            if (factory != null)
            {
                // Each call creates a new device instance; the type must match the plugin metadata
                // exactly, and no match yields null after logging.
                device = factory.CreateExport().Value;
            }
            else
            {
                ErrorLogService.Error(GetType(), "Device API not found for type " + deviceType, "GetDeviceInstance");
            }

            return device;
        }

        /// <summary>
        /// Gets the requested device settings display UI
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public IDeviceSettingsUI GetDeviceSettingsUI(Device device)
        {
            if (device == null)
            {
                return null;
            }

            IDeviceSettingsUI settingsUI = null;

            var factory = ((DevicePluginsHost)_container.GetExportedValue<IDevicePluginHost>()).
                UISettingsFactories.FirstOrDefault(f => f.Metadata.DeviceType == GetDeviceType(device.GetDeviceType()));
            if(factory != null)
            {
                settingsUI = factory.CreateExport().Value;
                // The new screen is bound to the device passed in before it is handed back.
                settingsUI.Device = device;
            }
            else
            {
                ErrorLogService.Error(GetType(), "Device Settings UI not found for type " + device.GetDeviceType(), "GetDeviceSettingsUI");
            }

            return settingsUI;
        }

        /// <summary>
        /// Gets metadata of specific device type
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public IDeviceMetaDataCapabilities GetDeviceMetadata(string deviceType)
        {
            // Null or empty types return null rather than searching the plugins.
            if (string.IsNullOrEmpty(deviceType))
            {
                return null;
            }

            return ((DevicePluginsHost)_container.GetExportedValue<IDevicePluginHost>()).
                Factories.FirstOrDefault(f => f.Metadata.DeviceType == GetDeviceType(deviceType))?.Metadata;
        }

        public IEnumerable<Device> GetAvailableDeviceApis()
        {
            var devices = new List<Device>();

            var host = (DevicePluginsHost)_container.GetExportedValue<IDevicePluginHost>();

            foreach (var deviceGetter in host.Factories)
            {
                try
                {
                    // A plugin that throws while being created is logged and left out, so one
                    // faulty assembly does not stop the rest from loading.
                    var deviceApi = deviceGetter.CreateExport().Value;
                    devices.Add(deviceApi);
                }
                catch (Exception ex)
                {
                    ErrorLogService.Error(GetType(), "Error creating plugin", ex, "GetAvailableDeviceApis");
                }
            }

            return devices;
        }

        /// <summary>
        /// Build the list of available devices
        /// </summary>
        private void BuildAvailableDevices()
        {
            _availableDevices = new List<SupportedDevice>();
            var host = (DevicePluginsHost)_container.GetExportedValue<IDevicePluginHost>();

            foreach (var deviceGetter in host.Factories)
            {
                try
                {
                    var deviceApi = deviceGetter.CreateExport().Value;
                    // One plugin may contribute several supported devices; a plugin that fails to
                    // construct adds none.
                    _availableDevices.AddRange(deviceApi.SupportedDevices);
                }
                catch (Exception ex)
                {
                    ErrorLogService.Error(GetType(), "Error creating plugin", ex, "BuildAvailableDevices");
                }
            }

            // Sort alphabetically
            _availableDevices = _availableDevices.OrderBy(x => x.DisplayName).ToList();
        }
    }
}

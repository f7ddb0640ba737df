/*
 * Keeps a shared list of device entries built from the stored device settings through a plugin
 * host, and keeps those devices connected from a background thread. The constructor connects every
 * configured device, then starts that thread. Every sweep, the thread retries disconnected
 * devices, registers tags once a device first connects, and updates an uptime tag. On shutdown it
 * disconnects the devices before returning. Callers add, remove, change, register and unregister
 * devices at runtime, and discover new ones through the plugins. All of these share the static
 * connected list, guarded by one reader/writer lock, and the stored device settings, which raise
 * change notifications.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Ports;
using System.Net;
using System.Runtime;
using System.Runtime.InteropServices;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.DeviceInformation;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;
using DalneTec.Devices.Api.Level1;
using DalneTec.Tags;
using OpenCvSharp;

namespace DalneTec.Devices.Api
{
    /// <summary>
    /// Almost all state is static, so it is shared by every instance. Constructing a second
    /// instance replaces the plugin host, the tag creator and the cached device settings that the
    /// first instance also uses.
    /// </summary>
    public class DeviceService : IDisposable
    {
        /// <summary>
        /// Minimum gap, in seconds, between two connection attempts on the same disconnected
        /// device.
        /// </summary>
        private const int ReconnectIntervalSeconds = 5;
        private static DevicePluginsHost? _devicePluginsHost;
        /// <summary>
        /// Cached copy of the settings' DeviceSettings. It is replaced whenever SettingChanged
        /// reports a new value.
        /// </summary>
        private static DeviceSettings _deviceSettings = null!;
        /// <summary>
        /// Live entries for the devices this service manages. Reads and writes go through
        /// _listReadWriteLockSlim, and callers find entries by device name.
        /// </summary>
        private static readonly DeviceInformationList _connectedDeviceInfoList = [];
        /// <summary>
        /// Filled by OnDevicesDiscovered while DiscoverDevices runs, and cleared at the start of
        /// each discovery.
        /// </summary>
        private static readonly DeviceInformationList _discoveredDeviceInfoList = [];
        /// <summary>
        /// Settings UIs keyed by device name. GetDeviceSettingsUI creates them when first asked
        /// for, and RemoveDeviceSettingsUI and Dispose dispose them.
        /// </summary>
        private static readonly Dictionary<string, IDeviceSettingsUI> _deviceSettingsUIs = [];
        /// <summary>
        /// Created with the default policy, which does not allow recursion, so one thread must not
        /// enter the read lock twice. ExecuteWithReadLock checks for this.
        /// </summary>
        private static readonly ReaderWriterLockSlim _listReadWriteLockSlim = new ReaderWriterLockSlim();

        /// <summary>
        /// Tracks transiently-registered device configurations by device name.
        /// </summary>
        private static readonly Dictionary<string, DeviceConfiguration> _transientDeviceConfigurations = new Dictionary<string, DeviceConfiguration>();

        /// <summary>
        /// Fires when a transient device is registered or unregistered.
        /// </summary>
        public static event EventHandler? TransientDeviceListChanged;

        /// <summary>
        /// Fires after a device is successfully registered.
        /// </summary>
        public static event EventHandler<DeviceRegisteredEventArgs>? DeviceRegistered;

        private readonly SettingsBase _settings;
        private bool _isDisposed;
        /// <summary>
        /// Runs DeviceManagementLoop until _cancellationTokenSource is cancelled by Dispose.
        /// </summary>
        private readonly Thread _deviceManagementThread;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private static TagCreator _tagCreator = null!;

        /// <summary>
        /// The order matters. The plugin host must be running and _deviceSettings set before
        /// ConnectDevices, because ConnectDevice asks the host for instances. The Status tag is
        /// added before it is set to true, and the management thread starts last, after the list is
        /// filled.
        /// </summary>
        public DeviceService(SettingsBase settings, TagCreator tagCreator)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _tagCreator = tagCreator;
            _devicePluginsHost = new DevicePluginsHost();
            _devicePluginsHost.Run();
            _settings = settings;
            SettingChangedEventManager.AddHandler(_settings, SettingChanged);
            _deviceSettings = _settings.DeviceSettings;
            
            // Adds the Application/Status tag, which is set to true once startup finishes and to
            // false in Dispose.
            tagCreator.AddTag(TagId.TagIdFromString("Application", "Status"), "Command for status", true, false, true, TagAccess.Read, null, TagStatus.StatusTag, false, false);
            // Only builds the list entries; the actual Connect calls happen in the management
            // loop.
            ConnectDevices(tagCreator);
            _deviceManagementThread = new Thread(DeviceManagementLoop);
            tagCreator.UpdateTag(TagId.TagIdFromString("Application", "Status"), true);
            _deviceManagementThread.Start(_cancellationTokenSource.Token);
        }

        public IEnumerable<SupportedDevice> AvailableDevices => _devicePluginsHost!.AvailableDevices;

        /// <summary>
        /// Runs on its own thread. Each sweep handles every enabled device about every 200 ms plus
        /// the time the device calls take. After cancellation, it loops until every device reports
        /// disconnected or the time limit is reached.
        /// </summary>
        private void DeviceManagementLoop(object? cancellationTokenObj)
        {
            var cancellationToken = (CancellationToken)cancellationTokenObj!;
            // The uptime tag is added straight to the TagStore from the service locator, not
            // through the TagCreator.
            TagStore TagStoreInstance = ServiceLocator.Current.GetInstance<TagStore>();
            var serviceUptimeTag = TagId.TagIdFromString("Application", "UptimeDevSrvc");
            var tagSysUptime = new Tag(serviceUptimeTag, "Device Service System Uptime", typeof(int), 0, 0, 100, TagState.Unknown, TagAccess.ReadWrite, TagUserLevel.Customer, TagStatus.StatusTag, false, true, true);
            TagStoreInstance.AddTag(tagSysUptime);
            // Measures the service's uptime, which is published each sweep in whole seconds.
            var sysWatch = Stopwatch.StartNew();

            try
            {
                // Cancellation is only checked here, so a sweep that has started always runs to
                // the end.
                while (!cancellationToken.IsCancellationRequested)
                {
                    // Each device is handled in its own try block, so a device call that throws
                    // cannot leave the read lock held or end the thread.
                    _listReadWriteLockSlim.EnterReadLock();

                    foreach (var deviceInfo in _connectedDeviceInfoList)
                    {
                        try
                        {
                            if (deviceInfo == null)
                            {
                                continue;
                            }

                            if (deviceInfo.DeviceInstance is not DalneTec.Devices.Api.Level1.Device device)
                            {
                                continue;
                            }

                            if (!deviceInfo.IsEnable)
                            {
                                continue; // Skip processing if the device is disabled
                            }

                            // Example: a device seen as disconnected at t=0 is tried once elapsed
                            // passes 5 s. With 200 ms sweeps, that is the first sweep after t=5 s.
                            if (device.GetConnectionStatus() == DeviceLevel1Enumerations.ConnectionStatus.Disconnected)
                            {
                                var elapsed = DateTime.Now.Subtract(deviceInfo.LastConnectAttempt);
                                if (elapsed.TotalSeconds > ReconnectIntervalSeconds)
                                {
                                    try
                                    {
                                        // Set before Connect, so that the interval still applies
                                        // if Connect throws.
                                        deviceInfo.LastConnectAttempt = DateTime.Now;
                                        device.Connect();
                                    }
                                    catch
                                    {
                                        // Connection attempt failed -- will retry after interval
                                    }

                                    // Set again after Connect returns, so a Connect that blocks
                                    // for a long time does not cause another attempt on the very
                                    // next sweep.
                                    deviceInfo.LastConnectAttempt = DateTime.Now;
                                }
                            }
                            else if (device.GetConnectionStatus() == DeviceLevel1Enumerations.ConnectionStatus.Connected)
                            {
                                deviceInfo.SubType = deviceInfo.SubType;
                            }

                            // FirstConnect starts true in each entry ConnectDevice builds. Tags
                            // are registered once per entry, so an entry rebuilt by ChangeDevices
                            // registers its tags again when it reconnects.
                            if (deviceInfo.FirstConnect && device.IsConnected)
                            {
                                device.RegisterAllTags();
                                deviceInfo.FirstConnect = false;

                                // CompactOnce tells the next full blocking collection to compact
                                // the large object heap. The forced, blocking, compacting
                                // generation-2 collection just below then uses that setting.
                                GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                                GC.Collect(2, GCCollectionMode.Forced, true, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A device call that fails is tried again on the next sweep; the
                            // other devices are still handled and the read lock is released below.
                            ErrorLogService.Error(GetType(), $"Device management failed for {deviceInfo.Name}", ex, "DeviceManagementLoop");
                        }
                    }

                    _listReadWriteLockSlim.ExitReadLock();

                    Thread.Sleep(200); //This is the only way to get the real connection status, cannot use the GetConnectionStatus function because its an event based system the status change is not instanteous (Example getconstatus returns "CONNECTED", but the log is "Disconnection").

                    // Integer division gives whole seconds; for example, 12,345 ms is published as
                    // 12.
                    TagStoreInstance.UpdateTag(serviceUptimeTag, (int)(sysWatch.ElapsedMilliseconds / 1000));
                }
            }
            catch (OperationCanceledException)
            {
                // Note : Expected operation cancelled exception during app close
            }

            // Disconnect devices
            _listReadWriteLockSlim.EnterReadLock();
            int disconnectCount = 0;
            Stopwatch watch = Stopwatch.StartNew();

            // Every pass counts again from zero. A device counts as done when its entry is null or
            // not a Level1 device, when it is disabled, or when it reports Disconnected. A
            // connected device is sent Disconnect and is not counted until a later pass sees it
            // disconnected. Any other status is neither counted nor acted on.
            while (disconnectCount != _connectedDeviceInfoList.Count)
            {
                disconnectCount = 0;
                foreach (var deviceInfo in _connectedDeviceInfoList)
                {
                    if (deviceInfo == null)
                    {
                        disconnectCount++;
                        continue;
                    }

                    if (deviceInfo.DeviceInstance is not DalneTec.Devices.Api.Level1.Device device)
                    {
                        disconnectCount++;
                        continue;
                    }

                    if (deviceInfo.IsEnable)
                    {
                        if (device.GetConnectionStatus() == DeviceLevel1Enumerations.ConnectionStatus.Connected)
                        {
                            try { device.Disconnect(); } catch { /* DeviceService may be disposed during app shutdown */ }

                        }
                        else if (device.GetConnectionStatus() == DeviceLevel1Enumerations.ConnectionStatus.Disconnected)
                        {
                            disconnectCount++;
                        }
                    }
                    else
                    {
                        disconnectCount++;
                    }

                    // Each device adds 100 ms to a pass. With three devices, one pass takes at
                    // least 300 ms before the time limit is checked.
                    Thread.Sleep(100);
                }

                if (watch.ElapsedMilliseconds > 15000) //To prevent the Runtime from hanging at the end incase a device not responding to disconnection, then the process is suicided after waiting 15 seconds
                {
                    Process.GetCurrentProcess().Kill();
                }
            }

            _listReadWriteLockSlim.ExitReadLock();
        }

        /// <summary>
        /// Adds an entry for each stored configuration the plugin host can create an instance for.
        /// Configurations whose type has no instance are skipped without any log entry.
        /// </summary>
        private void ConnectDevices(TagCreator tagCreator)
        {
            foreach (var deviceConfig in _deviceSettings.Devices)
            {
                var deviceInfo = ConnectDevice(deviceConfig, tagCreator);
                if (deviceInfo != null)
                {
                    _listReadWriteLockSlim.EnterWriteLock();
                    _connectedDeviceInfoList.Add(deviceInfo);
                    _listReadWriteLockSlim.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Only builds the instance and its list entry. It does not call Connect; the management
        /// loop does that on its next sweep. It returns null when the plugin host gives no instance
        /// for the configured type.
        /// </summary>
        private DeviceInformation? ConnectDevice(DeviceConfiguration deviceConfiguration, TagCreator tagCreator, Device? existingInstance = null)
        {
            DeviceInformation? device = null;
            var deviceType = deviceConfiguration.DeviceType;
            var subType = deviceConfiguration.DeviceSubType;
            var settings = LoadDeviceCommSettings(deviceConfiguration);
            
            if (settings != null)
            {
                ErrorLogService.Info(GetType(), $"Connecting To Device. Name : {settings.UserDeviceName}, Address : {settings.GetConnectionIdentity()}", "ConnectDevice");

                var deviceInstance = _devicePluginsHost!.GetDeviceInstance(deviceType);
                if (deviceInstance != null)
                {
                    // Camera devices get the VideoService from the service locator before they are
                    // set up.
                    if (deviceInstance is DalneTec.Devices.Api.Level2.CameraBase cameraBase)
                    {
                        cameraBase.VideoService = ServiceLocator.Current.GetInstance<VideoService>();
                    }
                    // The instance gets its comms settings, configuration, tag creator and
                    // settings folder here, before the entry is built. GetConnectionStatus below
                    // therefore reads a fully set-up instance.
                    deviceInstance.SetCommsSettings(settings);
                    deviceInstance.DeviceConfiguration = deviceConfiguration;
                    deviceInstance.TagCreator = tagCreator;
                    deviceInstance.SettingsPath = _settings.SettingsFolder;
                    device = new DeviceInformation
                    {
                        Name = settings.UserDeviceName,
                        Type = deviceType,
                        IpAddress = settings.GetConnectionIdentity(),
                        Port = deviceConfiguration.Port.ToString(),
                        DeviceInstance = deviceInstance,
                        ConnectionStatus = deviceInstance.GetConnectionStatus().ToString(),
                        IsEnable = settings.IsDeviceEnable,
                        SubType = subType,
                        ComChannel = deviceConfiguration.ComChannel,
                        LmgAddress = deviceConfiguration.LmgAddress,
                        CardChannel = deviceConfiguration.CardChannel,
                        BaudRate = deviceConfiguration.BaudRate,
                        DataBits = deviceConfiguration.DataBits,
                        Parity = deviceConfiguration.Parity,
                        StopBits = deviceConfiguration.StopBits,
                        LastConnectAttempt = DateTime.Now.AddSeconds(-60), // Note : Setting first connection time, so that it tries to connect to the device immediately during connection management loop
                        FirstConnect = true
                    };
                }
            }

            return device;
        }

        /// <summary>
        /// Disconnect runs on a background task under a lock on the device, and this method does
        /// not wait for it. Tags are deregistered and the settings UI removed right away, and
        /// exceptions from the task are not caught by this try.
        /// </summary>
        private static void DisconnectDevice(DalneTec.Devices.Api.Level1.Device device)
        {
            try
            {
                if (device != null)
                {
                    _ = Task.Run(() => { lock (device) { device.Disconnect(); } }); // Note : Dispose, Deregistering tags and destroying settings UI is to be done after the device is completely disconnected in background
                    device.DeregisterAllTags();
                    RemoveDeviceSettingsUI(device.DeviceConfiguration.DeviceName);
                    ErrorLogService.Info(typeof(DeviceService), $"Device Disconnection succeeded To : {device.TagIdPrefix}", "DisconnectDevice");
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(typeof(DeviceService), $"Device Disconnection to {device.TagIdPrefix} failed", ex, "DisconnectDevice");
            }
        }

        /// <summary>
        /// Chooses the comms settings by device type. "LMG" gets serial settings cast from the
        /// stored integer fields. A Virtual-category plugin builds its own settings. Any other
        /// type, or a virtual plugin that returns null, gets TCP settings from the stored network
        /// fields.
        /// </summary>
        private static CommsSettings? LoadDeviceCommSettings(DeviceConfiguration deviceConfiguration)
        {
            if (deviceConfiguration.DeviceType == "LMG")
            {
                return new LmgSerialCommsSettings(deviceConfiguration.LmgAddress, (LmgSerialCommsSettings.LmgCardChannel)deviceConfiguration.CardChannel, deviceConfiguration.ComChannel, (SerialCommsSettings.SerialBaudRate)deviceConfiguration.BaudRate, (SerialCommsSettings.SerialDataBit)deviceConfiguration.DataBits, (Parity)deviceConfiguration.Parity, (StopBits)deviceConfiguration.StopBits, deviceConfiguration.DeviceName, deviceConfiguration.IsEnabled);
            }
            else
            {
                var metaData = _devicePluginsHost!.GetDeviceMetadata(deviceConfiguration.DeviceType);
                if (metaData?.Category == DeviceCategory.Virtual)
                {
                    var deviceInstance = _devicePluginsHost.GetDeviceInstance(deviceConfiguration.DeviceType);
                    if (deviceInstance != null)
                    {
                        var settings = deviceInstance.CreateCommsSettings(deviceConfiguration);
                        if (settings != null) return settings;
                        ErrorLogService.Warn(typeof(DeviceService), $"LoadDeviceCommSettings: Virtual device '{deviceConfiguration.DeviceType}' returned null CommsSettings", "LoadDeviceCommSettings");
                    }
                }

                return new TCPCommsSettings(deviceConfiguration.IPAddress, deviceConfiguration.Port, deviceConfiguration.SubnetMask, deviceConfiguration.Gateway, deviceConfiguration.IPMode, deviceConfiguration.DeviceName, deviceConfiguration.IsEnabled, deviceConfiguration.DeviceType, deviceConfiguration.DeviceSubType);
            }
        }

        /// <summary>
        /// Assigning the property stores the current configuration through the settings object.
        /// Failures are logged, not thrown.
        /// </summary>
        private void SaveDeviceSettings()
        {
            try
            {
                _settings.DeviceSettings = _deviceSettings;
                ErrorLogService.Info(GetType(), "Device settings saved", "SaveDeviceSettings");
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error saving device settings", ex, "SaveDeviceSettings");
            }
        }

        /// <summary>
        /// Searches are awaited one plugin API at a time, each with 10000 as its second argument,
        /// while OnDevicesDiscovered adds results to the shared discovered list.
        /// </summary>
        public async Task<List<DalneTec.Common.DeviceInformation.DeviceInformation>> DiscoverDevices(string[]? filters = null)
        {
            _discoveredDeviceInfoList.Clear();
            var deviceAPIs = _devicePluginsHost!.GetAvailableDeviceApis();
            foreach (var deviceApi in deviceAPIs)
            {
                await deviceApi.BeginSearchDevices(OnDevicesDiscovered, 10000);
            }

            var filteredList = new List<DalneTec.Common.DeviceInformation.DeviceInformation>();
            filteredList.AddRange(_discoveredDeviceInfoList);

            // With no filters, every discovered entry is returned, including those with no IP
            // address. With filters, an entry stays only if its SubType equals one of the filters
            // and its IpAddress is not empty. Example: filters ["A"] and entries [A with an IP, B
            // with an IP, A with no IP] leave only the first entry.
            if (filters != null && filters.Length > 0)
            {
                for (int j = 0; j < filteredList.Count; j++)
                {
                    bool toRemove = true;
                    var deviceInfo = filteredList[j];

                    for (int i = 0; i < filters.Length; i++)
                    {
                        if (filters[i] == deviceInfo.SubType)
                        {
                            toRemove = false;
                            break;
                        }
                    }

                    if (toRemove || string.IsNullOrEmpty(filteredList[j].IpAddress))
                    {
                        filteredList.RemoveAt(j);
                        // Steps back so that the entry moved into index j by RemoveAt is checked
                        // next.
                        j--;
                    }
                }
            }

            return filteredList;
        }

        /// <summary>
        /// Builds the settings UI for a connected device the first time it is asked for and caches
        /// it by name. It returns null when the name lookup gives no entry.
        /// </summary>
        public static IDeviceSettingsUI? GetDeviceSettingsUI(string device)
        {
            _listReadWriteLockSlim.EnterReadLock();
            DeviceInformation? deviceInfo = _connectedDeviceInfoList[device];
            _listReadWriteLockSlim.ExitReadLock();
            if (deviceInfo == null)
            {
                return null;
            }

            if (_deviceSettingsUIs.ContainsKey(device) == false)
            {
                var deviceSettingsUI = _devicePluginsHost!.GetDeviceSettingsUI(deviceInfo.DeviceInstance as Device);
                _deviceSettingsUIs.Add(device, deviceSettingsUI);
            }

            if (_deviceSettingsUIs.TryGetValue(device, out var settingsUI))
            {
                return settingsUI;
            }

            return null;
        }

        /// <summary>
        /// Disposes the cached UI, if it is disposable, before dropping it, so the next request
        /// builds a new one.
        /// </summary>
        private static void RemoveDeviceSettingsUI(string deviceName)
        {
            if (_deviceSettingsUIs.TryGetValue(deviceName, out var settingsUI))
            {
                (settingsUI as IDisposable)?.Dispose();
                _deviceSettingsUIs.Remove(deviceName);
            }
        }

        // Helper to avoid repeating enter/exit lock patterns - supports recursion
        private static T ExecuteWithReadLock<T>(Func<T> action)
        {
            bool needsLock = !_listReadWriteLockSlim.IsReadLockHeld && !_listReadWriteLockSlim.IsWriteLockHeld;
            if (needsLock)
                _listReadWriteLockSlim.EnterReadLock();
            
            try
            {
                return action();
            }
            finally
            {
                if (needsLock)
                    _listReadWriteLockSlim.ExitReadLock();
            }
        }

        public Device? GetDevice(string deviceName)
        {
            return ExecuteWithReadLock(() =>
            {
                DeviceInformation? deviceInfo = _connectedDeviceInfoList[deviceName];
                return deviceInfo?.DeviceInstance as Device;
            });
        }

        /// <summary>
        /// Returns null unless the named device is a camera and reports itself connected.
        /// </summary>
        public TemperatureCorrection? GetTemperatureCorrection(string deviceName)
        {
            var device = GetDevice(deviceName) as DalneTec.Devices.Api.Level2.CameraBase;
            if (device == null || device.IsConnected == false)
            {
                return null;
            }

            return device.TemperatureCorrection;
        }

        /// <summary>
        /// Returns the first connected entry whose IpAddress string exactly equals the argument.
        /// Serial devices store their connection identity in that field.
        /// </summary>
        public static Device? FindDeviceByIP(string ipAddress)
        {
            return ExecuteWithReadLock(() =>
            {
                var devInfo = _connectedDeviceInfoList.FirstOrDefault(x => x.IpAddress == ipAddress);
                return devInfo?.DeviceInstance as Device;
            });
        }

        public DeviceConfiguration GetDeviceConfiguration(string deviceName)
        {
            if (string.IsNullOrWhiteSpace(deviceName))
            {
                return new DeviceConfiguration(); // Return invalid configuration for guard clause
            }

            // Fast path: Check transient storage first (O(1) vs O(n) LINQ scan)
            if (_transientDeviceConfigurations.TryGetValue(deviceName, out var transientConfig))
            {
                return transientConfig;
            }

            var config = _deviceSettings.Devices.FirstOrDefault(x => x.DeviceName == deviceName);
            if (config != null)
            {
                return config;
            }

            return new DeviceConfiguration(); // Return invalid configuration
        }

        /// <summary>
        /// Only TCP results are kept. A missing IP becomes an empty string, and a missing subnet
        /// mask becomes 255.255.0.0.
        /// </summary>
        private void OnDevicesDiscovered(IEnumerable<CommsSettings> listCommsSettings)
        {
            foreach (var commSettings in listCommsSettings)
            {
                if (commSettings is TCPCommsSettings tcpCommsSettings)
                {
                    string macAddress = string.Empty;
                    string ipAddress = string.Empty;
                    string subnetMask;

                    if (tcpCommsSettings.DeviceMACAddress != null)
                    {
                        // Writes the bytes as uppercase two-digit hex joined by hyphens; for
                        // example, bytes 0x00, 0x1A, 0x2B give "00-1A-2B".
                        var bytes = tcpCommsSettings.DeviceMACAddress.GetAddressBytes();
                        for (int i = 0; i < bytes.Length; i++)
                        {
                            macAddress += bytes[i].ToString("X2");
                            if (i != bytes.Length - 1)
                            {
                                macAddress += "-";
                            }
                        }
                    }

                    if (tcpCommsSettings.DeviceIPAddress != null)
                    {
                        ipAddress = tcpCommsSettings.DeviceIPAddress.ToString();
                    }

                    subnetMask = tcpCommsSettings.DeviceSubnetMask != null ? tcpCommsSettings.DeviceSubnetMask.ToString() : "255.255.0.0";

                    // Duplicates are removed by IP address, so the first report of an address
                    // wins. Results with no IP all share the empty string, so only the first of
                    // them is kept.
                    if (_discoveredDeviceInfoList.FirstOrDefault(x => x.IpAddress == ipAddress) == null)
                    {
                        _discoveredDeviceInfoList.Add(new DalneTec.Common.DeviceInformation.DeviceInformation
                        {
                            Port = tcpCommsSettings.DevicePort.ToString(),
                            Type = tcpCommsSettings.DeviceType,
                            SubType = tcpCommsSettings.DeviceSubType,
                            MacAddress = macAddress,
                            IpAddress = ipAddress,
                            SubnetMask = subnetMask,
                            IPMode = (int)tcpCommsSettings.DeviceIPMode
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the static cache in step when the whole DeviceSettings object is replaced. Changes
        /// made inside the existing object need no refresh.
        /// </summary>
        private void SettingChanged(object? sender, SettingChangedEventArgs eventArgs)
        {
            if (eventArgs.SettingName == nameof(SettingsBase.DeviceSettings))
            {
                _deviceSettings = _settings.DeviceSettings;
            }
        }

        /// <summary>
        /// Builds a configuration from an entry's string form. Fields that fail to parse keep the
        /// defaults of a new DeviceConfiguration, and the gateway is set to four zero bytes. The
        /// configuration is stored before connecting, so it stays stored even when ConnectDevice
        /// returns null.
        /// </summary>
        private void AddDevice(string strDeviceInfo)
        {
            if (!string.IsNullOrEmpty(strDeviceInfo))
            {
                var deviceInfo = DeviceInformation.FromString(strDeviceInfo);
                var deviceConfig = new DeviceConfiguration { DeviceName = deviceInfo.Name };

                if (IPAddress.TryParse(deviceInfo.IpAddress, out var ipAddress))
                {
                    deviceConfig.IPAddress = ipAddress;
                }

                if (int.TryParse(deviceInfo.Port, out var port))
                {
                    deviceConfig.Port = port;
                }

                if (IPAddress.TryParse(deviceInfo.SubnetMask, out var subnetMask))
                {
                    deviceConfig.SubnetMask = subnetMask;
                }

                deviceConfig.Gateway = new IPAddress(new byte[4]);
                deviceConfig.DeviceType = deviceInfo.Type;
                deviceConfig.DeviceSubType = deviceInfo.SubType;
                deviceConfig.IPMode = (IPMode)deviceInfo.IPMode;
                deviceConfig.IsEnabled = true;
                deviceConfig.ComChannel = deviceInfo.ComChannel;
                deviceConfig.LmgAddress = deviceInfo.LmgAddress;
                deviceConfig.CardChannel = deviceInfo.CardChannel;
                deviceConfig.BaudRate = deviceInfo.BaudRate;
                deviceConfig.DataBits = deviceInfo.DataBits;
                deviceConfig.Parity = deviceInfo.Parity;
                deviceConfig.StopBits = deviceInfo.StopBits;

                _deviceSettings.AddDeviceConfiguration(deviceConfig);

                var deviceInfoNew = ConnectDevice(deviceConfig, _tagCreator);
                if (deviceInfoNew != null)
                {
                    _listReadWriteLockSlim.EnterWriteLock();
                    _connectedDeviceInfoList.Add(deviceInfoNew);
                    _listReadWriteLockSlim.ExitWriteLock();
                }

                _deviceSettings.OnConfigurationChanged(deviceConfig, DeviceChangeType.Add);
            }
        }

        /// <summary>
        /// Takes a comma-separated list of names without trimming, so "a, b" looks for "a" and "
        /// b". Names with no connected entry are skipped. The read lock is released between finding
        /// an entry and removing it under the write lock.
        /// </summary>
        private static void RemoveDevice(string strDeviceNames)
        {
            var deviceNames = strDeviceNames.Split(',');

            for (int i = 0; i < deviceNames.Length; i++)
            {
                var deviceName = deviceNames[i];
                _listReadWriteLockSlim.EnterReadLock();
                var deviceInformation = _connectedDeviceInfoList.Find(p => deviceName == p.Name);
                _listReadWriteLockSlim.ExitReadLock();

                if (deviceInformation != null)
                {
                    DisconnectDevice(deviceInformation.DeviceInstance as Device);
                    _listReadWriteLockSlim.EnterWriteLock();
                    _connectedDeviceInfoList.Remove(deviceInformation);
                    _listReadWriteLockSlim.ExitWriteLock();
                    // The stored configuration is removed as well, so the device is not created
                    // again at the next startup.
                    var deviceConfig = _deviceSettings.Devices.FirstOrDefault(x => x.DeviceName == deviceInformation.Name);
                    if (deviceConfig != null)
                    {
                        _deviceSettings.RemoveDeviceConfiguration(deviceConfig);
                        _deviceSettings.OnConfigurationChanged(deviceConfig, DeviceChangeType.Remove);
                    }
                }
            }
        }

        public List<DalneTec.Common.DeviceInformation.DeviceInformation> GetDevicesInformation()
        {
            // Returns a new list under the read lock. The entries in it are the same objects held
            // in the connected list.
            return ExecuteWithReadLock(() => new List<DalneTec.Common.DeviceInformation.DeviceInformation>(_connectedDeviceInfoList));
        }

        /// <summary>
        /// Refreshes each entry's SubType and ConnectionStatus text from its live instance before
        /// returning the list.
        /// </summary>
        public static List<DalneTec.Common.DeviceInformation.DeviceInformation> RefreshConnectedDevices()
        {
            return ExecuteWithReadLock(() =>
            {
                foreach (var deviceInfo in _connectedDeviceInfoList)
                {
                    deviceInfo.SubType = (deviceInfo.DeviceInstance as Device)!.GetDeviceSubType().ToString();
                    deviceInfo.ConnectionStatus = (deviceInfo.DeviceInstance as Device)!.GetConnectionStatus().ToString();
                }

                return DeviceInformationList.FromList(_connectedDeviceInfoList);
            });
        }

        /// <summary>
        /// All three sets are worked out by Name against the list as it is before any change.
        /// toChange holds only devices present on both sides whose IsEnable differs. Example: live
        /// [X on, Y on] and incoming [X off, Z] gives add Z, remove Y, change X. A device whose
        /// only difference is its address is not reconnected.
        /// </summary>
        public List<DalneTec.Common.DeviceInformation.DeviceInformation> ChangeDevices(List<DalneTec.Common.DeviceInformation.DeviceInformation> devices)
        {
            var toAdd = devices.Where(x => !_connectedDeviceInfoList.Any(y => x.Name == y.Name)).ToList();
            var toRemove = _connectedDeviceInfoList.Where(x => !devices.Any(y => x.Name == y.Name)).ToList();
            var toChange = devices.Where(x => _connectedDeviceInfoList.Any(y => x.Name == y.Name && x.IsEnable != y.IsEnable)).ToList();

            foreach (var deviceInfo in toAdd)
            {
                AddDevice(deviceInfo.ToString());
            }

            foreach (var deviceInfo in toRemove)
            {
                RemoveDevice(deviceInfo.Name);
            }

            foreach (var deviceInformation in toChange)
            {
                var deviceConfiguration = _deviceSettings.Devices.FirstOrDefault(x => x.DeviceName == deviceInformation.Name);
                if (deviceConfiguration != null)
                {
                    // The incoming entry may have no instance, so the live entry's instance is
                    // used and is the one disconnected below.
                    deviceInformation.DeviceInstance ??= _connectedDeviceInfoList.FirstOrDefault(x => x.Name == deviceInformation.Name)?.DeviceInstance;
                    deviceConfiguration.IsEnabled = deviceInformation.IsEnable;
                    DisconnectDevice(deviceInformation.DeviceInstance as Device);
                    // A serial or virtual device's identity is no IP address; its stored address
                    // is kept.
                    if (IPAddress.TryParse(deviceInformation.IpAddress, out var ipAddress))
                    {
                        deviceConfiguration.IPAddress = ipAddress;
                    }

                    // Unlike the address and port, the mask is parsed with IPAddress.Parse, which
                    // throws on an empty or malformed string, and that exception leaves
                    // ChangeDevices.
                    deviceConfiguration.SubnetMask = IPAddress.Parse(deviceInformation.SubnetMask);
                    deviceConfiguration.IPMode = (IPMode)deviceInformation.IPMode;
                    if (int.TryParse(deviceInformation.Port, out var port))
                    {
                        deviceConfiguration.Port = port;
                    }

                    _listReadWriteLockSlim.EnterWriteLock();
                    try
                    {
                        // The entry is replaced in place so its list position is kept; if
                        // ConnectDevice returns null, a null is stored, which the management loop
                        // skips. The write lock is released even if the plugin throws.
                        _connectedDeviceInfoList[_connectedDeviceInfoList.FindIndex(di => di.Name == deviceInformation.Name)] = ConnectDevice(deviceConfiguration, (deviceInformation.DeviceInstance as Device)!.TagCreator, (deviceInformation.DeviceInstance as Device))!;
                    }
                    finally
                    {
                        _listReadWriteLockSlim.ExitWriteLock();
                    }
                    _deviceSettings.OnConfigurationChanged(deviceConfiguration, DeviceChangeType.Change);
                }
            }

            SaveDeviceSettings();
            // The returned list is rebuilt by parsing the connected list's string form, not taken
            // from the live list.
            return new List<DalneTec.Common.DeviceInformation.DeviceInformation>(DeviceInformationList.FromString(_connectedDeviceInfoList.ToString()));
        }

        // Used for Unique to device commands, uses the TagId to identify the device to send the command to
        public static void SendDeviceCommand(TagId tagId, object command = null)
        {
            // The device is matched by the TagId's DeviceName against entry names. With no match,
            // or an entry without a Level1 instance, nothing is sent.
            var device = _connectedDeviceInfoList.FirstOrDefault(x => x.Name == tagId.DeviceName);
            if (device != null && device.DeviceInstance is Device deviceInstance)
            {
                deviceInstance.SetCommand(tagId, command);
            }
        }

        /// <summary>
        /// Registers and connects a device at runtime by name and type.
        /// </summary>
        public bool RegisterDevice(string deviceName, string deviceType)
        {
            if (string.IsNullOrWhiteSpace(deviceName))
            {
                ErrorLogService.Error(GetType(), "RegisterDevice: Invalid deviceName", "RegisterDevice");
                return false;
            }

            try
            {
                // Check if device type exists
                var metadata = _devicePluginsHost!.GetDeviceMetadata(deviceType);
                if (metadata == null)
                {
                    ErrorLogService.Error(GetType(), $"RegisterDevice: Metadata not found for type '{deviceType}'", "RegisterDevice");
                    return false;
                }

                // Check if already registered
                var existingDevice = ExecuteWithReadLock(() =>
                    _connectedDeviceInfoList.Find(p => p.Name == deviceName));
                if (existingDevice != null)
                {
                    return false; // Already exists
                }

                // Create basic configuration
                var config = new DeviceConfiguration
                {
                    DeviceName = deviceName,
                    DeviceType = deviceType,
                    DeviceSubType = deviceType,
                    IsEnabled = true,
                    IPAddress = IPAddress.Any,
                    Port = 0,
                    IsTransient = metadata.IsTransient
                };

                if (metadata.IsTransient)
                {
                    // Recorded before connecting, so GetDeviceConfiguration finds the transient
                    // configuration first.
                    _transientDeviceConfigurations[deviceName] = config;
                }

                _deviceSettings.AddDeviceConfiguration(config);

                var deviceInfo = ConnectDevice(config, _tagCreator);
                if (deviceInfo == null)
                {
                    ErrorLogService.Error(GetType(), $"RegisterDevice: Failed to create device '{deviceName}'", "RegisterDevice");
                    return false;
                }

                _listReadWriteLockSlim.EnterWriteLock();
                _connectedDeviceInfoList.Add(deviceInfo);
                _listReadWriteLockSlim.ExitWriteLock();

                if (metadata.IsTransient)
                {
                    // The events fire in this order: TransientDeviceListChanged with a null
                    // sender, then DeviceRegistered with this service as sender, then the settings
                    // change notification.
                    TransientDeviceListChanged?.Invoke(null, EventArgs.Empty);
                }

                DeviceRegistered?.Invoke(this, new DeviceRegisteredEventArgs(deviceName));

                _deviceSettings.OnConfigurationChanged(config, DeviceChangeType.Add);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), $"RegisterDevice: Exception for '{deviceName}' (Type: {deviceType})", ex, "RegisterDevice");
                return false;
            }
        }

        /// <summary>
        /// Returns true once the entry leaves the connected list. Only a transient device also
        /// loses its stored configuration and raises TransientDeviceListChanged. A non-transient
        /// device keeps its configuration, unlike in RemoveDevice.
        /// </summary>
        public bool UnregisterDevice(string deviceName)
        {
            if (string.IsNullOrWhiteSpace(deviceName)) return false;

            try
            {
                _listReadWriteLockSlim.EnterReadLock();
                var deviceInformation = _connectedDeviceInfoList.Find(p => p.Name == deviceName);
                _listReadWriteLockSlim.ExitReadLock();

                if (deviceInformation == null) return false;

                var metadata = _devicePluginsHost!.GetDeviceMetadata(deviceInformation.Type);
                // A type with no metadata is treated as non-transient.
                bool isTransient = metadata?.IsTransient ?? false;

                DisconnectDevice(deviceInformation.DeviceInstance as Device);
                _listReadWriteLockSlim.EnterWriteLock();
                _connectedDeviceInfoList.Remove(deviceInformation);
                _listReadWriteLockSlim.ExitWriteLock();

                
                if (isTransient)
                {
                    _transientDeviceConfigurations.Remove(deviceName);
                    var deviceConfig = _deviceSettings.Devices.FirstOrDefault(d => d.DeviceName == deviceInformation.Name);
                    if (deviceConfig != null)
                    {
                        _deviceSettings.RemoveDeviceConfiguration(deviceConfig);
                        _deviceSettings.OnConfigurationChanged(deviceConfig, DeviceChangeType.Remove);
                    }
                    TransientDeviceListChanged?.Invoke(null, EventArgs.Empty);
                }

                return true;
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), $"UnregisterDevice: Exception for '{deviceName}'", ex, "UnregisterDevice");
                return false;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Settings are saved before the loop is stopped. The 20-second join is longer than the
        /// loop's own 15-second shutdown limit, after which the loop ends the process. _isDisposed
        /// is set even when isDisposing is false.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (_isDisposed)
            {
                return;
            }

            if (isDisposing)
            {
                if (_connectedDeviceInfoList != null)
                {
                    SaveDeviceSettings();
                    _cancellationTokenSource.Cancel();
                    if (_deviceManagementThread != null
                        && _deviceManagementThread.IsAlive
                        && !_deviceManagementThread.Join(TimeSpan.FromSeconds(20)))
                    {
                        ErrorLogService.Warn(GetType(), "DeviceManagementLoop thread did not complete within timeout during disposal", "Dispose");
                    }

                    // Sets the Application/Status tag added in the constructor to false once the
                    // loop has finished or the wait has timed out.
                    _tagCreator.UpdateTag(TagId.TagIdFromString("Application", "Status"), false);
                }

                if (_deviceSettingsUIs != null)
                {
                    // The UIs are disposed but left in the dictionary, which is static and shared
                    // by every instance.
                    foreach (var settingsUI in _deviceSettingsUIs.Values)
                    {
                        if (settingsUI != null && settingsUI is IDisposable disposable)
                        {
                            disposable.Dispose();
                        }
                    }
                }

                _cancellationTokenSource.Dispose();
            }

            _isDisposed = true;
        }
    }
}

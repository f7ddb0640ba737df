/*
 * View model for the camera settings window. It takes the shared `SettingsBase` from the service
 * locator and exposes tab and field enable flags, each true exactly when the application is not in
 * basic mode. It shows the device type name once a device is assigned.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Devices.Api.Level2;
using Prism.Mvvm;

namespace DalneTec.Devices.Camera.UI.ViewModels
{
    public class SettingsViewModel : BindableBase
    {
        private readonly SettingsBase _settings;
        private CameraBase _device;
        private string _deviceName;

        public SettingsViewModel()
        {
            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
        }

        /// <summary>
        /// Every assignment reads the device type name; null leaves the current name unchanged.
        /// </summary>
        internal CameraBase Device
        {
            set
            {
                _device = value;
                ReadDeviceSettings();
            }
            get
            {
                return _device;
            }
        }
        internal string DeviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; RaisePropertyChanged("DeviceName"); }
        }

        /// <summary>
        /// These computed flags raise no change notification, so the view only picks up a
        /// basic-mode change when the bindings are next evaluated.
        /// </summary>
        public bool IsAlarmsTabEnabled
        {
            get { return !_settings.ApplicationSettings.IsBasicMode; }
        }

        public bool IsAdvancedTabEnabled
        {
            get { return !_settings.ApplicationSettings.IsBasicMode; }
        }
        public bool IsEmissivityFieldEnabled
        {
            get { return !_settings.ApplicationSettings.IsBasicMode; }
        }

        public bool IsBackgroundTemperatureModeEnabled { get { return !_settings.ApplicationSettings.IsBasicMode; } }

        public bool IsBackgroundTemperatureEnabled { get { return !_settings.ApplicationSettings.IsBasicMode; } }


        private void ReadDeviceSettings()
        {
            if (_device == null)
            {
                return;
            }

            DeviceName = _device.GetDeviceType();
        }
    }
}

/*
 * Tells a view which sections of the System5 settings to enable, and supplies the device name and
 * whether material calibration applies. Most Is*Enabled flags are simply the inverse of the
 * application-wide basic-mode setting, taken from a SettingsBase resolved through the service
 * locator at construction. IsCalibrationEnabled also depends on the device's spot hardware
 * revision, so assigning Device raises its change notification after reading the name and EnMode.
 */
using DalneTec.Devices.System5.Api;
using CommonServiceLocator;

using Prism.Mvvm;
using DalneTec.Common;
using DalneTec.Devices.Api.Level2;


namespace DalneTec.Devices.System5.UI.ViewModels
{
    public class SettingsViewModel : BindableBase
    {

        Api.System5 _device = null;


        /// <summary>
        /// Resolved once, but ApplicationSettings is read again on each property access, so the
        /// flags reflect its current IsBasicMode whenever the view queries them.
        /// </summary>
        private readonly SettingsBase _settings;

        public SettingsViewModel()
        {
            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
        }

        internal Api.System5 Device
        {
            get
            {
                return _device;
            }
            set
            {
                _device = value;
                ReadDeviceSettings();
                RaisePropertyChanged("IsCalibrationEnabled");
            }
        }

        private string _deviceName;

        internal string DeviceName
        {
            get
            {
                return _deviceName;
            }

            set
            {
                _deviceName = value;
                RaisePropertyChanged("DeviceName");
            }
        }

        private bool _showMaterialCalibration = false;

        public bool ShowMaterialCalibration
        {
            get
            {
                return _showMaterialCalibration;
            }
            set
            {
                _showMaterialCalibration = value;
                RaisePropertyChanged("ShowMaterialCalibration");
            }
        }

        public bool IsIOEnabled
        {
            get
            {
                return !_settings.ApplicationSettings.IsBasicMode;
            }
        }

        public bool IsFocusEnabled
        {
            get
            {
                return !_settings.ApplicationSettings.IsBasicMode;
            }
        }

        public bool IsAlarmsEnabled
        {
            get
            {
                return !_settings.ApplicationSettings.IsBasicMode;
            }
        }

        public bool IsTimeFunctionsEnabled
        {
            get
            {
                return !_settings.ApplicationSettings.IsBasicMode;
            }
        }

        public bool IsAdvancedEnabled
        {
            get
            {
                return !_settings.ApplicationSettings.IsBasicMode;
            }
        }

        public bool IsAnalysisEnabled
        {
            get
            {
                return !_settings.ApplicationSettings.IsBasicMode;
            }
        }

        public bool IsCalibrationEnabled
        {
            get
            {
                // With no device, the null-conditional call yields null, which is not equal to
                // Ratio, so calibration follows basic mode alone.
                return (_device?.GetSpotHardwareRevision() != SpotThermometerBase.SpotHardwareRevisions.Ratio) &&
                    (!_settings.ApplicationSettings.IsBasicMode);
            }
        }

        #region Private methods

        private void ReadDeviceSettings()
        {
            if (_device == null)
            {
                return;
            }

            DeviceName = _device.GetName();

            // For a byte, 128 or more means the top bit is set. For example, 130 gives true and
            // 127 gives false.
            ShowMaterialCalibration = _device.GetEnMode() >= 128;
        }

        #endregion
    }
}

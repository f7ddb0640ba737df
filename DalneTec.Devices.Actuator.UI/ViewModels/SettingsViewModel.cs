/*
 * Exposes an actuator's name for binding: assigning Device reads the name once through GetName and
 * raises change notification for DeviceName.
 */
using Prism.Mvvm;

namespace DalneTec.Devices.Actuator.UI.ViewModels
{
    public class SettingsViewModel : BindableBase
    {
        #region Constructor

        public SettingsViewModel()
        {
        }

        #endregion Constructor

        #region Members

        private Api.Actuator _device;
        private string _deviceName;
        #endregion Members

        #region Properties

        internal Api.Actuator Device
        {
            get { return _device; }
            set
            {
                _device = value;
                ReadDeviceSettings();
            }
        }

        internal string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                RaisePropertyChanged("DeviceName");
            }
        }
        #endregion Properties

        #region Methods
        private void ReadDeviceSettings()
        {
            // A null device leaves DeviceName unchanged, and the name is not refreshed again
            // unless Device is assigned again.
            if (_device == null) return;

            DeviceName = _device.GetName();
        }
        #endregion Methods
    }
}

/*
 * Shows identification, range, version and calibration details of a System5 device and lets the
 * user rename it. Assigning Device or running ReloadCommand reads every value, and SaveCommand
 * sends only the name, pauses and reads everything again. DeviceNameCurrent holds the name as last
 * read and DeviceNameNew holds the edited one, and the pair decides whether a rename is sent.
 */
using System;
using System.Threading;
using DalneTec.Common;
using DalneTec.Devices.System5.Api;
using DalneTec.UI.Wpf.ViewModels;
using Prism.Commands;
using Prism.Mvvm;

namespace DalneTec.Devices.System5.UI.ViewModels
{
    public class InformationTabViewModel : BindableBase
    {
        public IDialogService ExceptionWindowDialog { get; set; }

        private Api.System5 _device;

        /// <summary>
        /// The read here has no try block, so device errors reach the code assigning Device rather
        /// than the exception dialog.
        /// </summary>
        internal Api.System5 Device
        {
            get => _device;
            set
            {
                _device = value;
                ReadDeviceSettings();
            }
        }

        private DalneTec.Devices.Api.Level1.DeviceLevel1Enumerations.ConnectionStatus _connectionStatus;

        public DalneTec.Devices.Api.Level1.DeviceLevel1Enumerations.ConnectionStatus ConnectionStatus
        {
            get => _connectionStatus;
            set
            {
                _connectionStatus = value;
                RaisePropertyChanged(nameof(ConnectionStatus));
            }
        }

        private string _instrumentType;

        public string InstrumentType
        {
            get => _instrumentType;
            set
            {
                _instrumentType = value;
                RaisePropertyChanged(nameof(InstrumentType));
            }
        }

        private string _deviceNameNew;

        /// <summary>
        /// Bound to the editable name; it is set equal to DeviceNameCurrent on every read, so an
        /// untouched field sends nothing on save.
        /// </summary>
        public string DeviceNameNew
        {
            get => _deviceNameNew;
            set
            {
                _deviceNameNew = value;
                RaisePropertyChanged(nameof(DeviceNameNew));
            }
        }

        private string _deviceNameCurrent;

        public string DeviceNameCurrent
        {
            get => _deviceNameCurrent;
            set
            {
                _deviceNameCurrent = value;
                RaisePropertyChanged(nameof(DeviceNameCurrent));
            }
        }

        private short _temperatureRangeMin;

        public short TemperatureRangeMin
        {
            get => _temperatureRangeMin;
            set
            {
                _temperatureRangeMin = value;
                RaisePropertyChanged(nameof(TemperatureRangeMin));
            }
        }

        private short _temperatureRangeMax;

        public short TemperatureRangeMax
        {
            get => _temperatureRangeMax;
            set
            {
                _temperatureRangeMax = value;
                RaisePropertyChanged(nameof(TemperatureRangeMax));
            }
        }

        private string _macAddress;

        /// <summary>
        /// Non-blank values are stored in upper case, e.g. "ab12" becomes "AB12"; null or
        /// whitespace is stored unchanged.
        /// </summary>
        public string MacAddress
        {
            get => _macAddress;
            set
            {
                _macAddress = value;
                if (!string.IsNullOrWhiteSpace(_macAddress))
                    _macAddress = _macAddress.ToUpper();
                RaisePropertyChanged(nameof(MacAddress));
            }
        }

        /// <summary>
        /// Kept as the device's raw text; unlike the in/out tab, this tab does not parse it to a
        /// number.
        /// </summary>
        private string _firmwareVersion;

        public string FirmwareVersion
        {
            get => _firmwareVersion;
            set
            {
                _firmwareVersion = value;
                RaisePropertyChanged(nameof(FirmwareVersion));
            }
        }

        private short _displayVersion;

        public short DisplayVersion
        {
            get => _displayVersion;
            set
            {
                _displayVersion = value;
                RaisePropertyChanged(nameof(DisplayVersion));
            }
        }

        private short _calibrationDate;

        public short CalibrationDate
        {
            get => _calibrationDate;
            set
            {
                _calibrationDate = value;
                RaisePropertyChanged(nameof(CalibrationDate));
            }
        }

        private string _calibrationLabel;

        public string CalibrationLabel
        {
            get => _calibrationLabel;
            set
            {
                _calibrationLabel = value;
                RaisePropertyChanged(nameof(CalibrationLabel));
            }
        }

        private bool _isFiberOpticType;

        public bool IsFiberOpticType
        {
            get => _isFiberOpticType;
            set
            {
                _isFiberOpticType = value;
                RaisePropertyChanged(nameof(IsFiberOpticType));
            }
        }

        public InformationTabViewModel()
        {
            SaveCommand = new DelegateCommand(OnSave);
            ReloadCommand = new DelegateCommand(OnReload);
        }

        public System.Windows.Input.ICommand SaveCommand { get; private set; }

        public System.Windows.Input.ICommand ReloadCommand { get; private set; }

        /// <summary>
        /// Writes, pauses 100 ms on the calling thread and reads back; any exception is logged and
        /// shown in the exception dialog instead of propagating.
        /// </summary>
        private void OnSave()
        {
            try
            {
                WriteDeviceSettings();

                // Extra sleep due to possible instrument reboot
                Thread.Sleep(100);

                ReadDeviceSettings();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable write device settings", ex, "OnSave");
                var error = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(error);
            }
        }

        /// <summary>
        /// Re-reads all values, discarding an unsaved name edit, and reports failures through the
        /// same log and dialog as OnSave.
        /// </summary>
        private void OnReload()
        {
            try
            {
                ReadDeviceSettings();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable read device settings", ex, "OnReload");
                var error = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(error);
            }
        }

        /// <summary>
        /// Each getter is a separate device call made in this order; if one throws, values assigned
        /// before it keep the new readings and later ones keep the old.
        /// </summary>
        private void ReadDeviceSettings()
        {
            if (_device == null)
                return;

            ConnectionStatus = _device.GetConnectionStatus();
            InstrumentType = _device.GetInstrumentType();
            // Both names get the same value, so after a read no rename is pending.
            DeviceNameNew = DeviceNameCurrent = _device.GetName();
            TemperatureRangeMin = _device.GetTemperatureRangeMin();
            TemperatureRangeMax = _device.GetTemperatureRangeMax();
            MacAddress = _device.GetMACAddress();
            FirmwareVersion = _device.GetFirmwareVersion();
            DisplayVersion = _device.GetDisplayVersion();
            CalibrationDate = _device.GetCalDate();
            CalibrationLabel = _device.GetCalLabel();
            IsFiberOpticType = _device.GetFibreOpticType();
        }

        /// <summary>
        /// The name is the only value written; every other property is only ever read into.
        /// </summary>
        private void WriteDeviceSettings()
        {
            if (_device == null)
                return;

            // The name is sent only when it is not blank and differs from the last read name
            // ignoring case; for example "Oven1" against "OVEN1" sends nothing, while "Oven2" is
            // sent.
            if (!string.IsNullOrWhiteSpace(DeviceNameNew) && !DeviceNameNew.Equals(DeviceNameCurrent, StringComparison.InvariantCultureIgnoreCase))
                _device.SetName(DeviceNameNew);
        }
    }
}

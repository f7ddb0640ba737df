/*
 * Edits how an actuator is paired with a spot device: the spot IP address, spot type, the
 * temperatures at 4 mA and 20 mA, and a HoldOnScan flag kept in application settings rather than
 * on the actuator. Assigning Device or reloading reads the actuator's values, then looks up the
 * device at SpotIP and copies its instrument type and output range into the Match properties. The
 * Show error flags compare the two sides, and SpotSettingsCommand copies the spot device's values
 * over mismatched ones. SaveCommand writes to the actuator and settings, waits, then reads
 * everything back, and failures from both commands are logged and shown through
 * ExceptionWindowDialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Devices.Actuator.Api;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Api.Level2;
using DalneTec.DALTATO.Common;
using IDialogService = DalneTec.DALTATO.Common.IDialogService;
using DalneTec.UI.Wpf.ViewModels;
using CommonServiceLocator;
using Prism.Commands;
using Prism.Mvvm;

namespace DalneTec.Devices.Actuator.UI.ViewModels
{
    public class SpotTabViewModel : BindableBase
    {
        #region Constructor

        /// <summary>
        /// Resolves DeviceService and SettingsBase from the service locator and keeps the settings'
        /// SpotActuatorSettings object, which saving updates and assigns back.
        /// </summary>
        public SpotTabViewModel()
        {
            _deviceService = ServiceLocator.Current.GetInstance<DeviceService>();

            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();

            _actuatorSettings = _settings.SpotActuatorSettings;

            ReloadCommand = new DelegateCommand(OnReadDeviceSettings);
            SaveCommand = new DelegateCommand(OnSaveSettings);

            SearchSpotCommand = new DelegateCommand(OnSearchSpot);
            SpotSettingsCommand = new DelegateCommand(OnSpotSettings);

            SpotTypes = new Dictionary<short, string>();
            foreach (var item in Enum.GetValues(typeof(SpotDeviceType)).Cast<SpotDeviceType>())
                SpotTypes.Add((short)item, item.ToLocalisedString());

            // Selects the first spot type, or a default pair if the enum had no members; this pair
            // is not tied to the SpotType property.
            SpotTypePair = SpotTypes.FirstOrDefault();
        }

        #endregion Constructor

        #region Members

        private DeviceService _deviceService;
        private SettingsBase _settings;
        private SpotActuatorSettings _actuatorSettings;
        private Api.Actuator _device;
        /// <summary>
        /// Cached spot device for SpotIP; null when the lookup found nothing or found a device of
        /// another type.
        /// </summary>
        private System5.Api.System5 _spotDevice;
        /// <summary>
        /// The spot IP last read from the actuator, used on save to tell whether the user changed
        /// it.
        /// </summary>
        private string _currentSpotIP;
        private string _spotIP;
        private KeyValuePair<short, string> _spotTypePair;
        private short _spotType;
        private short _tempAt4mA;
        private short _tempAt20mA;
        private string _tempUnits;
        private bool _holdOnScan;
        private bool _isSpotFound;
        private string _matchDeviceType;
        private short _matchTempAt4mA;
        private short _matchTempAt20mA;
        #endregion Members

        #region Properties

        public IDialogService ExceptionWindowDialog { get; set; }

        public ICommand ReloadCommand { get; set; }

        public ICommand SaveCommand { get; set; }

        public ICommand SearchSpotCommand { get; set; }

        public ICommand SpotSettingsCommand { get; set; }

        internal Api.Actuator Device
        {
            get { return _device; }
            set
            {
                _device = value;
                ReadDeviceSettings();
            }
        }

        public string SpotIP
        {
            get { return _spotIP; }
            set
            {
                _spotIP = value;
                RaisePropertyChanged("SpotIP");
                // Every change, including each edit from the view, runs a lookup, so the Match
                // values and error flags follow the address.
                UpdateSpotDevice();
            }
        }

        public Dictionary<short, string> SpotTypes { get; private set; }

        public KeyValuePair<short, string> SpotTypePair
        {
            get { return _spotTypePair; }
            set
            {
                _spotTypePair = value;
                RaisePropertyChanged("SpotTypePair");
            }
        }

        public short SpotType
        {
            get { return _spotType; }
            set
            {
                _spotType = value;
                RaisePropertyChanged("SpotType");
                RaisePropertyChanged("ShowDeviceTypeError");
                RaisePropertyChanged("ShowSpotError");
            }
        }

        public short TempAt4mA
        {
            get { return _tempAt4mA; }
            set
            {
                _tempAt4mA = value;
                RaisePropertyChanged("TempAt4mA");
                RaisePropertyChanged("ShowLowTempError");
                RaisePropertyChanged("ShowSpotError");
            }
        }

        public short TempAt20mA
        {
            get { return _tempAt20mA; }
            set
            {
                _tempAt20mA = value;
                RaisePropertyChanged("TempAt20mA");
                RaisePropertyChanged("ShowHighTempError");
                RaisePropertyChanged("ShowSpotError");
            }
        }

        public string TempUnits
        {
            get { return _tempUnits; }
            set
            {
                _tempUnits = value;
                RaisePropertyChanged("TempUnits");
            }
        }

        public bool HoldOnScan
        {
            get { return _holdOnScan; }
            set
            {
                _holdOnScan = value;
                RaisePropertyChanged("HoldOnScan");
            }
        }

        public bool IsSpotFound
        {
            get { return _isSpotFound; }
            set
            {
                _isSpotFound = value;
                RaisePropertyChanged("IsSpotFound");
                RaisePropertyChanged("ShowDeviceTypeError");
                RaisePropertyChanged("ShowLowTempError");
                RaisePropertyChanged("ShowHighTempError");
                RaisePropertyChanged("ShowSpotError");
            }
        }

        public string MatchDeviceType
        {
            get { return _matchDeviceType; }
            set
            {
                _matchDeviceType = value;
                RaisePropertyChanged("MatchDeviceType");
                RaisePropertyChanged("ShowDeviceTypeError");
                RaisePropertyChanged("ShowSpotError");
            }
        }

        /// <summary>
        /// False while no spot device is found. MatchDeviceType holds a localised name for 160 and
        /// 100 instruments and the raw instrument text otherwise, so other types match only when
        /// that text equals SpotType's localised name.
        /// </summary>
        public bool ShowDeviceTypeError => _isSpotFound && MatchDeviceType != ((SpotDeviceType)SpotType).ToLocalisedString();

        public short MatchTempAt4mA
        {
            get { return _matchTempAt4mA; }
            set
            {
                _matchTempAt4mA = value;
                RaisePropertyChanged("MatchTempAt4mA");
                RaisePropertyChanged("ShowLowTempError");
                RaisePropertyChanged("ShowSpotError");
            }
        }

        /// <summary>
        /// Compares the actuator's 4 mA temperature with the spot device's output minimum, so 0
        /// against 50 shows the error; the flag stays hidden when no spot device is found.
        /// </summary>
        public bool ShowLowTempError => _isSpotFound && _matchTempAt4mA != _tempAt4mA;

        public short MatchTempAt20mA
        {
            get { return _matchTempAt20mA; }
            set
            {
                _matchTempAt20mA = value;
                RaisePropertyChanged("MatchTempAt20mA");
                RaisePropertyChanged("ShowHighTempError");
                RaisePropertyChanged("ShowSpotError");
            }
        }

        public bool ShowHighTempError => _isSpotFound && _matchTempAt20mA != _tempAt20mA;

        /// <summary>
        /// Any single mismatch shows the general error; each property feeding these flags raises
        /// change for the flags it affects.
        /// </summary>
        public bool ShowSpotError => ShowDeviceTypeError || ShowLowTempError || ShowHighTempError;
        #endregion Properties

        #region Methods
        private void OnReadDeviceSettings()
        {
            try
            {
                ReadDeviceSettings();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable read device settings", ex, "OnReadDeviceSettings");

                var exceptionVm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionVm);
            }
        }

        private void OnSaveSettings()
        {
            try
            {
                WriteDeviceSettings();

                // Blocks the calling thread for 100 ms, then reads back so the view shows what the
                // actuator now reports.
                Thread.Sleep(100);
                ReadDeviceSettings();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable to write device settings", ex, "OnSaveSettings");

                var exceptionVm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionVm);
            }
        }

        private void OnSearchSpot()
        {

        }

        private void OnSpotSettings()
        {
            // Copies only the mismatched values from the spot device; the changes stay in this
            // view model until SaveCommand writes them.
            if (ShowDeviceTypeError)
            {
                // Finds the enum member whose localised name equals MatchDeviceType; if none does,
                // SpotType stays as it was.
                foreach (var item in Enum.GetValues(typeof(SpotDeviceType)).Cast<SpotDeviceType>())
                {
                    if (item.ToLocalisedString() != MatchDeviceType) continue;

                    SpotType = (short)item;
                    break;
                }
            }

            if (ShowLowTempError) TempAt4mA = MatchTempAt4mA;

            if (ShowHighTempError) TempAt20mA = MatchTempAt20mA;
        }

        private void ReadDeviceSettings()
        {
            if (_device == null) return;

            // Setting SpotIP already runs UpdateSpotDevice with the new address, before the type
            // and temperatures below are loaded.
            SpotIP = _currentSpotIP = _device.GetSpotIPAddress();

            SpotType = (short)_device.GetSpotDeviceType();

            TempAt4mA = _device.GetTempAt4mA();

            TempAt20mA = _device.GetTempAt20mA();

            TempUnits = _device.GetTemperatureUnits();

            // Runs again once the actuator's values are in; when the cached device already has
            // this IP, no new lookup is made and only the Match values are re-read.
            UpdateSpotDevice();

            // Needs SpotIP set first because the stored entry is matched by actuator name and spot
            // IP.
            ReadSpotActuatorSettings();
        }

        private void WriteDeviceSettings()
        {
            if (_device == null) return;

            // The address is sent only when it differs from the one read and is not blank;
            // clearing the field skips the IP, but the type and temperatures are still written.
            if (_currentSpotIP != SpotIP && !string.IsNullOrWhiteSpace(SpotIP))
            {
                _device.SetSpotIPAddress(SpotIP);
            }

            _device.SetSpotDeviceType((SpotDeviceType)SpotType);

            _device.SetTempAt4mA(TempAt4mA);

            _device.SetTempAt20mA(TempAt20mA);

            // HoldOnScan is not sent to the actuator; it goes only into the application settings.
            WriteSpotActuatorSettings();
        }

        private void UpdateSpotDevice()
        {
            // A new lookup is made only when nothing is cached or the cached device reports a
            // different address than SpotIP.
            if (_spotDevice == null || _spotDevice.GetCurrentIPAddress() != SpotIP)
            {
                var device = DeviceService.FindDeviceByIP(SpotIP);

                // Any found device that is not a System5 is treated as not found.
                _spotDevice = device != null && device is System5.Api.System5 ? (System5.Api.System5)device : null;
            }

            // When nothing is found, the Match values keep their previous contents, but every
            // error flag goes false through IsSpotFound.
            IsSpotFound = _spotDevice != null;

            if (IsSpotFound)
            {
                var instrument = _spotDevice.GetInstrumentType();

                // Case-insensitive, so an instrument reporting m160 or R160 maps to the M_R160
                // type's localised name.
                if (instrument.Equals("M160", StringComparison.InvariantCultureIgnoreCase) ||
                    instrument.Equals("R160", StringComparison.InvariantCultureIgnoreCase))
                    MatchDeviceType = SpotDeviceType.M_R160.ToLocalisedString();

                else if (instrument.Equals("M100", StringComparison.InvariantCultureIgnoreCase) ||
                    instrument.Equals("R100", StringComparison.InvariantCultureIgnoreCase))
                    MatchDeviceType = SpotDeviceType.M_R100.ToLocalisedString();

                else
                    MatchDeviceType = _spotDevice.GetInstrumentType();

                // The spot device's output range minimum and maximum are what the actuator's 4 mA
                // and 20 mA temperatures are compared against.
                MatchTempAt4mA = _spotDevice.GetOutputRangeMin();

                MatchTempAt20mA = _spotDevice.GetOutputRangeMax();
            }
        }

        private void ReadSpotActuatorSettings()
        {
            var deviceName = _device.GetName();

            // Takes the first stored entry with this actuator name and spot IP; if none exists,
            // HoldOnScan keeps its current value.
            var deviceSettings = _actuatorSettings.SpotScans.FirstOrDefault(x => x.ActuatorDeviceName == deviceName &&
                x.SpotIPAddress == SpotIP);

            if (deviceSettings != null) HoldOnScan = deviceSettings.HoldOnScan;
        }

        private void WriteSpotActuatorSettings()
        {
            // Nothing is stored when no spot device was found at SpotIP, so HoldOnScan is not
            // saved then.
            if (IsSpotFound)
            {
                _actuatorSettings.AddSpotScan(new SpotScanConfiguration(SpotIP, _device.GetName(),
                    HoldOnScan));

                // Assigns the same settings object back to the SettingsBase property after adding
                // the entry.
                _settings.SpotActuatorSettings = _actuatorSettings;
            }
        }
        #endregion Methods
    }
}

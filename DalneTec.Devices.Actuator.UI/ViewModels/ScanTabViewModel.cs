/*
 * Edits an actuator's scan settings for binding: start and end positions, completion and trigger
 * modes, threshold temperature, handset inversion and speed, scan interval and speed, and
 * temperature unit. Assigning Device pulls every value from the actuator into the properties.
 * ReloadCommand repeats that read, and SaveCommand writes the properties back, waits briefly, then
 * reads again so the view shows what the device now holds. Both commands log failures and show
 * them through ExceptionWindowDialog. The spot device type read from the actuator is kept only to
 * colour SpeedBrush, which is recomputed whenever ScanSpeed changes and after each full read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DalneTec.Common;
using DalneTec.Devices.Actuator.Api;
using DalneTec.Devices.Actuator.UI.Resources;
using DalneTec.DALTATO.Common;
using IDialogService = DalneTec.DALTATO.Common.IDialogService;
using DalneTec.UI.Wpf.ViewModels;
using Prism.Commands;
using Prism.Mvvm;

namespace DalneTec.Devices.Actuator.UI.ViewModels
{
    public class ScanTabViewModel : BindableBase
    {
        #region Constructor

        /// <summary>
        /// Builds the dropdown dictionaries at construction; no device values are loaded until
        /// Device is assigned.
        /// </summary>
        public ScanTabViewModel()
        {
            InitDropdowns();

            ReloadCommand = new DelegateCommand(OnReadDeviceSettings);
            SaveCommand = new DelegateCommand(OnSaveSettings);
        }

        #endregion Constructor

        #region Members

        private Api.Actuator _device;
        /// <summary>
        /// Read from the device in ReadDeviceSettings and used only by UpdateSpeedBrush to pick the
        /// speed thresholds.
        /// </summary>
        private SpotDeviceType _spotType;
        private double _scanStart;
        private double _scanEnd;
        private KeyValuePair<short, string> _completionModePair;
        private short _scanCompletionMode;
        private KeyValuePair<short, string> _triggerModePair;
        private short _scanTriggerMode;
        private short _thresholdTemp;
        private bool _isHandsetInverted;
        private short _scanInterval;
        private string _tempUnit;
        private short _scanSpeed;
        private System.Windows.Media.Brush _speedBrush;
        private short _handsetSpeed;
        #endregion Members

        #region Properties

        public IDialogService ExceptionWindowDialog { get; set; }

        public ICommand ReloadCommand { get; set; }

        public ICommand SaveCommand { get; set; }

        /// <summary>
        /// Assigning reads all settings straight away, outside the try/catch of the reload command,
        /// so a device error here reaches the code doing the assignment; assigning null keeps the
        /// current values.
        /// </summary>
        internal Api.Actuator Device
        {
            get { return _device; }
            set
            {
                _device = value;
                ReadDeviceSettings();
            }
        }

        public double ScanStart
        {
            get { return _scanStart; }
            set
            {
                _scanStart = value;
                RaisePropertyChanged("ScanStart");
                // Raised as well because IsInvalidScanRange is computed from both ends and has no
                // setter of its own.
                RaisePropertyChanged("IsInvalidScanRange");
            }
        }

        public double ScanEnd
        {
            get { return _scanEnd; }
            set
            {
                _scanEnd = value;
                RaisePropertyChanged("ScanEnd");
                RaisePropertyChanged("IsInvalidScanRange");
            }
        }

        /// <summary>
        /// True when start and end are less than 5 apart in either direction: start 10 and end 13
        /// differ by 3 and are invalid, while start 20 and end 15 differ by exactly 5 and are
        /// valid.
        /// </summary>
        public bool IsInvalidScanRange => Math.Abs(ScanStart - ScanEnd) < 5d;

        /// <summary>
        /// Keyed by each ScanCompletionMode value cast to short, with its localised text as the
        /// shown label; the ScanCompletionMode property holds the same short key.
        /// </summary>
        public Dictionary<short, string> ScanCompletionModes { get; private set; }

        public KeyValuePair<short, string> CompletionModePair
        {
            get { return _completionModePair; }
            set
            {
                _completionModePair = value;
                RaisePropertyChanged("CompletionModePair");
            }
        }

        public short ScanCompletionMode
        {
            get { return _scanCompletionMode; }
            set
            {
                _scanCompletionMode = value;
                RaisePropertyChanged("ScanCompletionMode");
            }
        }

        public Dictionary<short, string> ScanTriggerModes { get; private set; }

        public KeyValuePair<short, string> TriggerModePair
        {
            get { return _triggerModePair; }
            set
            {
                _triggerModePair = value;
                RaisePropertyChanged("TriggerModePair");
            }
        }

        public short ScanTriggerMode
        {
            get { return _scanTriggerMode; }
            set
            {
                _scanTriggerMode = value;
                RaisePropertyChanged("ScanTriggerMode");
            }
        }

        public short ThresholdTemperature
        {
            get { return _thresholdTemp; }
            set
            {
                _thresholdTemp = value;
                RaisePropertyChanged("ThresholdTemperature");
            }
        }

        public bool IsHandsetInverted
        {
            get { return _isHandsetInverted; }
            set
            {
                _isHandsetInverted = value;
                RaisePropertyChanged("IsHandsetInverted");
            }
        }

        public short ScanInterval
        {
            get { return _scanInterval; }
            set
            {
                _scanInterval = value;
                RaisePropertyChanged("ScanInterval");
            }
        }

        /// <summary>
        /// Yields the localised Celsius label first, then Fahrenheit; TemperatureUnit holds one of
        /// these labels, not the device's code.
        /// </summary>
        public IEnumerable<string> TemperatureUnits
        {
            get
            {
                yield return StringResources.Temp_C;
                yield return StringResources.Temp_F;
            }
        }

        public string TemperatureUnit
        {
            get { return _tempUnit; }
            set
            {
                _tempUnit = value;
                RaisePropertyChanged("TemperatureUnit");
            }
        }

        public short ScanSpeed
        {
            get { return _scanSpeed; }
            set
            {
                _scanSpeed = value;
                RaisePropertyChanged("ScanSpeed");
                // Keeps the colour in step with the speed as the user edits it, using whatever
                // spot type was last read.
                UpdateSpeedBrush();
            }
        }

        public System.Windows.Media.Brush SpeedBrush
        {
            get { return _speedBrush; }
            set
            {
                _speedBrush = value;
                RaisePropertyChanged("SpeedBrush");
            }
        }

        public short HandsetSpeed
        {
            get { return _handsetSpeed; }
            set
            {
                _handsetSpeed = value;
                RaisePropertyChanged("HandsetSpeed");
            }
        }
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

                // When ReadDeviceSettings fails partway, properties set before the failing device
                // call keep their new values and the rest keep their old ones.
                var exceptionVm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionVm);
            }
        }

        private void OnSaveSettings()
        {
            try
            {
                // An invalid range stops the save silently: nothing is written, nothing is re-read
                // and no message is shown.
                if (IsInvalidScanRange) return;

                WriteDeviceSettings();

                // Blocks the calling thread for 100 ms between the writes and the read-back.
                System.Threading.Thread.Sleep(100);
                // Reading back replaces every edited value with what the device now reports.
                ReadDeviceSettings();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable write device settings", ex, "OnSaveSettings");

                var exceptionVm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionVm);
            }
        }

        private void ReadDeviceSettings()
        {
            // Without a device the properties keep their current values.
            if (_device == null) return;

            ScanStart = _device.GetScanStart();

            ScanEnd = _device.GetScanEnd();

            // Enum results are stored as short so they match the keys of the dropdown
            // dictionaries.
            ScanCompletionMode = (short)_device.GetScanCompletionMode();

            ScanTriggerMode = (short)_device.GetScanTriggerMode();

            ThresholdTemperature = _device.GetThresholdTemperature();

            IsHandsetInverted = _device.IsHandsetInverted();

            ScanInterval = _device.GetScanInterval();

            // The device's unit code is turned into the matching localised label from
            // TemperatureUnits.
            TemperatureUnit = GetLocalisedTemp(_device.GetTemperatureUnits());

            ScanSpeed = _device.GetScanSpeed();

            HandsetSpeed = _device.GetManualSpeed();

            // The spot type is read after ScanSpeed, so the brush set by the ScanSpeed setter used
            // the old type; the call below recomputes it with the new one.
            _spotType = _device.GetSpotDeviceType();

            UpdateSpeedBrush();
        }

        private void WriteDeviceSettings()
        {
            if (_device == null) return;

            _device.SetScanStart(ScanStart);

            _device.SetScanEnd(ScanEnd);

            // The short keys chosen in the view are cast back to their enum types before being
            // sent.
            _device.SetScanCompletionMode((ScanCompletionMode)ScanCompletionMode);

            _device.SetScanTriggerMode((ScanTriggerMode)ScanTriggerMode);

            _device.SetThresholdTemperature(ThresholdTemperature);

            _device.InvertHandset(IsHandsetInverted);

            _device.SetScanInterval(ScanInterval);

            // The shown label is turned back into the device's code before writing.
            _device.SetTemperatureUnits(GetInvariantTemp(TemperatureUnit));

            _device.SetScanSpeed(ScanSpeed);

            _device.SetManualSpeed(HandsetSpeed);
        }

        /// <summary>
        /// Green by default. For M/R160 and M/R100, above 300 is orange and above 800 is red; for R210
        /// only above 900 turns orange. Other types always stay green.
        /// </summary>
        private void UpdateSpeedBrush()
        {
            var speedBrush = System.Windows.Media.Brushes.MediumSeaGreen;

            switch (_spotType)
            {
                case SpotDeviceType.M_R160:
                case SpotDeviceType.M_R100:

                    // The 800 test comes first, so 850 gives crimson rather than orange; the
                    // comparisons are strict, so exactly 300 stays green and exactly 800 is
                    // orange.
                    if (ScanSpeed > 800) speedBrush = System.Windows.Media.Brushes.Crimson;

                    else if (ScanSpeed > 300) speedBrush = System.Windows.Media.Brushes.DarkOrange;
                    break;
                case SpotDeviceType.R210:
                    if (ScanSpeed > 900) speedBrush = System.Windows.Media.Brushes.DarkOrange;
                    break;
                default: break;
            }

            SpeedBrush = speedBrush;
        }

        private void InitDropdowns()
        {
            ScanTriggerModes = new Dictionary<short, string>();
            // Enum.GetValues gives one entry per declared member, so two members sharing a value
            // would make Add throw on the duplicate key.
            foreach (var item in Enum.GetValues(typeof(ScanTriggerMode)).Cast<ScanTriggerMode>())
                ScanTriggerModes.Add((short)item, item.ToLocalisedString());

            ScanCompletionModes = new Dictionary<short, string>();
            foreach (var item in Enum.GetValues(typeof(ScanCompletionMode)).Cast<ScanCompletionMode>())
                ScanCompletionModes.Add((short)item, item.ToLocalisedString());

            // Selects the first entry of each dictionary, or a default pair with key 0 and null
            // text if the enum had no members.
            TriggerModePair = ScanTriggerModes.FirstOrDefault();
            CompletionModePair = ScanCompletionModes.FirstOrDefault();
        }

        private string GetLocalisedTemp(string temp)
        {
            // Only the exact code F maps to Fahrenheit; any other code, null included, shows as
            // Celsius.
            return temp == "F" ? StringResources.Temp_F : StringResources.Temp_C;
        }

        private string GetInvariantTemp(string temp)
        {
            // The reverse of GetLocalisedTemp: only the localised Fahrenheit label gives F, and
            // any other text, null included, gives C.
            return temp == StringResources.Temp_F ? "F" : "C";
        }
        #endregion Methods
    }
}

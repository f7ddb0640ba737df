/*
 * Binds a System5 device's time-function settings (averager, mode master, ratio raw, peak picker,
 * ranger) plus the response time, filter wheel type and command-in-reset flag. Assigning Device
 * reads everything into the bindable properties. Save writes them, waits 100 ms and reads them
 * back; Reload only reads. IsCmdInResetEnable is derived from the peak picker flag and the IOX
 * input mode, which each read refreshes into _ioxSettings.
 */
using System;
using System.Windows.Input;

using DalneTec.Common;
using DalneTec.Devices.System5.Api;
using DalneTec.Devices.System5.Api.Settings;

using Prism.Commands;
using Prism.Mvvm;
using DalneTec.Devices.Api.Level2;

namespace DalneTec.Devices.System5.UI.ViewModels
{
    public class TimeFunctionsTabViewModel : BindableBase
    {
        Api.System5 _device = null;
        /// <summary>
        /// Refreshed near the end of each ReadDeviceSettings; the IsPeakPickerEnable setter reads
        /// its InputMode.
        /// </summary>
        IoxSettings _ioxSettings;


        public TimeFunctionsTabViewModel()
        {
            SaveCommand = new DelegateCommand(OnSave);
            ReloadCommand = new DelegateCommand(OnReload);
        }

        /// <summary>
        /// Used by the command handlers to display caught exceptions, so it must be set before a
        /// command can fail.
        /// </summary>
        public DalneTec.Common.IDialogService ExceptionWindowDialog { get; set; }

        internal Api.System5 Device
        {
            get
            {
                return _device;
            }
            set
            {
                _device = value;
                // Reads the settings immediately on assignment; a null device is stored and
                // nothing is read.
                ReadDeviceSettings();
            }
        }

        private short _outputTime = 0;

        public short OutputTime
        {
            get
            {
                return _outputTime;
            }
            set
            {
                _outputTime = value;
                RaisePropertyChanged("OutputTime");
            }
        }

        private bool _isAveragerEnable = false;

        public bool IsAveragerEnable
        {
            get
            {
                return _isAveragerEnable;
            }
            set
            {
                _isAveragerEnable = value;
                RaisePropertyChanged("IsAveragerEnable");
            }
        }

        private byte _averagerPeriod = 0;

        public byte AveragerPeriod
        {
            get
            {
                return _averagerPeriod;
            }
            set
            {
                _averagerPeriod = value;
                RaisePropertyChanged("AveragerPeriod");
            }
        }

        private bool _isModeMaster = false;

        public bool IsModeMaster
        {
            get
            {
                return _isModeMaster;
            }
            set
            {
                _isModeMaster = value;
                RaisePropertyChanged("IsModeMaster");
            }
        }

        private bool _isRatioRaw = false;

        public bool IsRatioRaw
        {
            get
            {
                return _isRatioRaw;
            }
            set
            {
                _isRatioRaw = value;
                RaisePropertyChanged("IsRatioRaw");
            }
        }

        private bool _isFilterWheel = false;

        public bool IsFilterWheel
        {
            get
            {
                return _isFilterWheel;
            }
            set
            {
                _isFilterWheel = value;
                RaisePropertyChanged("IsFilterWheel");
            }
        }

        private bool _isPeakPickerEnable = false;

        public bool IsPeakPickerEnable
        {
            get
            {
                return _isPeakPickerEnable;
            }
            set
            {
                _isPeakPickerEnable = value;
                RaisePropertyChanged("IsPeakPickerEnable");
                // The command-in-reset option is enabled only when the peak picker is on and the
                // IOX input mode is 2.
                this.IsCmdInResetEnable = _isPeakPickerEnable && _ioxSettings.InputMode == 2;
            }
        }

        private bool _isPeakValleyPicker = false;

        public bool IsPeakValleyPicker
        {
            get
            {
                return _isPeakValleyPicker;
            }
            set
            {
                _isPeakValleyPicker = value;
                RaisePropertyChanged("IsPeakValleyPicker");
            }
        }

        private short _peakPickerThreshold = 0;

        public short PeakPickerThreshold
        {
            get
            {
                return _peakPickerThreshold;
            }
            set
            {
                _peakPickerThreshold = value;
                RaisePropertyChanged("PeakPickerThreshold");
            }
        }

        private short _peakPickerOnDelay = 0;

        public short PeakPickerOnDelay
        {
            get
            {
                return _peakPickerOnDelay;
            }
            set
            {
                _peakPickerOnDelay = value;
                RaisePropertyChanged("PeakPickerOnDelay");
            }
        }

        private short _peakPickerDecayRate = 0;

        public short PeakPickerDecayRate
        {
            get
            {
                return _peakPickerDecayRate;
            }
            set
            {
                // Only 0 to 1800 inclusive is accepted. For example, 1801 or -1 is ignored without
                // notification, and this also applies to a value read from the device.
                if ((value >= 0) && (value <= 1800))
                {
                    _peakPickerDecayRate = value;
                    RaisePropertyChanged("PeakPickerDecayRate");
                }
            }
        }

        private short _peakPickerOffDelay = 0;

        public short PeakPickerOffDelay
        {
            get
            {
                return _peakPickerOffDelay;
            }
            set
            {
                _peakPickerOffDelay = value;
                RaisePropertyChanged("PeakPickerOffDelay");
            }
        }

        private bool _isOffMode = false;

        public bool IsOffMode
        {
            get
            {
                return _isOffMode;
            }
            set
            {
                _isOffMode = value;
                RaisePropertyChanged("IsOffMode");
            }
        }

        private bool _isCMDinReset = false;

        /// <summary>
        /// The flag actually written to the device with SetCommandInResetFlag, unlike
        /// IsCmdInResetEnable.
        /// </summary>
        public bool IsCMDinReset
        {
            get
            {
                return _isCMDinReset;
            }
            set
            {
                _isCMDinReset = value;
                RaisePropertyChanged("IsCMDinReset");
            }
        }

        private bool _isRangerEnable = false;

        public bool IsRangerEnable
        {
            get
            {
                return _isRangerEnable;
            }
            set
            {
                _isRangerEnable = value;
                RaisePropertyChanged("IsRangerEnable");
            }
        }

        private bool _isRangerMode = false;

        public bool IsRangerMode
        {
            get
            {
                return _isRangerMode;
            }
            set
            {
                _isRangerMode = value;
                RaisePropertyChanged("IsRangerMode");
            }
        }

        private short _rangerLowLimit = 0;

        public short RangerLowLimit
        {
            get
            {
                return _rangerLowLimit;
            }
            set
            {
                _rangerLowLimit = value;
                RaisePropertyChanged("RangerLowLimit");
            }
        }

        private short _rangerHighLimit = 0;

        public short RangerHighLimit
        {
            get
            {
                return _rangerHighLimit;
            }
            set
            {
                _rangerHighLimit = value;
                RaisePropertyChanged("RangerHighLimit");
            }
        }


        /// <summary>
        /// Derived, never written to the device; it is recomputed from the peak picker flag and the
        /// IOX input mode.
        /// </summary>
        private bool _isCmdInResetEnable;

        public bool IsCmdInResetEnable
        {
            get
            {
                return _isCmdInResetEnable;
            }
            set
            {
                _isCmdInResetEnable = value;
                RaisePropertyChanged("IsCmdInResetEnable");
            }
        }

        public ICommand SaveCommand { get; private set; }

        public ICommand ReloadCommand { get; private set; }

        #region Private methods

        private void OnSave()
        {
            try
            {
                WriteDeviceSettings();

                // Waits 100 ms after writing, then reads back so the properties show what the
                // device reports.
                System.Threading.Thread.Sleep(100);

                ReadDeviceSettings();
            }
            catch (Exception ex)
            {
                // Any exception from writing or reading is logged and shown. Steps after the
                // failing call are skipped, so only some settings may have been written.
                ErrorLogService.Error(GetType(), "Unable write device settings", ex, "OnSave");
                var dialogParameters = new DalneTec.UI.Wpf.ViewModels.ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(dialogParameters);
            }
        }

        private void OnReload()
        {
            try
            {
                ReadDeviceSettings();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable read device settings", ex, "OnReload");
                var dialogParameters = new DalneTec.UI.Wpf.ViewModels.ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(dialogParameters);
            }
        }

        private void ReadDeviceSettings()
        {
            if (_device == null)
            {
                return;
            }

            // A single TimeFunctionSettings object supplies all the averager, peak picker and
            // ranger values below.
            TimeFunctionSettings timeFunctionSettings = _device.GetTimeFunctions();
            IsAveragerEnable = timeFunctionSettings.UseAverager;
            AveragerPeriod = timeFunctionSettings.AveragerTime;
            IsModeMaster = timeFunctionSettings.UseModeMaster;
            IsRatioRaw = timeFunctionSettings.UseRatioRaw;
            IsPeakPickerEnable = timeFunctionSettings.UsePeakPicker;
            IsPeakValleyPicker = timeFunctionSettings.IsPeakOrValley;
            PeakPickerThreshold = timeFunctionSettings.PeakPickThreshold;
            PeakPickerOnDelay = timeFunctionSettings.PeakPickOnDelay;
            // IsOffMode mirrors the settings' IsPeakPickerReset value and is written back in that
            // position.
            IsOffMode = timeFunctionSettings.IsPeakPickerReset;
            // Passes through the 0 to 1800 check in the setter, so a device value outside that
            // range leaves the previous value in place.
            PeakPickerDecayRate = timeFunctionSettings.PeakPickDecay;
            PeakPickerOffDelay = timeFunctionSettings.PeakPickOffDelay;
            IsRangerEnable = timeFunctionSettings.UseRanger;
            IsRangerMode = timeFunctionSettings.IsRangerMode;

            OutputTime = _device.GetResponseTime();
            // Read for display only; WriteDeviceSettings does not send this value back.
            IsFilterWheel = _device.GetFilterWheelType();
            IsCMDinReset = _device.GetCommandInResetFlag();
            RangerLowLimit = _device.GetRangerLowLimit();
            RangerHighLimit = _device.GetRangerHighLimit();
            _ioxSettings = _device.GetIoxSettings();

            // Recomputed after _ioxSettings is refreshed, so it uses the input mode just read
            // rather than the one from the previous read.
            this.IsCmdInResetEnable = _ioxSettings.InputMode == 2 && this.IsPeakPickerEnable;
        }

        private void WriteDeviceSettings()
        {
            if (_device == null)
            {
                return;
            }

            // Arguments are positional and follow the constructor's order, not the read order.
            // After IsOffMode come the decay rate, off delay, on delay and then the threshold, so
            // swapping two same-typed values would not be caught.
            TimeFunctionSettings timeFunctionSettings =
                new TimeFunctionSettings(IsAveragerEnable, AveragerPeriod,
                    IsModeMaster, IsRatioRaw,
                    IsPeakPickerEnable, IsPeakValleyPicker, IsOffMode, PeakPickerDecayRate, PeakPickerOffDelay,
                    PeakPickerOnDelay, PeakPickerThreshold, IsRangerEnable, IsRangerMode
                );

            // The combined time-function block is sent first, then the response time,
            // command-in-reset flag and both ranger limits one by one.
            _device.SetTimeFunctions(timeFunctionSettings);

            _device.SetResponseTime(OutputTime);
            _device.SetCommandInResetFlag(IsCMDinReset);
            _device.SetRangerLowLimit(RangerLowLimit);
            _device.SetRangerHighLimit(RangerHighLimit);
        }

        #endregion
    }
}

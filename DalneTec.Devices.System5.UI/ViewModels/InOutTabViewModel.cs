/*
 * Edits the analog output, contact mode, scan mode and IOX module settings of a System5 device. It
 * also builds the CmdIn and CmdOut lists that the IOX modes are picked from. Assigning Device or
 * running ReloadCommand reads every setting, and SaveCommand writes them, pauses and reads them
 * back. Mode, application count, firmware version and detector count are cached in private fields
 * during the read and only decide which options the lists offer. The lists are rebuilt whenever
 * IsIoxFitted or IsPeripheralsSet is assigned, and the read assigns those after the cached fields
 * and IsScanMode, so each rebuild sees current values.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using DalneTec.Common;
using DalneTec.Devices.System5.Api;
using DalneTec.Devices.System5.Api.Settings;
using DalneTec.Devices.System5.UI.Resources;
using DalneTec.UI.Wpf.ViewModels;
using Prism.Commands;
using Prism.Mvvm;

namespace DalneTec.Devices.System5.UI.ViewModels
{
    public class InOutTabViewModel : BindableBase
    {
        public IDialogService ExceptionWindowDialog { get; set; }

        private Api.System5 _device;

        /// <summary>
        /// Instrument mode from the last read; CmdIn offers MaEmissivity and MaNonGrayness only
        /// when it is below 7.
        /// </summary>
        private short _mode;

        /// <summary>
        /// Count from GetNApps; above zero it adds the two MaEmissivity CmdOut options on
        /// multi-detector instruments.
        /// </summary>
        private short _nApps;

        /// <summary>
        /// Parsed firmware version; it is 0 until a version string parses, so before that
        /// ScanModeSupported is false and CmdIn offers only its first three options.
        /// </summary>
        private double _firmwareVersion;

        /// <summary>
        /// True when GetEnMode returns more than 2, e.g. 3; it gates the MaNonGrayness,
        /// MaSignalPercentage, MaEmissivity1/2 and MaT1/MaT2 options.
        /// </summary>
        private bool _isMultiDetector;

        /// <summary>
        /// The read in this setter is not wrapped in a try block, so device errors reach whoever
        /// assigns Device.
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

        private bool _isAnalogOutputMode;

        public bool IsAnalogOutputMode
        {
            get => _isAnalogOutputMode;
            set
            {
                _isAnalogOutputMode = value;
                RaisePropertyChanged(nameof(IsAnalogOutputMode));
            }
        }

        private short _analogOutputLowTemp;

        public short AnalogOutputLowTemp
        {
            get => _analogOutputLowTemp;
            set
            {
                _analogOutputLowTemp = value;
                RaisePropertyChanged(nameof(AnalogOutputLowTemp));
            }
        }

        private short _analogOutputHighTemp;

        public short AnalogOutputHighTemp
        {
            get => _analogOutputHighTemp;
            set
            {
                _analogOutputHighTemp = value;
                RaisePropertyChanged(nameof(AnalogOutputHighTemp));
            }
        }

        private bool _isContactState;

        public bool IsContactState
        {
            get => _isContactState;
            set
            {
                _isContactState = value;
                RaisePropertyChanged(nameof(IsContactState));
            }
        }

        /// <summary>
        /// Scan mode as last read from the device, compared with IsScanMode on save to decide
        /// whether to send it.
        /// </summary>
        private bool _lastScanMode;

        private ObservableCollection<string> _cmdInOptions = new ObservableCollection<string>();

        public ObservableCollection<string> CmdInOptions
        {
            get => _cmdInOptions;
            set
            {
                _cmdInOptions = value;
                RaisePropertyChanged(nameof(CmdInOptions));
            }
        }

        private ObservableCollection<string> _cmdOutOptions = new ObservableCollection<string>();

        public ObservableCollection<string> CmdOutOptions
        {
            get => _cmdOutOptions;
            set
            {
                _cmdOutOptions = value;
                RaisePropertyChanged(nameof(CmdOutOptions));
            }
        }

        private bool _isIoxFitted;

        /// <summary>
        /// Assigning a value, even an unchanged one, rebuilds both option lists before the change
        /// notification.
        /// </summary>
        public bool IsIoxFitted
        {
            get => _isIoxFitted;
            set
            {
                _isIoxFitted = value;
                UpdateAvailableCmdInAndCmdOutOptions();
                RaisePropertyChanged(nameof(IsIoxFitted));
            }
        }

        private bool _isPeripheralsSet;

        public bool IsPeripheralsSet
        {
            get => _isPeripheralsSet;
            set
            {
                _isPeripheralsSet = value;
                UpdateAvailableCmdInAndCmdOutOptions();
                RaisePropertyChanged(nameof(IsPeripheralsSet));
            }
        }

        private short _ioxInputMode;

        public short IoxInputMode
        {
            get => _ioxInputMode;
            set
            {
                _ioxInputMode = value;
                RaisePropertyChanged(nameof(IoxInputMode));
            }
        }

        private short _ioxOutputMode;

        public short IoxOutputMode
        {
            get => _ioxOutputMode;
            set
            {
                _ioxOutputMode = value;
                RaisePropertyChanged(nameof(IoxOutputMode));
            }
        }

        private short _ioxMaInLow;

        public short IoxMaInLow
        {
            get => _ioxMaInLow;
            set
            {
                _ioxMaInLow = value;
                RaisePropertyChanged(nameof(IoxMaInLow));
            }
        }

        private short _ioxMaInHigh;

        public short IoxMaInHigh
        {
            get => _ioxMaInHigh;
            set
            {
                _ioxMaInHigh = value;
                RaisePropertyChanged(nameof(IoxMaInHigh));
            }
        }

        private short _ioxMaOutLow;

        public short IoxMaOutLow
        {
            get => _ioxMaOutLow;
            set
            {
                _ioxMaOutLow = value;
                RaisePropertyChanged(nameof(IoxMaOutLow));
            }
        }

        private short _ioxMaOutHigh;

        public short IoxMaOutHigh
        {
            get => _ioxMaOutHigh;
            set
            {
                _ioxMaOutHigh = value;
                RaisePropertyChanged(nameof(IoxMaOutHigh));
            }
        }

        private bool _isScanMode;

        /// <summary>
        /// Changing this does not rebuild the option lists; the new value is only picked up on the
        /// next rebuild triggered by IsIoxFitted or IsPeripheralsSet.
        /// </summary>
        public bool IsScanMode
        {
            get => _isScanMode;
            set
            {
                _isScanMode = value;
                RaisePropertyChanged(nameof(IsScanMode));
            }
        }

        private string _units;

        public string Units
        {
            get => _units;
            set
            {
                _units = value;
                RaisePropertyChanged(nameof(Units));
            }
        }

        /// <summary>
        /// For example a firmware string "18.2" gives true and "17.9" gives false.
        /// </summary>
        public bool ScanModeSupported => _firmwareVersion >= 18.0;

        public InOutTabViewModel()
        {
            SaveCommand = new DelegateCommand(OnSave);
            ReloadCommand = new DelegateCommand(OnReload);
        }

        public System.Windows.Input.ICommand SaveCommand { get; private set; }

        public System.Windows.Input.ICommand ReloadCommand { get; private set; }

        /// <summary>
        /// Rebuilds both lists on the UI thread through Dispatcher.Invoke, which blocks the caller
        /// until the rebuild finishes and relies on Application.Current being set. For example,
        /// firmware 10.5 with IOX fitted, mode 3, several detectors and scan mode off gives CmdIn
        /// NotUsed, SampleAndHold, ResetPeakPicker, LED, MaEmissivity, MaNonGrayness and
        /// MaBackground. An IOX-fitted single-detector instrument without scan mode or peripherals
        /// gives CmdOut Alarms, Watchdog and MaTInstrument.
        /// </summary>
        private void UpdateAvailableCmdInAndCmdOutOptions()
        {
            var uiContext = System.Windows.Application.Current.Dispatcher;
            uiContext.Invoke(() =>
            {
                //
                // Available options for CmdIn/CmdOut depend on the IOX module being fitted
                // and the peripherals set on the instrument. These are set to default options
                // prior to reading the IOX settings which may then update these options.
                //
                CmdInOptions.Clear();
                CmdOutOptions.Clear();
                CmdInOptions.Add(System5Resources.CommandInEnum_NotUsed);
                CmdInOptions.Add(System5Resources.CommandInEnum_SampleAndHold);
                CmdInOptions.Add(System5Resources.CommandInEnum_ResetPeakPicker);
                // Below firmware 10.0, CmdIn keeps only the three entries above, whatever the IOX
                // state.
                if (_firmwareVersion >= 10.0)
                {
                    CmdInOptions.Add(System5Resources.CommandInEnum_LED);

                    //
                    // MA options depend on whether the IOX is fitted and the mode of the instrument
                    //
                    if (IsIoxFitted)
                    {
                        //
                        // MATEmissivity and MANonGrayness are only available in these modes
                        //
                        if (_mode < 7)
                        {
                            CmdInOptions.Add(System5Resources.CommandInEnum_MaEmissivity);
                            if (_isMultiDetector)
                                CmdInOptions.Add(System5Resources.CommandInEnum_MaNonGrayness);
                        }
                        CmdInOptions.Add(System5Resources.CommandInEnum_MaBackground);

                        //
                        // Scan mode requires a specific set of modules fitted to the instrument
                        //
                        if (IsScanMode)
                            CmdInOptions.Add(System5Resources.CommandInEnum_Scan);
                    }
                }

                // Alarms and watchdog options are always available
                CmdOutOptions.Add(System5Resources.CommandOutEnum_Alarms);
                CmdOutOptions.Add(System5Resources.CommandOutEnum_Watchdog);

                //
                // MA options depend on whether the IOX is fitted and the number of detectors
                // the instrument supports
                //
                if (IsIoxFitted)
                {
                    if (_isMultiDetector)
                    {
                        CmdOutOptions.Add(System5Resources.CommandOutEnum_MaSignalPercentage);

                        if (_nApps > 0)
                        {
                            CmdOutOptions.Add(System5Resources.CommandOutEnum_MaEmissivity1);
                            CmdOutOptions.Add(System5Resources.CommandOutEnum_MaEmissivity2);
                        }

                        CmdOutOptions.Add(System5Resources.CommandOutEnum_MaT1);
                        CmdOutOptions.Add(System5Resources.CommandOutEnum_MaT2);
                    }

                    CmdOutOptions.Add(System5Resources.CommandOutEnum_MaTInstrument);

                    // Unlike the CmdIn Scan option, this one also appears when peripherals are
                    // set, even with scan mode off.
                    if (IsScanMode || IsPeripheralsSet)
                        CmdOutOptions.Add(System5Resources.CommandOutEnum_Scan);
                }

                // The option lists have just changed, so listeners of the selected IOX modes are
                // told to read them again.
                RaisePropertyChanged(nameof(IoxInputMode));
                RaisePropertyChanged(nameof(IoxOutputMode));
            });
        }

        /// <summary>
        /// Writes, pauses and reads back on the calling thread; any exception is logged and shown
        /// in the exception dialog instead of propagating.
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

        private void ReadDeviceSettings()
        {
            if (_device == null)
                return;

            _mode = _device.GetMode();
            _nApps = _device.GetNApps();

            // Parsing with the invariant culture reads "18.2" as 18.2 whatever the PC's decimal
            // separator; an unparsable string keeps the previous version and raises no change for
            // ScanModeSupported.
            if (double.TryParse(_device.GetFirmwareVersion(), NumberStyles.Float, CultureInfo.InvariantCulture,
                    out var firmwareVersionFloat))
            {
                _firmwareVersion = firmwareVersionFloat;
                RaisePropertyChanged(nameof(ScanModeSupported));
            }

            _isMultiDetector = _device.GetEnMode() > 2;

            IsAnalogOutputMode = _device.GetOutputModeFlag();
            AnalogOutputLowTemp = _device.GetOutputRangeMin();
            AnalogOutputHighTemp = _device.GetOutputRangeMax();
            IsContactState = _device.GetContactModeFlag();
            // The value read is also kept in _lastScanMode, so a save without a user change skips
            // the scan-mode write.
            IsScanMode = _lastScanMode = _device.GetScanMode();
            // Each of these two assignments rebuilds the option lists; by this point the cached
            // mode, app count, firmware and detector fields and IsScanMode are already current.
            IsIoxFitted = _device.GetIoxFittedFlag();
            IsPeripheralsSet = _device.GetIsPeripheralsSetFlag();

            // IoxInputMode and IoxOutputMode are assigned only after both rebuilds, so the
            // matching options are already in the lists.
            IoxSettings ioxSettings = _device.GetIoxSettings();
            IoxInputMode = ioxSettings.InputMode;
            IoxOutputMode = ioxSettings.OutputMode;
            IoxMaInLow = ioxSettings.MaInLow;
            IoxMaInHigh = ioxSettings.MaInHigh;
            IoxMaOutLow = ioxSettings.MaOutLow;
            IoxMaOutHigh = ioxSettings.MaOutHigh;
            Units = _device.GetTemperatureUnits();
        }

        /// <summary>
        /// Apart from the reset flag and the scan mode, every value is sent on each save whether or
        /// not it changed.
        /// </summary>
        private void WriteDeviceSettings()
        {
            if (_device == null)
                return;

            _device.SetOutputModeFlag(IsAnalogOutputMode);
            _device.SetOutputRangeMin(AnalogOutputLowTemp);
            _device.SetOutputRangeMax(AnalogOutputHighTemp);
            _device.SetContactModeFlag(IsContactState);

            // All six IOX values go to the device in one IoxSettings call.
            var settings = new IoxSettings(IoxInputMode, IoxOutputMode, IoxMaInLow, IoxMaInHigh, IoxMaOutLow,
                IoxMaOutHigh);
            // The reset flag is set only after this write. Input mode 2 is also the position of
            // ResetPeakPicker in CmdInOptions, after NotUsed and SampleAndHold, and scan mode is
            // written last.
            _device.SetIoxSettings(settings);

            // If CmdIn set to reset peak picker, then set also the resetpeakpicker property of sensor as well.
            if (IoxInputMode == 2)
                _device.SetCommandInResetFlag(true);

            // Scan mode setting is on EEPROM, so only write it if it has changed
            if (_lastScanMode != IsScanMode)
                _device.SetScanMode(IsScanMode);
        }
    }
}

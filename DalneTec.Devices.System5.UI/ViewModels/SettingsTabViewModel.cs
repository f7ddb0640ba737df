/*
 * Binds a System5 device's general settings (emissivity, units, measurement mode, temperature
 * offset, emissivity limits and background correction) to a WPF view. Assigning Device reads every
 * setting from the device into the bindable properties. Save writes them back, waits 100 ms and
 * reads them again, so the view shows what the device then reports; Reload only reads. Changes to
 * EnMode and AppNames both rebuild ModeOptions, the key/label list from which ModePair is picked
 * once Mode has been read. The first read with a device also starts a background thread that polls
 * the spot temperature into SpotTemp every 500 ms until Dispose clears its run flag.
 */
using DalneTec.Common;
using DalneTec.Devices.Api.Level2;
using DalneTec.Devices.System5.Api;
using DalneTec.Devices.System5.Api.Settings;
using DalneTec.Devices.System5.UI.Resources;

using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;


namespace DalneTec.Devices.System5.UI.ViewModels
{
    public class SettingsTabViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Null until Device is assigned; ReadDeviceSettings and WriteDeviceSettings return early
        /// while it is null.
        /// </summary>
        Api.System5 _device = null;

        /// <summary>
        /// Created in the constructor but started only by ReadDeviceSettings, and only while its
        /// state is still Unstarted, so this thread is started at most once.
        /// </summary>
        System.Threading.Thread _temperatureThread = null;
        /// <summary>
        /// Loop condition for ReadTemperatures; once Dispose sets it false, the loop ends at its
        /// next check, up to 500 ms later.
        /// </summary>
        bool _runTempThread = true;
        private bool _disposed = false;

        /// <summary>
        /// The polling thread is only created here; starting it waits until a device has been read.
        /// </summary>
        public SettingsTabViewModel()
        {
            SaveCommand = new DelegateCommand(OnSave);
            ReloadCommand = new DelegateCommand(OnReload);
            ApplyAutoEmissivityCommand = new DelegateCommand(OnAutoEmissivity);
            EmissivityManager = new EmissivityManager();
            _temperatureThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(ReadTemperatures));
        }

        /// <summary>
        /// Used by the command handlers to show any exception they catch, so it must be assigned
        /// before a command can fail.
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
                // Reads all settings as soon as a device is assigned; assigning null just stores
                // it, because ReadDeviceSettings returns early.
                ReadDeviceSettings();
            }
        }

        public ICommand SaveCommand { get; private set; }

        public ICommand ReloadCommand { get; private set; }

        public ICommand ApplyAutoEmissivityCommand { get; private set; }

        public string InstrumentType
        {
            get;
            private set;
        }

        private double _emissivity1;

        public double Emissivity1
        {
            get
            {
                // Only the getter rounds; the field keeps full precision. For example, 0.95372 is
                // shown as 0.954, and WriteDeviceSettings sends that rounded value because it
                // reads this property.
                return System.Math.Round(_emissivity1, 3);
            }
            set
            {
                _emissivity1 = value;
                RaisePropertyChanged("Emissivity1");
            }
        }

        private double _emissivity2;

        public double Emissivity2
        {
            get
            {
                return System.Math.Round(_emissivity2, 3);
            }
            set
            {
                _emissivity2 = value;
                RaisePropertyChanged("Emissivity2");
            }
        }

        private string _units;

        public string Units
        {
            get
            {
                return _units;
            }
            set
            {
                _units = value;
                RaisePropertyChanged("Units");
            }
        }

        /// <summary>
        /// Localised labels, Celsius first; Units holds one of them, and GetLocalisedTemp and
        /// GetInvariantTemp map between these labels and the device codes.
        /// </summary>
        public IEnumerable<string> UnitsData
        {
            get
            {
                yield return System5Resources.UnitsEnum_C;
                yield return System5Resources.UnitsEnum_F;
            }
        }

        private bool _isMultiDetectorDevice = false;

        /// <summary>
        /// Gets or sets a value indicating whether this is multi detector device
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this is multi detector device; otherwise, <c>false</c>.
        /// </value>
        public bool IsMultiDetectorDevice
        {
            get
            {
                return _isMultiDetectorDevice;
            }
            set
            {
                _isMultiDetectorDevice = value;
                RaisePropertyChanged("IsMultiDetectorDevice");
            }
        }

        private byte _enMode = 0;
        public byte EnMode
        {
            get
            {
                return _enMode;
            }
            set
            {
                _enMode = value;

                // The flag is only ever set here and never cleared. Once an EnMode above 2 has
                // been seen, it stays true for this instance even if a later read returns a
                // smaller value.
                if (_enMode > 2)
                {
                    IsMultiDetectorDevice = true;
                }

                RaisePropertyChanged("EnMode");
                // Available modes depend on EnMode, so the option list is rebuilt on every change.
                UpdateModeOptions();
            }
        }

        /// <summary>
        /// Keys are the mode numbers held by Mode and sent with SetMode; values are the labels
        /// shown for them.
        /// </summary>
        private Dictionary<short, string> _modeOptions = new Dictionary<short, string>();

        /// <summary>
        /// Modes
        /// </summary>
        public Dictionary<short, string> ModeOptions
        {
            get
            {
                return _modeOptions;
            }
            set
            {
                _modeOptions = value;
                RaisePropertyChanged("ModeOptions");
            }
        }

        private short _mode = 0;
        public short Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                _mode = value;
                RaisePropertyChanged("Mode");
            }
        }

        private KeyValuePair<short, string> _modePair;

        /// <summary>
        /// Set at the end of ReadDeviceSettings to the option whose key equals Mode. If no key
        /// matches, it is the default pair: key 0 with a null label.
        /// </summary>
        public KeyValuePair<short, string> ModePair
        {
            get
            {
                return _modePair;
            }
            set
            {
                _modePair = value;
                RaisePropertyChanged("ModePair");
            }
        }

        private short _nApps = 0;
        public short NApps
        {
            get
            {
                return _nApps;
            }
            set
            {
                _nApps = value;
                RaisePropertyChanged("NApps");
            }
        }

        private string appNames;

        public string AppNames
        {
            get
            {
                return appNames;
            }
            set
            {
                appNames = value;
                RaisePropertyChanged("AppNames");
                // Application names add entries to the mode list, so the list is rebuilt here as
                // well.
                UpdateModeOptions();
            }
        }

        private double _nonGrayness = 0.0;
        public double NonGrayness
        {
            get
            {
                // Rounded to four decimals on read only; the field keeps full precision.
                return System.Math.Round(_nonGrayness, 4);
            }
            set
            {
                _nonGrayness = value;
                RaisePropertyChanged("NonGrayness");
            }
        }

        private short _autoEmissivityTargetTemperature;
        public short AutoEmissivityTargetTemperature
        {
            get
            {
                return _autoEmissivityTargetTemperature;
            }
            set
            {
                _autoEmissivityTargetTemperature = value;
                RaisePropertyChanged("AutoEmissivityTargetTemperature");
            }
        }

        /// <summary>
        /// When this is non-null at save, it is sent as the auto-emissivity target instead of
        /// writing the offset, and then reset to null.
        /// </summary>
        private short? _thermocoupleTemperature;
        public short? ThermocoupleTemperature
        {
            get
            {
                return _thermocoupleTemperature;
            }
            set
            {
                _thermocoupleTemperature = value;
                RaisePropertyChanged("ThermocoupleTemperature");
            }
        }

        private short _offsetAppTemperature = 0;
        public short OffsetAppTemperature
        {
            get
            {
                return _offsetAppTemperature;
            }
            set
            {
                // Values outside the open range -2000 to 2000 are ignored without notification,
                // keeping the previous value. For example, 1999 is accepted and 2000 is not. This
                // also applies to a value read from the device.
                if ((value > -2000) && (value < 2000))
                {
                    _offsetAppTemperature = value;
                    RaisePropertyChanged("OffsetAppTemperature");
                }
            }
        }

        private bool _isEmissivityLowLimit = false;
        public bool IsEmissivityLowLimit
        {
            get
            {
                return _isEmissivityLowLimit;
            }
            set
            {
                _isEmissivityLowLimit = value;
                RaisePropertyChanged("IsEmissivityLowLimit");
            }
        }

        private double _emissivityLowLimit = 0.0;
        public double EmissivityLowLimit
        {
            get
            {
                return _emissivityLowLimit;
            }
            set
            {
                _emissivityLowLimit = value;
                RaisePropertyChanged("EmissivityLowLimit");
            }
        }

        private bool _isEmissivityHighLimit = false;
        public bool IsEmissivityHighLimit
        {
            get
            {
                return _isEmissivityHighLimit;
            }
            set
            {
                _isEmissivityHighLimit = value;
                RaisePropertyChanged("IsEmissivityHighLimit");
            }
        }

        private double _emissivityHighLimit = 0.0;
        public double EmissivityHighLimit
        {
            get
            {
                return _emissivityHighLimit;
            }
            set
            {
                _emissivityHighLimit = value;
                RaisePropertyChanged("EmissivityHighLimit");
            }
        }

        private bool _isBackgroundCorrection = false;
        public bool IsBackgroundCorrection
        {
            get
            {
                return _isBackgroundCorrection;
            }
            set
            {
                _isBackgroundCorrection = value;
                RaisePropertyChanged("IsBackgroundCorrection");

                // Recomputed in both background setters: the manual background temperature is
                // enabled only when correction is on and automatic correction is off, e.g. on and
                // off gives true, on and on gives false.
                IsBackgroundTemperatureEnabled = IsBackgroundCorrection && !IsAutoBackgroundCorrection;
            }
        }

        private short _backgroundTemperature;
        public short BackgroundTemperature
        {
            get
            {
                return _backgroundTemperature;
            }
            set
            {
                _backgroundTemperature = value;
                RaisePropertyChanged("BackgroundTemperature");
            }
        }


        private bool _isAutoBackgroundCorrection = false;
        public bool IsAutoBackgroundCorrection
        {
            get
            {
                return _isAutoBackgroundCorrection;
            }
            set
            {
                _isAutoBackgroundCorrection = value;
                RaisePropertyChanged("IsAutoBackgroundCorrection");

                IsBackgroundTemperatureEnabled = IsBackgroundCorrection && !IsAutoBackgroundCorrection;
            }
        }

        private bool _isBackgroundTemperatureEnabled = false;
        public bool IsBackgroundTemperatureEnabled
        {
            get
            {
                return _isBackgroundTemperatureEnabled;
            }
            set
            {
                _isBackgroundTemperatureEnabled = value;
                RaisePropertyChanged("IsBackgroundTemperatureEnabled");
            }
        }

        private double _spotTemp;

        /// <summary>
        /// Assigned from the polling thread, so its change notification is raised on that thread,
        /// not the UI thread.
        /// </summary>
        public double SpotTemp
        {
            get
            {
                return _spotTemp;
            }
            set
            {
                _spotTemp = value;
                RaisePropertyChanged("SpotTemp");
            }
        }

        private EmissivityManager _emissivityManager;

        public EmissivityManager EmissivityManager
        {
            get
            {
                return _emissivityManager;
            }
            set
            {
                _emissivityManager = value;
                RaisePropertyChanged("EmissivityManager");
            }
        }

        public void Dispose()
        {
            // Repeated calls do nothing after the first.
            if (!_disposed)
            {
                _disposed = true;

                if (_temperatureThread != null)
                {
                    // Only clears the run flag. The thread is not joined and ends by itself at its
                    // next loop check.
                    _runTempThread = false;
                    _temperatureThread = null;
                }
            }
        }

        /// <summary>
        /// This and the following three methods forward straight to EmissivityManager.
        /// </summary>
        internal void AddNewEmissivity(string materialType, double e1, double e2, string materialName)
        {
            EmissivityManager.AddNewEmissivity(materialType, e1, e2, materialName);
        }

        internal void DeleteEmissivity(Emissivity emissivity)
        {
            EmissivityManager.DeleteEmissivity(emissivity);
        }

        internal void ExportEmissivityEntries(string path)
        {
            EmissivityManager.ExportEntries(path);
        }

        internal void ImportEmissivityEntries(string path)
        {
            EmissivityManager.ImportEntries(path);
        }

        #region Private methods


        /// <summary>
        /// Each of the low seven EnMode bits adds a fixed mode at a fixed key: 1 gives 0 Mono1, 2
        /// gives 1 Mono2, 4 gives 2 Duo, 8 gives 3 Ratio, 16 gives 4 Multi, 32 gives 5 WMaster, and
        /// 64 gives 6 EMaster. The key counter advances whether or not the bit is set, so keys can
        /// have gaps. For example, EnMode 9 gives {0: Mono1, 3: Ratio}.
        /// </summary>
        private void UpdateModeOptions()
        {
            byte enMode = this.EnMode;

            {
                short mode = 0;

                var modeOptions = new Dictionary<short, string>();

                if ((enMode & 1) == 1)
                {
                    modeOptions.Add(mode, System5Resources.ModeEnum_Mono1);
                }

                mode++;

                if ((enMode & 2) == 2)
                {
                    modeOptions.Add(mode, System5Resources.ModeEnum_Mono2);
                }

                mode++;

                if ((enMode & 4) == 4)
                {
                    modeOptions.Add(mode, System5Resources.ModeEnum_Duo);
                }

                mode++;

                if ((enMode & 8) == 8)
                {
                    modeOptions.Add(mode, System5Resources.ModeEnum_Ratio);
                }

                mode++;

                if ((enMode & 16) == 16)
                {
                    modeOptions.Add(mode, System5Resources.ModeEnum_Multi);
                }

                mode++;

                if ((enMode & 32) == 32)
                {
                    modeOptions.Add(mode, System5Resources.ModeEnum_WMaster);
                }

                mode++;

                if ((enMode & 64) == 64)
                {
                    modeOptions.Add(mode, System5Resources.ModeEnum_EMaster);
                }

                // With bit 128 set, each non-empty comma-separated application name gets the next
                // key, from 7 upward. Empty entries are skipped without using a key, and names are
                // not trimmed. For example, "A,,B" adds 7: A and 8: B.
                if ((enMode & 128) == 128 && this.AppNames != null)
                {
                    string[] names = this.AppNames.Split(',');

                    foreach (string name in names)
                    {
                        if (!string.IsNullOrEmpty(name))
                        {
                            mode++;
                            modeOptions.Add(mode, name);
                        }
                    }
                }

                // A new dictionary is assigned so that the ModeOptions setter raises change
                // notification.
                ModeOptions = modeOptions;
            }
        }

        private void OnSave()
        {
            try
            {
                WriteDeviceSettings();

                // Waits 100 ms after writing, then reads back so the view reflects what the device
                // reports.
                System.Threading.Thread.Sleep(100);

                ReadDeviceSettings();
            }
            catch (Exception ex)
            {
                // Any exception from writing or reading is logged and shown. The remaining steps
                // are skipped, so the device may be left with only some settings written.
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

        private void OnAutoEmissivity()
        {
            try
            {
                // Sends the target temperature, waits one second, then reads back both
                // emissivities and the non-greyness. Other settings are not reread.
                _device.SetAutoEmissivityTargetTemperature(AutoEmissivityTargetTemperature);

                System.Threading.Thread.Sleep(1000);

                Emissivity1 = _device.GetEmissivity1();
                Emissivity2 = _device.GetEmissivity2();
                NonGrayness = _device.GetNonGreyness();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable to apply auto emissivity", ex, "OnAutoEmissivity");
                var dialogParameters = new DalneTec.UI.Wpf.ViewModels.ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(dialogParameters);
            }
        }

        /// <summary>
        /// EnMode and AppNames are read first so that ModeOptions is complete before ModePair is
        /// looked up from Mode at the end.
        /// </summary>
        private void ReadDeviceSettings()
        {
            if (_device == null)
            {
                return;
            }

            EnMode = _device.GetEnMode();

            AppNames = _device.GetAppNames();

            Emissivity1 = _device.GetEmissivity1();
            Emissivity2 = _device.GetEmissivity2();
            // The device code "F" maps to the Fahrenheit label; any other code maps to Celsius.
            Units = GetLocalisedTemp(_device.GetTemperatureUnits());
            Mode = _device.GetMode();
            NApps = _device.GetNApps();

            NonGrayness = _device.GetNonGreyness();

            OffsetAppTemperature = _device.GetOffsetAppTemperature();

            Api.Settings.EmissivitySettings emissivitySettings = _device.GetEmissivitySettings();
            IsEmissivityLowLimit = emissivitySettings.IsLowLimit;
            EmissivityLowLimit = emissivitySettings.LowLimit;
            IsEmissivityHighLimit = emissivitySettings.IsHighLimit;
            EmissivityHighLimit = emissivitySettings.HighLimit;

            BackgroundTemperature = _device.GetBackgroundTemp();

            // Background correction is set before automatic correction, so the second setter
            // computes IsBackgroundTemperatureEnabled from both values just read.
            IsBackgroundCorrection = _device.GetBackgroundCorrectionStatus();
            IsAutoBackgroundCorrection = _device.GetAutoBackgroundCorrectionStatus();

            ModePair = ModeOptions.FirstOrDefault(x => x.Key == this.Mode);

            InstrumentType = _device.GetInstrumentType();

            // Because the Device setter calls this method, polling begins with the first device
            // assigned; later reads find the thread already started and skip this.
            if (_temperatureThread.ThreadState == System.Threading.ThreadState.Unstarted)
            {
                _temperatureThread.Start();
            }
        }

        private void WriteDeviceSettings()
        {
            if (_device == null)
            {
                return;
            }

            _device.SetEmissivity1(Emissivity1);
            _device.SetEmissivity2(Emissivity2);
            // Any label other than the Fahrenheit one is sent as "C".
            _device.SetTemperatureUnits(GetInvariantTemp(Units));
            _device.SetMode(Mode);
            // The thermocouple value and the offset are never both written in one save; a pending
            // thermocouple value takes precedence and is consumed.
            if (this.ThermocoupleTemperature != null)
            {
                _device.SetAutoEmissivityTargetTemperature(this.ThermocoupleTemperature.Value);
                this.ThermocoupleTemperature = null;
            }
            else
            {
                _device.SetOffsetAppTemperature(OffsetAppTemperature);
            }
            // The constructor takes both limit flags first and then both limit values.
            Api.Settings.EmissivitySettings emissivitySettings = new Api.Settings.EmissivitySettings(IsEmissivityLowLimit, IsEmissivityHighLimit, EmissivityLowLimit, EmissivityHighLimit);
            _device.SetEmissivitySettings(emissivitySettings);
            _device.SetBackgroundTemp(BackgroundTemperature);

            _device.SetBackgroundCorrectionStatus(IsBackgroundCorrection);
            _device.SetAutoBackgroundCorrectionStatus(IsAutoBackgroundCorrection);
        }

        /// <summary>
        /// Exceptions from GetTemperature are swallowed, so a failed read leaves SpotTemp at its
        /// last value and polling continues after the 500 ms pause.
        /// </summary>
        private void ReadTemperatures(object state)
        {
            while (_runTempThread)
            {
                try
                {
                    SpotTemp = _device.GetTemperature();
                }
                catch (Exception)
                { }

                System.Threading.Thread.Sleep(500);
            }
        }

        #region Temperature mapping

        private string GetLocalisedTemp(string temp)
        {
            if (temp == "F")
                return System5Resources.UnitsEnum_F;
            return System5Resources.UnitsEnum_C;
        }

        private string GetInvariantTemp(string temp)
        {
            if (temp == System5Resources.UnitsEnum_F)
                return "F";
            return "C";
        }

        #endregion

        #endregion
    }
}

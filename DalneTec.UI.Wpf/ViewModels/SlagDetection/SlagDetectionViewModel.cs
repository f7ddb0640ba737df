/*
 * Presents the slag detection section of one SlagSettings object as bindable properties for
 * editing, and derives apparent steel and slag start temperatures from the tap temperature and the
 * emissivities. The constructor copies the stored values in through the property setters, so the
 * side effects that run on user edits also run during load. IsAutoTap and TapEndCondition keep
 * each other consistent, and TapEndCondition also drives the ShowEndDelay and ShowTriggers flags.
 * A subscription to TriggerService persists a fallback to AutoTap when the trigger chosen to end a
 * tap is removed, and Dispose ends that subscription.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings.SlagDetection;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;
using DalneTec.Processors.Triggers;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalneTec.UI.Wpf.ViewModels.SlagDetection
{
    public class SlagDetectionViewModel : BindableBase, IDisposable
    {
        private TemperatureCorrection _correction;
        private TriggerService _triggerService;
        private SlagSettings _slagSettings;
        private SettingsBase _settings;
        private bool _isAutoTap;
        public bool _isTapDetectionOff;
        private int _autoTapPixelCount;
        private double _autoTapStartDelay;
        private TapEndConditions _tapEndCondition;
        private double _endTapDelayTime;
        private string _triggerName;
        private List<string> _availableTriggers;
        private int _endTapTime;
        private bool _isSlagAlarm;
        private int _alarmThresholdForSteel;
        private int _alarmThresholdForSlag;
        private double _alarmDelayTime;
        private int _tapTemperatureInput;
        private bool _isCustomEmissivity;
        private double _steelEmissivity;
        private double _slagEmissivity;
        private bool _isMeltMasterCalculation;
        private bool _isPeakPickerForSteelSmoothing;
        private bool _isValleyPickerForSlagSmoothing;

        public int MinimumTapTemperatureInput { get; set; } = 900;

        /// <summary>
        /// _slagSettings and _correction are assigned before LoadSettings because the setters it
        /// calls run CalculateApparentThresholds, which reads both; LoadTriggers then fills the
        /// trigger list and subscribes to trigger changes.
        /// </summary>
        public SlagDetectionViewModel(SlagSettings settings, TemperatureCorrection temperatureCorrection)
        {
            _slagSettings = settings;
            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
            _correction = temperatureCorrection;
            LoadSettings(_slagSettings);
            LoadTriggers();
        }

        public bool IsAutoTap
        {
            get => _isAutoTap;
            set
            {
                // Turning auto tap off clears an AutoTap end condition to None, and turning it on
                // replaces None with AutoTap. The TapEndCondition setter calls back into this
                // setter, but only one level deep: setting true while the condition is None sets
                // AutoTap, whose setter sets IsAutoTap to true again, and that nested call sees
                // AutoTap rather than None and changes nothing more.
                _isAutoTap = value;
                if (!_isAutoTap)
                {
                    if (TapEndCondition == TapEndConditions.AutoTap)
                    {
                        TapEndCondition = TapEndConditions.None;
                    }
                }
                else
                {
                    if (TapEndCondition == TapEndConditions.None)
                    {
                        TapEndCondition = TapEndConditions.AutoTap;
                    }
                }
                RaisePropertyChanged(nameof(IsAutoTap));
            }
        }

        public bool IsTapDetectionOff
        {
            get => _isTapDetectionOff;
            set
            {
                _isTapDetectionOff = value;
                RaisePropertyChanged(nameof(IsTapDetectionOff));
            }
        }

        public int AutoTapPixelCount
        {
            get => _autoTapPixelCount;
            set
            {
                _autoTapPixelCount = value;
                RaisePropertyChanged(nameof(AutoTapPixelCount));
            }
        }


        public double AutoTapStartDelay
        {
            get => _autoTapStartDelay;
            set
            {
                _autoTapStartDelay = value;
                RaisePropertyChanged(nameof(AutoTapStartDelay));
            }
        }

        public TapEndConditions TapEndCondition
        {
            get => _tapEndCondition;
            set
            {
                // Keeps IsAutoTap in line with the chosen condition: None turns auto tap off,
                // AutoTap turns it on, and Time or Trigger leave it as it is. The nested IsAutoTap
                // call does not loop back, because the field already holds the new condition when
                // that setter reads TapEndCondition.
                _tapEndCondition = value;
                if (_tapEndCondition == TapEndConditions.None && IsAutoTap)
                {
                    IsAutoTap = false;
                }
                if (_tapEndCondition == TapEndConditions.AutoTap)
                {
                    IsAutoTap = true;
                }
                // Recomputes which end-of-tap inputs are visible before the change of
                // TapEndCondition itself is announced.
                ShowTapConditions();
                RaisePropertyChanged(nameof(TapEndCondition));
            }
        }

        public double EndTapDelayTime
        {
            get => _endTapDelayTime;
            set
            {
                _endTapDelayTime = value;
                RaisePropertyChanged(nameof(EndTapDelayTime));
            }
        }

        public string TriggerName
        {
            get => _triggerName;
            set
            {
                _triggerName = value;
                RaisePropertyChanged(nameof(TriggerName));
            }
        }

        public List<string> AvailableTriggers
        {
            get => _availableTriggers;
            set
            {
                _availableTriggers = value;
                RaisePropertyChanged(nameof(AvailableTriggers));
            }
        }

        public int EndTapTime
        {
            get => _endTapTime;
            set
            {
                _endTapTime = value;
                RaisePropertyChanged(nameof(EndTapTime));
            }
        }

        public bool IsSlagAlarm
        {
            get => _isSlagAlarm;
            set
            {
                _isSlagAlarm = value;
                // Recalculates the apparent temperatures, which read this flag when choosing the
                // default emissivities.
                CalculateApparentThresholds();
                RaisePropertyChanged(nameof(IsSlagAlarm));
            }
        }

        public int AlarmThresholdForSteel
        {
            get => _alarmThresholdForSteel;
            set
            {
                _alarmThresholdForSteel = value;
                RaisePropertyChanged(nameof(AlarmThresholdForSteel));
                // The complement depends on the steel threshold and has no setter of its own, so
                // its change is raised here.
                RaisePropertyChanged(nameof(SlagThresholdForSteelAlarm));
            }
        }

        /// <summary>
        /// Complement to 100 of the steel alarm threshold: a stored 70 gives 30.
        /// </summary>
        public int SlagThresholdForSteelAlarm
        {
            get => 100 - _alarmThresholdForSteel;
        }

        public int AlarmThresholdForSlag
        {
            get => _alarmThresholdForSlag;
            set
            {
                _alarmThresholdForSlag = value;
                RaisePropertyChanged(nameof(AlarmThresholdForSlag));
                RaisePropertyChanged(nameof(SteelThresholdForSlagAlarm));
            }
        }

        /// <summary>
        /// Same complement for the slag threshold, raised by the AlarmThresholdForSlag setter: 25
        /// gives 75.
        /// </summary>
        public int SteelThresholdForSlagAlarm
        {
            get => 100 - _alarmThresholdForSlag;
        }

        public double AlarmDelayTime
        {
            get => _alarmDelayTime;
            set
            {
                _alarmDelayTime = value;
                RaisePropertyChanged(nameof(AlarmDelayTime));
            }
        }

        public int TapTemperatureInput
        {
            get => _tapTemperatureInput;
            set
            {
                _tapTemperatureInput = value;
                // Each new tap temperature immediately recomputes both apparent start
                // temperatures.
                CalculateApparentThresholds();
                RaisePropertyChanged(nameof(TapTemperatureInput));
            }
        }

        public bool IsCustomEmissivity
        {
            get => _isCustomEmissivity;
            set
            {
                _isCustomEmissivity = value;
                CalculateApparentThresholds();
                RaisePropertyChanged(nameof(IsCustomEmissivity));
            }
        }

        /// <summary>
        /// Plain auto-properties without change notification, written by
        /// CalculateApparentThresholds and by LoadSettings.
        /// </summary>
        public int ApparentSteelTempRangeStart { get; set; }

        public int ApparentSlagTempRangeStart { get; set; }

        /// <summary>
        /// Never calculated in this class; it holds only the value copied in by LoadSettings.
        /// </summary>
        public int ApparentSlagTempRangeEnd { get; set; }

        public double SteelEmissivity
        {
            get => _steelEmissivity;
            set
            {
                _steelEmissivity = value;
                CalculateApparentThresholds();
                RaisePropertyChanged(nameof(SteelEmissivity));
            }
        }

        public double SlagEmissivity
        {
            get => _slagEmissivity;
            set
            {
                _slagEmissivity = value;
                CalculateApparentThresholds();
                RaisePropertyChanged(nameof(SlagEmissivity));
            }
        }

        public bool IsMeltMasterCalculation
        {
            get => _isMeltMasterCalculation;
            set
            {
                _isMeltMasterCalculation = value;
                RaisePropertyChanged(nameof(IsMeltMasterCalculation));
            }
        }

        public bool IsPeakPickerForSteelSmoothing
        {
            get => _isPeakPickerForSteelSmoothing;
            set
            {
                _isPeakPickerForSteelSmoothing = value;
                RaisePropertyChanged(nameof(IsPeakPickerForSteelSmoothing));
            }
        }

        public bool IsValleyPickerForSlagSmoothing
        {
            get => _isValleyPickerForSlagSmoothing;
            set
            {
                _isValleyPickerForSlagSmoothing = value;
                RaisePropertyChanged(nameof(IsValleyPickerForSlagSmoothing));
            }
        }

        /// <summary>
        /// Read from the shared SettingsBase on every get and returned as the enum's name, so it
        /// follows the current unit rather than one captured at construction.
        /// </summary>
        public string TemperatureUnit
        {
            get => _settings.DisplaySettings.TemperatureUnits.ToString();
        }

        public IDialogService ExceptionWindowDialog { get; set; }

        /// <summary>
        /// Both flags are written by ShowTapConditions, which raises their change notifications
        /// itself.
        /// </summary>
        public bool ShowEndDelay { get; set; }

        public bool ShowTriggers { get; set; }

        /// <summary>
        /// Copies the detection section into the properties and changes nothing when
        /// DetectionSettings is null. Values go through the setters, so conflicting stored flags
        /// are settled by order: a stored IsAutoTap of false with a TapEndCondition of AutoTap ends
        /// with IsAutoTap true, because the condition is assigned later and its setter wins.
        /// </summary>
        public void LoadSettings(SlagSettings settings)
        {
            var detectionSettings = settings.DetectionSettings;
            if (detectionSettings != null)
            {
                IsAutoTap = detectionSettings.IsAutoTap;
                AutoTapPixelCount = detectionSettings.AutoTapPixelCount;
                AutoTapStartDelay = detectionSettings.AutoTapStartDelay;
                IsTapDetectionOff = detectionSettings.IsTapDetectionOff;
                TapEndCondition = detectionSettings.TapEndCondition;
                EndTapDelayTime = detectionSettings.EndTapDelayTime;
                TriggerName = detectionSettings.TriggerName;
                EndTapTime = detectionSettings.EndTapTime;
                IsSlagAlarm = detectionSettings.IsSlagAlarm;
                AlarmThresholdForSteel = detectionSettings.AlarmThresholdForSteel;
                AlarmThresholdForSlag = detectionSettings.AlarmThresholdForSlag;
                AlarmDelayTime = detectionSettings.AlarmDelayTime;
                // These stored values survive only while no recalculation runs: the
                // TapTemperatureInput setter that follows recomputes both whenever _correction and
                // the detection section are present.
                ApparentSteelTempRangeStart = detectionSettings.ApparentSteelTempRangeStart;
                ApparentSlagTempRangeStart = detectionSettings.ApparentSlagTempRangeStart;
                TapTemperatureInput = detectionSettings.TapTemperatureInput;
                IsCustomEmissivity = detectionSettings.IsCustomEmissivity;
                SteelEmissivity = detectionSettings.SteelEmissivity;
                SlagEmissivity = detectionSettings.SlagEmissivity;
                IsMeltMasterCalculation = detectionSettings.IsMeltMasterCalculation;
                IsPeakPickerForSteelSmoothing = detectionSettings.IsPeakPickerForSteelSmoothing;
                IsValleyPickerForSlagSmoothing = detectionSettings.IsValleyPickerForSlagSmoothing;
                // Recomputes once more with every input loaded, since the calls made by the
                // earlier setters saw partly loaded values.
                CalculateApparentThresholds();
                ShowTapConditions();
                // Assigned after the recalculation, which does not compute this value.
                ApparentSlagTempRangeEnd = detectionSettings.ApparentSlagTempRangeEnd;
            }
        }

        /// <summary>
        /// Derives the apparent start temperatures through
        /// SlagSettings.CalculateApparentTemperature, using _slagSettings and its stored steel and
        /// slag factors rather than any settings object later passed to LoadSettings. While
        /// _correction or the detection section is null it does nothing, leaving the previous
        /// values.
        /// </summary>
        private void CalculateApparentThresholds()
        {
            if (_correction != null && _slagSettings.DetectionSettings != null)
            {
                // Custom emissivities apply only when IsCustomEmissivity is set; otherwise steel
                // uses 0.35 and slag 0.85, whichever way IsSlagAlarm is set.
                double steelEmissivity = _isCustomEmissivity ? _steelEmissivity : _isSlagAlarm ? 0.35 : 0.35;
                double slagEmissivity = _isCustomEmissivity ? _slagEmissivity : _isSlagAlarm ? 0.85 : 0.85;
                ApparentSteelTempRangeStart = _slagSettings.CalculateApparentTemperature(_correction, _tapTemperatureInput, steelEmissivity, _slagSettings.DetectionSettings.CalculatedSteelFactor);
                ApparentSlagTempRangeStart = _slagSettings.CalculateApparentTemperature(_correction, _tapTemperatureInput, slagEmissivity, _slagSettings.DetectionSettings.CalculatedSlagFactor);
            }
        }

        /// <summary>
        /// Copies the trigger names from the shared trigger configuration once; when that
        /// configuration is null the list stays empty.
        /// </summary>
        private void LoadTriggers()
        {
            var triggerConfiguration = ServiceLocator.Current.GetInstance<SettingsBase>().TriggerConfiguration;
            AvailableTriggers = new List<string>();
            if (triggerConfiguration != null)
            {
                AvailableTriggers.AddRange(triggerConfiguration.Triggers.Select(y => y.Name));
            }
            _triggerService = ServiceLocator.Current.GetInstance<TriggerService>();
            // Subscribed here and removed in Dispose, which is why the service instance is kept in
            // a field.
            _triggerService.TriggerProcessChanged += OnTriggerProcessChanged;
        }

        /// <summary>
        /// Acts only while the end condition is Trigger and a Remove change names the trigger
        /// currently selected; additions, other change types and other triggers are ignored.
        /// </summary>
        private void OnTriggerProcessChanged(object sender, TriggerProcessConfigurationChangedEventArgs e)
        {
            if (TapEndCondition == TapEndConditions.Trigger)
            {
                if (e.TriggerProcessChangeType == TriggerProcessChangeType.Remove
                    && e.TriggerProcess.TriggerSettings.Name == TriggerName)
                {
                    // The fallback is written into the shared _slagSettings object and persisted
                    // as a string under SlagSettings.SettingsName; this view model's own
                    // TapEndCondition and TriggerName properties are left unchanged by this
                    // handler.
                    _slagSettings.DetectionSettings.TapEndCondition = TapEndConditions.AutoTap;
                    _slagSettings.DetectionSettings.TriggerName = string.Empty;
                    _settings.ApplicationSettings.UpdateSetting(
                        new Common.Settings.SimpleConfiguration(SlagSettings.SettingsName, _slagSettings.AsString()));
                    // Assigns ApplicationSettings to itself so that its setter runs again after
                    // the update.
                    _settings.ApplicationSettings = _settings.ApplicationSettings;
                }
            }
        }

        /// <summary>
        /// AutoTap and Time both use a delay, so either shows the end delay input; Trigger shows
        /// the trigger list; None hides both.
        /// </summary>
        private void ShowTapConditions()
        {
            ShowEndDelay = _tapEndCondition == TapEndConditions.AutoTap || _tapEndCondition == TapEndConditions.Time;
            ShowTriggers = _tapEndCondition == TapEndConditions.Trigger;

            RaisePropertyChanged(nameof(ShowEndDelay));
            RaisePropertyChanged(nameof(ShowTriggers));
        }

        public void Dispose()
        {
            // Removes the handler added in LoadTriggers.
            _triggerService.TriggerProcessChanged -= OnTriggerProcessChanged;
        }
    }
}

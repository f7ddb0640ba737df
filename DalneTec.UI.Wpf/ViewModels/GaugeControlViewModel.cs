/*
 * Shows one tag's numeric value as a bar gauge with alarm and warning colouring, plus markers for
 * the lowest and highest values over a rolling window. Settings are read from ru's display
 * settings by view id, copied into bindable properties by SetDisplaySettings, and written back by
 * SaveDisplaySettings when the settings dialog is accepted and on Dispose. Tag updates arrive
 * through OnNext, are filtered to the configured TagId and turned into a value on a thread-pool
 * task. Setting Value then re-checks the alarm state, updates the rolling window and raises change
 * notifications for the text, clamped and colour properties. The clamped properties keep values
 * within MinRange to MaxRange unless that range is empty or inverted.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Processors.CustomTag;
using DalneTec.Tags;
using DalneTec.UI.Wpf.Converters;
using DalneTec.UI.Wpf.DisplaySettings;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class GaugeControlViewModel : MessageViewModel, ISlowObserver<Tag>
    {
        private string _viewId;
        /// <summary>
        /// Shown as the value text whenever Value is null, for example after an invalid reading.
        /// </summary>
        private const string InvalidTempMarker = "--.-";
        private TagStore _tagStore;
        private bool _disposed;
        private CustomTagService _customTagService;
        internal GaugeControlSettings _displaySettings;

        //Gauge Settings
        private readonly string[] _stringDpFormats = new[] { "F0", "F1", "F2" };
        /// <summary>
        /// The alarm brush starts as Lime, but SetDisplaySettings replaces it with the configured
        /// AlarmColor; normal stays Lime and warning stays Yellow.
        /// </summary>
        private Brush _fillBrushAlarm, _fillBrushNormal, _fillBrushWarning;
        private bool _isAlarm;
        private bool _isWarning;

        //Bar Gauge Settings
        private Brush _textBackgroundColor, _textColor;
        private string _title;
        private int _minRange, _maxRange;
        private int _minMinUpperThreshold, _minUpperThreshold, _normalUpperThreshold, _maxUpperThreshold;
        private int _setPoint;
        private bool _showLowAlarm;
        private bool _showLowWarning;
        private bool _showHighWarning;
        private bool _showHighAlarm;
        private bool _showSetPoint;

        //Bar Gauge Value and Marker
        private double? _value;
        private double _highestRecordedValue;
        private double _lowestRecordedValue;
        private Brush _barBackgroundColor;
        private bool _showLowestRecordedValueMarker;
        private bool _showHighestRecordedValueMarker;
        /// <summary>
        /// Rolling window of recent values used for the lowest and highest markers, guarded by
        /// _lock.
        /// </summary>
        private List<double> _recordedValues = new List<double>();
        /// <summary>
        /// Shared by OnNext's serialised tasks and UpdateRecordedMarkers; the second lock is taken
        /// while the first is held on the same thread, which Monitor allows because it is
        /// reentrant.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Incremented atomically for each accepted tag as it arrives; _appliedSequence holds the
        /// highest number already shown.
        /// </summary>
        private long _updateSequence;
        private long _appliedSequence;
        /// <summary>
        /// Used as an index into the format array, so only 0, 1 and 2 are valid.
        /// </summary>
        private int _roundDigits;
        public bool AllowDataSourceChange { get; set; } = true;
        public bool ShowWarningIndicator { get; set; } = true;

        public GaugeControlViewModel(string viewId)
        {
            _viewId = viewId;
            GaugeSettingsCommand = new DelegateCommand(OnShowSettings);
            // Settings are parsed from the string stored for this view id before the properties
            // are filled from them.
            _displaySettings = GaugeControlSettings.FromString(ru.DisplaySettings.GetControlSetting(_viewId).Value);
            _customTagService = ServiceLocator.Current.GetInstance<CustomTagService>();
            _tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            _fillBrushAlarm = Brushes.Lime;
            _fillBrushNormal = Brushes.Lime;
            _fillBrushWarning = Brushes.Yellow;
            SetDisplaySettings();
        }

        /// <summary>
        /// Switches the observed tag and reapplies all settings; nothing is saved here.
        /// </summary>
        public void SetTag(TagId tagId)
        {
            _displaySettings.TagId = tagId;
            SetDisplaySettings();
        }

        public Brush TextBackgroundColor
        {
            get => _textBackgroundColor;
            set
            {
                // A frozen copy is stored because frozen brushes can be read from any thread, and
                // Value may change on a thread-pool thread.
                _textBackgroundColor = (Brush)value.GetAsFrozen();
                RaisePropertyChanged("TextBackgroundColor");
            }
        }
        public Brush TextColor
        {
            get => _textColor;
            set
            {
                _textColor = (Brush)value.GetAsFrozen();
                // The bindable field keeps a frozen copy, while the settings receive the brush as
                // passed in.
                _displaySettings.TextColor = value;
                RaisePropertyChanged("TextColor");
            }
        }
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                // The new title is copied into the settings only when they have none, so a
                // configured title is not overwritten.
                if (string.IsNullOrWhiteSpace(_displaySettings.Title))
                {
                    _displaySettings.Title = _title;
                }
                RaisePropertyChanged("Title");
            }
        }
        public int MinRange
        {
            get => _minRange;
            set
            {
                // The clamped properties depend on the range, so they are announced along with it.
                _minRange = value;
                RaisePropertyChanged("MinRange");
                RaisePropertyChanged("ClampedValue");
                RaisePropertyChanged("ClampedHighestRecordedValue");
                RaisePropertyChanged("ClampedLowestRecordedValue");
            }
        }
        public int MaxRange
        {
            get => _maxRange;
            set
            {
                _maxRange = value;
                RaisePropertyChanged("MaxRange");
                RaisePropertyChanged("ClampedValue");
                RaisePropertyChanged("ClampedHighestRecordedValue");
                RaisePropertyChanged("ClampedLowestRecordedValue");
            }
        }
        public int MinMinUpperThreshold
        {
            get => _minMinUpperThreshold;
            set
            {
                _minMinUpperThreshold = value;
                RaisePropertyChanged("MinMinUpperThreshold");
            }
        }
        public int MinUpperThreshold
        {
            get => _minUpperThreshold;
            set
            {
                _minUpperThreshold = value;
                RaisePropertyChanged("MinUpperThreshold");
            }
        }
        public int NormalUpperThreshold
        {
            get => _normalUpperThreshold;
            set
            {
                _normalUpperThreshold = value;
                RaisePropertyChanged("NormalUpperThreshold");
            }
        }
        public int MaxUpperThreshold
        {
            get => _maxUpperThreshold;
            set
            {
                _maxUpperThreshold = value;
                RaisePropertyChanged("MaxUpperThreshold");
            }
        }
        public int SetPoint
        {
            get => _setPoint;
            set
            {
                _setPoint = value;
                RaisePropertyChanged("SetPoint");
            }
        }
        public bool ShowLowAlarm
        {
            get => _showLowAlarm;
            set
            {
                _showLowAlarm = value;
                RaisePropertyChanged("ShowLowAlarm");
            }
        }
        public bool ShowLowWarning
        {
            get => _showLowWarning;
            set
            {
                _showLowWarning = value;
                RaisePropertyChanged("ShowLowWarning");
            }
        }
        public bool ShowHighWarning
        {
            get => _showHighWarning;
            set
            {
                _showHighWarning = value;
                RaisePropertyChanged("ShowHighWarning");
            }
        }
        public bool ShowHighAlarm
        {
            get => _showHighAlarm;
            set
            {
                _showHighAlarm = value;
                RaisePropertyChanged("ShowHighAlarm");
            }
        }
        public bool ShowSetPoint
        {
            get => _showSetPoint;
            set
            {
                _showSetPoint = value;
                RaisePropertyChanged("ShowSetPoint");
            }
        }
        public double? Value
        {
            get => _value;
            set
            {
                // Setting Value drives the alarm check and the rolling window before notifications
                // go out, so bindings read the updated colour and markers.
                _value = value;
                CheckAlarm();
                UpdateRecordedMarkers();
                RaisePropertyChanged("Value");
                RaisePropertyChanged("ValueText");
                RaisePropertyChanged("ClampedValue");
            }
        }
        public double? ClampedValue => ClampToRange(Value);
        public string ValueText
        {
            get
            {
                if (!Value.HasValue)
                {
                    return InvalidTempMarker;
                }
                // Formats with 0 to 2 decimals, e.g. 23.456 with RoundDigits 1 gives "23.5".
                return Value.Value.ToString(_stringDpFormats[RoundDigits]);
            }
        }
        public double HighestRecordedValue
        {
            get => _highestRecordedValue;
            set
            {
                _highestRecordedValue = value;
                RaisePropertyChanged("HighestRecordedValue");
                RaisePropertyChanged("ClampedHighestRecordedValue");
            }
        }
        public double ClampedHighestRecordedValue => ClampToRange(HighestRecordedValue);
        public double LowestRecordedValue
        {
            get => _lowestRecordedValue;
            set
            {
                _lowestRecordedValue = value;
                RaisePropertyChanged("LowestRecordedValue");
                RaisePropertyChanged("ClampedLowestRecordedValue");
            }
        }
        public double ClampedLowestRecordedValue => ClampToRange(LowestRecordedValue);
        public Brush BarBackgroundColor
        {
            // Alarm takes precedence over warning, and warning over normal.
            get
            {
                if (_isAlarm) { return _fillBrushAlarm; }
                if (_isWarning) { return _fillBrushWarning; }
                return _fillBrushNormal;
            }
        }
        public bool ShowLowestRecordedValueMarker
        {
            get => _showLowestRecordedValueMarker;
            set
            {
                _showLowestRecordedValueMarker = value;
                RaisePropertyChanged("ShowLowestRecordedValueMarker");
            }
        }
        public bool ShowHighestRecordedValueMarker
        {
            get => _showHighestRecordedValueMarker;
            set
            {
                _showHighestRecordedValueMarker = value;
                RaisePropertyChanged("ShowHighestRecordedValueMarker");
            }
        }
        public Brush WarningColor
        {
            get => _displaySettings.WarningColor;
            set
            {
                // Only the settings receive this colour; the bar's warning fill set in
                // SetDisplaySettings is always Yellow.
                _displaySettings.WarningColor = (Brush)value.GetAsFrozen();
            }
        }
        public Brush AlarmColor
        {
            get => _displaySettings.AlarmColor;
            set
            {
                // The bar uses the new colour only after UpdateAlarmColor or SetDisplaySettings
                // copies it into the fill brush.
                _displaySettings.AlarmColor = (Brush)value.GetAsFrozen();
            }
        }
        public int RoundDigits
        {
            get => _roundDigits;
            set
            {
                _roundDigits = value;
                _displaySettings.RoundDigits = value;
                RaisePropertyChanged("RoundDigits");
            }
        }
        //Bar Dialogs
        public IDialogService GaugeSettingsDialog { get; set; }
        public IDialogService ExceptionWindowDialog { get; set; }

        //Commands
        public ICommand GaugeSettingsCommand { get; private set; }

        public void LoadGaugeSettings(GaugeControlSettings gaugeControlSettings)
        {
            _displaySettings = gaugeControlSettings;
            SetDisplaySettings();
        }
        /// <summary>
        /// Applies and saves the dialog's settings, then re-reads the tag's current value from
        /// TagStore so the gauge updates at once. This runs on the caller's thread, outside the
        /// sequence ordering used by OnNext.
        /// </summary>
        public virtual void UpdateSettings(GaugeSettingsViewModel vm)
        {
            _displaySettings = vm.ReadAsSettings();
            SaveDisplaySettings();
            SetDisplaySettings();
            Tag tag = _tagStore.GetTag(_displaySettings.TagId);
            if (tag != null)
            {
                OnNextInternal(tag);
            }
        }
        /// <summary>
        /// Tags other than the configured one are ignored. Evaluation runs on a thread-pool task;
        /// tasks are applied one at a time, and a reading older than one already applied is dropped.
        /// </summary>
        public virtual void OnNext(Tag tag)
        {
            if (tag.Id == _displaySettings.TagId)
            {
                // The number is taken on arrival, before the task is queued, so it records arrival
                // order even if tasks start out of order.
                long sequence = Interlocked.Increment(ref _updateSequence);
                Task.Run(() =>
                {
                    lock (_lock)
                    {
                        // If sequences 5 and 6 are queued and 6 runs first, 5 is skipped because 5
                        // is not above 6.
                        if (sequence > _appliedSequence)
                        {
                            _appliedSequence = sequence;
                            OnNextInternal(tag);
                        }
                    }
                });
            }
        }
        /// <summary>
        /// Errors and completion from the observed source are ignored.
        /// </summary>
        public void OnError(Exception error) { }
        public void OnCompleted() { }
        public override void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                // Settings are saved once, on the first dispose only.
                SaveDisplaySettings();
                base.Dispose();
            }
        }
        /// <summary>
        /// Same save as SaveDisplaySettings but skipped when ru is null, and without reassigning
        /// ru.DisplaySettings.
        /// </summary>
        internal void UpdateControlSetting()
        {
            if (ru != null)
            {
                ru.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewId, _displaySettings.AsString()));
            }
        }
        internal void UpdateAlarmColor()
        {
            _fillBrushAlarm = _displaySettings.AlarmColor;
        }
        /// <summary>
        /// Converts the tag to a nullable double in one of three ways and assigns it to Value,
        /// which starts the alarm and marker updates.
        /// </summary>
        private void OnNextInternal(Tag tag)
        {
            if (tag.DataType == typeof(TimedDouble))
            {
                TimedDouble tv = tag.GetValue<TimedDouble>();
                // An invalid reading becomes null, which shows the invalid marker; a valid one is
                // converted from metric to display units using its data context.
                Value = tv.IsValid ? MetricToDisplayUnitConverter.Convert(tv.Value, tv.DataContext) : (double?)null;
            }
            else if (tag.Id.DeviceName.Contains("UserData") && tag.IsExpressionTag) //all user data will come from the same device tag
            {
                // Expression tags on the UserData device are evaluated by the custom tag service;
                // the out flag is discarded.
                Value = _customTagService.EvaluateCustomTag(tag, out bool _);
            }
            else
            {
                Value = tag.GetValue<double>();
            }
        }
        /// <summary>
        /// IsAlarmActive also rewrites _isWarning, so the old warning flag is captured first. The
        /// colour is announced only when the alarm or warning state changes.
        /// </summary>
        private void CheckAlarm()
        {
            bool oldIsWarning = _isWarning;
            bool newIsAlarm = IsAlarmActive();
            if (newIsAlarm != _isAlarm || oldIsWarning != _isWarning)
            {
                _isAlarm = newIsAlarm;
                RaisePropertyChanged("BarBackgroundColor");
            }
        }
        /// <summary>
        /// Thresholds are strict and only enabled ones count, alarm first. With a high warning at
        /// 80 and a high alarm at 100, 90 and 100 are warnings and 101 is an alarm. A null Value
        /// clears both.
        /// </summary>
        protected virtual bool IsAlarmActive()
        {
            bool isAlarm = false;
            _isWarning = false;
            if (Value.HasValue)
            {
                if ((_displaySettings.ShowLowAlarm && Value.Value < _displaySettings.MinMinUpperThreshold) ||
                    (_displaySettings.ShowHighAlarm && Value.Value > _displaySettings.MaxUpperThreshold))
                {
                    isAlarm = true;
                }
                else if ((_displaySettings.ShowLowWarning && Value.Value < _displaySettings.MinUpperThreshold) ||
                    (_displaySettings.ShowHighWarning && Value.Value > _displaySettings.NormalUpperThreshold))
                {
                    _isWarning = true;
                }
            }
            return isAlarm;
        }
        /// <summary>
        /// Removes any markers that are older than markerPeriod minutes and inserts a new Value at the end of the _recordedValues array
        /// </summary>
        private void UpdateRecordedMarkers()
        {
            // The window is counted in entries, not elapsed time: MarkerPeriod 5 keeps the 300
            // most recent values.
            int numberOfEntries = _displaySettings.MarkerPeriod * 60;
            lock (_lock)
            {
                if (_recordedValues.Count >= numberOfEntries)
                {
                    // Trims so the count equals the limit after the add: 300 stored with limit 300
                    // removes 1; 300 stored after the limit drops to 60 removes 241, leaving 59,
                    // then 60.
                    int countOffset = _recordedValues.Count - numberOfEntries;
                    _recordedValues.RemoveRange(0, countOffset + 1);
                }
                if (Value.HasValue)
                {
                    _recordedValues.Add(Value.Value);
                }
                else
                {
                    // A null reading is recorded as 0, so it takes part in the lowest and highest
                    // values.
                    _recordedValues.Add(0);
                }

                // The list always holds at least the entry just added, so index 0 exists.
                double lowestRecordedValue = _recordedValues[0];
                double highestRecordedValue = _recordedValues[0];
                foreach (var value in _recordedValues)
                {
                    if (value < lowestRecordedValue)
                    {
                        lowestRecordedValue = value;
                        // A value below the running lowest cannot also be above the running
                        // highest, so the second test is skipped.
                        continue;
                    }
                    if (value > highestRecordedValue)
                        highestRecordedValue = value;
                }

                LowestRecordedValue = lowestRecordedValue;
                HighestRecordedValue = highestRecordedValue;
            }
        }
        private void OnShowSettings()
        {
            try
            {
                var vm = new GaugeSettingsViewModel(_displaySettings);
                vm.AllowDataSourceChange = AllowDataSourceChange;
                vm.ShowWarningIndicator = ShowWarningIndicator;
                // Settings change only when the dialog returns true; cancel or close leaves
                // everything as it was.
                if (GaugeSettingsDialog.ShowDialog(vm) == true)
                {
                    UpdateSettings(vm);
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Unable to open gauge settings window", ex, "OnShowSettings");
                var errorViewModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(errorViewModel);
            }
        }
        /// <summary>
        /// Copies every setting through the property setters so each one raises its change
        /// notification, then refreshes the fill brushes and the alarm state.
        /// </summary>
        private void SetDisplaySettings()
        {
            MinRange = _displaySettings.MinRange;
            MaxRange = _displaySettings.MaxRange;
            Title = _displaySettings.Title;
            TextBackgroundColor = _displaySettings.TextBackgroundColor;
            TextColor = _displaySettings.TextColor;
            SetPoint = _displaySettings.SetPoint;
            ShowSetPoint = _displaySettings.ShowSetPoint;
            ShowHighAlarm = _displaySettings.ShowHighAlarm;
            ShowHighWarning = _displaySettings.ShowHighWarning;
            ShowLowWarning = _displaySettings.ShowLowWarning;
            ShowLowAlarm = _displaySettings.ShowLowAlarm;
            MaxUpperThreshold = _displaySettings.MaxUpperThreshold;
            NormalUpperThreshold = _displaySettings.NormalUpperThreshold;
            MinUpperThreshold = _displaySettings.MinUpperThreshold;
            MinMinUpperThreshold = _displaySettings.MinMinUpperThreshold;
            ShowHighestRecordedValueMarker = _displaySettings.ShowHighestRecordedMarker;
            ShowLowestRecordedValueMarker = _displaySettings.ShowLowestRecordedMarker;
            RoundDigits = _displaySettings.RoundDigits;

            _fillBrushNormal = Brushes.Lime;
            _fillBrushWarning = Brushes.Yellow;
            _fillBrushAlarm = _displaySettings.AlarmColor;
            // The settings' own alarm brush is frozen in place, not copied.
            _fillBrushAlarm.Freeze();
            if (Value.HasValue)
            {
                // A value above the new MaxRange is lowered to it, e.g. 120 becomes 100, which
                // re-runs the alarm and marker updates; values below MinRange stay as they are.
                if (Value.Value > _maxRange)
                    Value = _maxRange;
            }

            // Re-evaluated last so that new thresholds and colours take effect on the current
            // value.
            CheckAlarm();
        }
        private void SaveDisplaySettings()
        {
            // Serialises the current settings under this view's id.
            ru.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewId, _displaySettings.AsString()));
            ru.DisplaySettings = ru.DisplaySettings;
        }
        /// <summary>
        /// With range 0 to 100, 150 becomes 100 and -5 becomes 0; a range with MaxRange not above
        /// MinRange, such as 0 to 0, returns the input unchanged.
        /// </summary>
        private double ClampToRange(double input)
        {
            //When the range are not set, ignore clamping
            if (MaxRange <= MinRange)
                return input;
            else if (input < MinRange)
                return MinRange;
            else if (input > MaxRange)
                return MaxRange;
            else
                return input;
        }
        private double? ClampToRange(double? input)
        {
            // A null value stays null, so the clamped value is empty whenever Value is.
            if (!input.HasValue)
                return null;
            return ClampToRange(input.Value);
        }
    }
}

/*
 * Holds the editable settings of a gauge for a settings dialog. The constructor loads them from a
 * GaugeControlSettings, and ReadAsSettings builds a new one from the current values. The numeric
 * setters push values toward one ordering: MinRange < SetPoint < MaxRange, and inside that range
 * MinMinUpperThreshold < MinUpperThreshold < NormalUpperThreshold < MaxUpperThreshold, all
 * strictly between the range ends. A setter given a value outside its own bounds ignores it and
 * raises no PropertyChanged. A setter that accepts a value moves a neighbour one step away through
 * the neighbour's own setter, so one edit can cascade through several properties. ValidateSettings
 * checks only that a data tag has been selected.
 */
using System.Windows.Media;

using DalneTec.UI.Wpf.DisplaySettings;

using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels;

public class GaugeSettingsViewModel : BindableBase
{
    public GaugeSettingsViewModel(GaugeControlSettings settings)
    {
        this.TagSelectionVM = new();
        // TagSelectionVM has to exist before this call, because loading the settings calls
        // SetSelectedTag on it.
        this.UpdateFromSettings(settings);
    }

    public SelectDataTagControlViewModel TagSelectionVM { get; }
    /// <summary>
    /// These are plain auto-properties, so setting them raises no PropertyChanged, and neither
    /// loading nor ReadAsSettings reads or writes them.
    /// </summary>
    public bool AllowDataSourceChange { get; set; }
    public bool ShowWarningIndicator { get; set; }

    private int _maxRange;
    public int MaxRange
    {
        get => _maxRange;
        set
        {
            // A value at or below MinRange is dropped without notification and the old maximum
            // stays.
            if (value > this.MinRange)
            {
                _maxRange = value;
                this.RaisePropertyChanged(nameof(this.MaxRange));
                // After the range shrinks, MaxUpperThreshold and SetPoint are pulled to one below
                // the new maximum. Example: with MinRange 0, MaxUpperThreshold 90 and MaxRange set
                // to 80, MaxUpperThreshold becomes 79, which may push NormalUpperThreshold down in
                // turn. When MaxRange is MinRange + 1, the pulled value equals MinRange and the
                // inner setter refuses it.
                if (this.MaxUpperThreshold >= this.MaxRange)
                    this.MaxUpperThreshold = this.MaxRange - 1;
                if (this.SetPoint >= this.MaxRange)
                    this.SetPoint = this.MaxRange - 1;
            }
        }
    }

    private int _minRange;
    public int MinRange
    {
        get => _minRange;
        set
        {
            if (value < this.MaxRange)
            {
                _minRange = value;
                this.RaisePropertyChanged(nameof(this.MinRange));
                // Only MinMinUpperThreshold and SetPoint are lifted here, to one above the new
                // minimum. Example: MinRange raised to 20 with MinMinUpperThreshold at 10 gives
                // 21. When ShowLowWarning is off, that lift can cascade upward through
                // MinUpperThreshold and beyond.
                if (this.MinMinUpperThreshold <= this.MinRange)
                    this.MinMinUpperThreshold = this.MinRange + 1;
                if (this.SetPoint <= this.MinRange)
                    this.SetPoint = this.MinRange + 1;
            }
        }
    }

    private string _title;
    public string Title
    {
        get => _title;
        set
        {
            _title = value;
            this.RaisePropertyChanged(nameof(this.Title));
        }
    }

    private Brush _textBackgroundColor;
    public Brush TextBackgroundColor
    {
        get => _textBackgroundColor;
        set
        {
            _textBackgroundColor = value;
            this.RaisePropertyChanged(nameof(this.TextBackgroundColor));
        }
    }

    private Brush _textColor;
    public Brush TextColor
    {
        get => _textColor;
        set
        {
            _textColor = value;
            this.RaisePropertyChanged(nameof(this.TextColor));
        }
    }

    private int _markerPeriod;
    public int MarkerPeriod
    {
        get => _markerPeriod;
        set
        {
            _markerPeriod = value;
            this.RaisePropertyChanged(nameof(this.MarkerPeriod));
        }
    }

    private int _setPoint;
    public int SetPoint
    {
        get => _setPoint;
        set
        {
            // Both bounds are exclusive. With a range of 0..100, the values 0 and 100 are ignored
            // and 1 and 99 are accepted.
            if ((value > this.MinRange) && (value < this.MaxRange))
            {
                _setPoint = value;
                this.RaisePropertyChanged(nameof(this.SetPoint));
            }
        }
    }

    private bool _showSetPoint;
    public bool ShowSetPoint
    {
        get => _showSetPoint;
        set
        {
            _showSetPoint = value;
            this.RaisePropertyChanged(nameof(this.ShowSetPoint));
        }
    }

    private bool _showHighAlarm;
    public bool ShowHighAlarm
    {
        get => _showHighAlarm;
        set
        {
            _showHighAlarm = value;
            this.RaisePropertyChanged(nameof(this.ShowHighAlarm));
        }
    }

    private bool _showHighWarning;
    public bool ShowHighWarning
    {
        get => _showHighWarning;
        set
        {
            _showHighWarning = value;
            this.RaisePropertyChanged(nameof(this.ShowHighWarning));
        }
    }

    private bool _showLowWarning;
    public bool ShowLowWarning
    {
        get => _showLowWarning;
        set
        {
            _showLowWarning = value;
            this.RaisePropertyChanged(nameof(this.ShowLowWarning));
        }
    }

    private bool _showLowAlarm;
    public bool ShowLowAlarm
    {
        get => _showLowAlarm;
        set
        {
            _showLowAlarm = value;
            this.RaisePropertyChanged(nameof(this.ShowLowAlarm));
        }
    }

    private int _maxUpperThreshold;
    public int MaxUpperThreshold
    {
        get => _maxUpperThreshold;
        set
        {
            if ((value < this.MaxRange) && (value>this.MinRange))
            {
                _maxUpperThreshold = value;
                this.RaisePropertyChanged(nameof(this.MaxUpperThreshold));
                // Pushes NormalUpperThreshold to one below, and that setter can push
                // MinUpperThreshold down in turn. Example: range 0..100 with Normal 80, MinUpper
                // 60 and MinMin 40. Setting 50 gives Normal 49 and MinUpper 48, and MinMin stays
                // 40 because it is already below 48.
                if (value <= this.NormalUpperThreshold)
                    this.NormalUpperThreshold = this.MaxUpperThreshold - 1;
            }
        }
    }

    private int _normalUpperThreshold;
    public int NormalUpperThreshold
    {
        get => _normalUpperThreshold;
        set
        {
            if ((value < this.MaxRange) && (value > this.MinRange))
            {
                _normalUpperThreshold = value;
                this.RaisePropertyChanged(nameof(this.NormalUpperThreshold));
                // Both neighbours are checked, so a new value here can push MinUpperThreshold down
                // or MaxUpperThreshold up. A pushed value that lands on or past a range end is
                // refused by the neighbour's bounds check, and that neighbour keeps its old value.
                // Example: range 0..100, MaxUpperThreshold 90, this set to 99: 100 is refused, so
                // MaxUpperThreshold stays 90.
                if (value <= this.MinUpperThreshold)
                    this.MinUpperThreshold = this.NormalUpperThreshold - 1;
                if (value >= this.MaxUpperThreshold)
                    this.MaxUpperThreshold = this.NormalUpperThreshold + 1;
            }
        }
    }

    private int _minUpperThreshold;
    public int MinUpperThreshold
    {
        get => _minUpperThreshold;
        set
        {
            if ((value < this.MaxRange) && (value > this.MinRange))
            {
                _minUpperThreshold = value;
                this.RaisePropertyChanged(nameof(this.MinUpperThreshold));
                // Same two-sided push as NormalUpperThreshold, here against MinMinUpperThreshold
                // below and NormalUpperThreshold above.
                if (value <= this.MinMinUpperThreshold)
                    this.MinMinUpperThreshold = this.MinUpperThreshold - 1;
                if (value >= this.NormalUpperThreshold)
                    this.NormalUpperThreshold = this.MinUpperThreshold + 1;
            }
        }
    }

    private int _minMinUpperThreshold;
    public int MinMinUpperThreshold
    {
        get => _minMinUpperThreshold;
        set
        {
            if ((value < this.MaxRange) && (value > this.MinRange))
            {
                // With ShowLowWarning on, a value at or above MinUpperThreshold is refused and
                // nothing else moves. With it off, the value is taken and MinUpperThreshold is
                // lifted to one above it, which can cascade upward. Example with MinUpperThreshold
                // 40: setting 45 is ignored when the flag is on, and gives 45 and 46 when it is
                // off.
                if (this.ShowLowWarning)
                {
                    if (value < this.MinUpperThreshold)
                    {
                        _minMinUpperThreshold = value;
                        this.RaisePropertyChanged(nameof(this.MinMinUpperThreshold));
                    }
                }
                else
                {
                    _minMinUpperThreshold = value;
                    this.RaisePropertyChanged(nameof(this.MinMinUpperThreshold));
                    if (value >= this.MinUpperThreshold)
                        this.MinUpperThreshold = this.MinMinUpperThreshold + 1;
                }
            }
        }
    }

    private string _errorMessage;
    public string ErrorMessage
    {
        get => _errorMessage;
        set
        {
            _errorMessage = value;
            this.RaisePropertyChanged(nameof(this.ErrorMessage));
        }
    }

    private Brush _warningColor;
    public Brush WarningColor
    {
        get => _warningColor;
        set
        {
            _warningColor = value;
            this.RaisePropertyChanged(nameof(this.WarningColor));
        }
    }

    private Brush _alarmColor;
    public Brush AlarmColor
    {
        get => _alarmColor;
        set
        {
            _alarmColor = value;
            this.RaisePropertyChanged(nameof(this.AlarmColor));
        }
    }

    private bool _showLowestRecordedValueMarker;
    public bool ShowLowestRecordedValueMarker
    {
        get => _showLowestRecordedValueMarker;
        set
        {
            _showLowestRecordedValueMarker = value;
            this.RaisePropertyChanged(nameof(this.ShowLowestRecordedValueMarker));
        }
    }

    private bool _showHighestRecordedValueMarker;
    public bool ShowHighestRecordedValueMarker
    {
        get => _showHighestRecordedValueMarker;
        set
        {
            _showHighestRecordedValueMarker = value;
            this.RaisePropertyChanged(nameof(this.ShowHighestRecordedValueMarker));
        }
    }

    private int _roundDigits;
    public int RoundDigits
    {
        get => _roundDigits;
        set
        {
            _roundDigits = value;
            this.RaisePropertyChanged(nameof(this.RoundDigits));
        }
    }

    private bool _isHighAlarmsEnabled = false;
    public bool IsHighAlarmsEnabled
    {
        get => _isHighAlarmsEnabled;
        set
        {
            _isHighAlarmsEnabled = value;
            this.RaisePropertyChanged(nameof(this.IsHighAlarmsEnabled));
        }
    }

    private bool _isHighWarningEnabled = false;
    public bool IsHighWarningEnabled
    {
        get => _isHighWarningEnabled;
        set
        {
            _isHighWarningEnabled = value;
            this.RaisePropertyChanged(nameof(this.IsHighWarningEnabled));
        }
    }

    private bool _isLowWarningEnabled = false;
    public bool IsLowWarningEnabled
    {
        get => _isLowWarningEnabled;
        set
        {
            _isLowWarningEnabled = value;
            this.RaisePropertyChanged(nameof(this.IsLowWarningEnabled));
        }
    }

    private bool _isLowAlarmsEnabled = false;
    public bool IsLowAlarmsEnabled
    {
        get => _isLowAlarmsEnabled;
        set
        {
            _isLowAlarmsEnabled = value;
            this.RaisePropertyChanged(nameof(this.IsLowAlarmsEnabled));
        }
    }

    /// <summary>
    /// Order matters. MaxRange must come before MinRange because both start at 0, unless the stored
    /// MaxRange is at or below 0, in which case MinRange is lowered first. Example: with Min
    /// 0 and Max 100, setting Min first is rejected (0 &lt; 0 is false). The range must also be in
    /// place before the set point and thresholds, or those are clipped or rejected.
    /// </summary>
    private void UpdateFromSettings(GaugeControlSettings settings)
    {
        if (settings.MaxRange <= this.MinRange)
            this.MinRange = settings.MinRange;
        this.MaxRange = settings.MaxRange;
        // Because the thresholds and SetPoint still hold 0 here, a loaded minimum seeds them.
        // Example: range 0..100 lifts MinMinUpperThreshold to 1, and its upward cascade gives
        // MinUpperThreshold 2, NormalUpperThreshold 3 and MaxUpperThreshold 4, with SetPoint 1.
        // The later assignments then overwrite these.
        this.MinRange = settings.MinRange;
        this.TagSelectionVM.SetSelectedTag(settings.TagId);
        this.Title = settings.Title;
        this.TextBackgroundColor = settings.TextBackgroundColor;
        this.TextColor = settings.TextColor;
        this.SetPoint = settings.SetPoint;
        this.ShowSetPoint = settings.ShowSetPoint;
        this.ShowHighAlarm = settings.ShowHighAlarm;
        this.ShowHighWarning = settings.ShowHighWarning;
        // ShowLowWarning has to be set before MinMinUpperThreshold, because that setter picks its
        // branch from this flag.
        this.ShowLowWarning = settings.ShowLowWarning;
        this.ShowLowAlarm = settings.ShowLowAlarm;
        // The thresholds are loaded from the highest down, so each new value sits above the seeded
        // ones below it. Loading MinMinUpperThreshold first with ShowLowWarning on would be
        // refused while MinUpperThreshold is still lower.
        this.MaxUpperThreshold = settings.MaxUpperThreshold;
        this.NormalUpperThreshold = settings.NormalUpperThreshold;
        this.MinUpperThreshold = settings.MinUpperThreshold;
        this.MinMinUpperThreshold = settings.MinMinUpperThreshold;
        this.MarkerPeriod = settings.MarkerPeriod;
        this.WarningColor = settings.WarningColor;
        this.AlarmColor = settings.AlarmColor;
        this.ShowHighestRecordedValueMarker = settings.ShowHighestRecordedMarker;
        this.ShowLowestRecordedValueMarker = settings.ShowLowestRecordedMarker;
        this.RoundDigits = settings.RoundDigits;
        this.IsHighAlarmsEnabled = settings.IsHighAlarmsEnabled;
        this.IsLowAlarmsEnabled = settings.IsLowAlarmsEnabled;
        this.IsHighWarningEnabled = settings.IsHighWarningEnabled;
        this.IsLowWarningEnabled = settings.IsLowWarningEnabled;
    }

    internal GaugeControlSettings ReadAsSettings()
    {
        // Colours and the four enable flags go through the object initializer and the rest go
        // through positional constructor arguments. This positional order starts with MinRange and
        // puts ShowLowestRecordedValueMarker before ShowHighestRecordedValueMarker, which differs
        // from the order used when loading. SelectedTag is passed as it is, even when null.
        return new(this.MinRange, this.MaxRange, this.TagSelectionVM.SelectedTag,
            this.Title, this.TextBackgroundColor, this.TextColor, this.SetPoint, this.ShowSetPoint,
            this.ShowHighAlarm, this.ShowHighWarning, this.ShowLowWarning, this.ShowLowAlarm,
            this.MaxUpperThreshold, this.NormalUpperThreshold, this.MinUpperThreshold, this.MinMinUpperThreshold, this.MarkerPeriod, 
            this.ShowLowestRecordedValueMarker, this.ShowHighestRecordedValueMarker, this.RoundDigits)
        {
            WarningColor = this.WarningColor, AlarmColor = this.AlarmColor,
            IsHighAlarmsEnabled = this.IsHighAlarmsEnabled, IsHighWarningEnabled = this.IsHighWarningEnabled,
            IsLowWarningEnabled = this.IsLowWarningEnabled, IsLowAlarmsEnabled = this.IsLowAlarmsEnabled
        };
    }

    /// <summary>
    /// Returns true when a problem is found and puts the data-source message from the string
    /// resources into ErrorMessage. The only check is that a tag is selected.
    /// </summary>
    private bool ValidateFields()
    {
        if (this.TagSelectionVM.SelectedTag == null)
        {
            this.ErrorMessage = DalneTec.UI.Wpf.Resources.StringResources.GaugeControl_Settings_DataSource;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Inverts ValidateFields, so true here means no problem was found.
    /// </summary>
    internal bool ValidateSettings()
    {
        if (this.ValidateFields())
            return false;
        return true;
    }
}

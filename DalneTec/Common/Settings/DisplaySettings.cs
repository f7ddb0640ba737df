using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Settings;

/// <summary>
/// How values are shown, alarms sounded and the user interface laid out, and each view's own
/// settings string (ControlSettings, by view id). Changing the temperature or distance units
/// raises DisplayUnitsChanged; changing the calibration reminder raises
/// CalibrationReminderNotificationChanged.
/// </summary>
public class DisplaySettings
{
    private TemperatureUnits _temperatureUnits = TemperatureUnits.C;
    private DistanceUnits _distanceUnits;
    private bool _isCalibrationReminderEnabled;
    private int _calibrationReminderPeriod;

    public event EventHandler DisplayUnitsChanged;
    public event Action<bool, int> CalibrationReminderNotificationChanged;

    public TemperatureUnits TemperatureUnits
    {
        get => _temperatureUnits;
        set
        {
            _temperatureUnits = value;
            DisplayUnitsChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public DistanceUnits DistanceUnits
    {
        get => _distanceUnits;
        set
        {
            _distanceUnits = value;
            DisplayUnitsChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public bool IsCalibrationReminderEnabled
    {
        get => _isCalibrationReminderEnabled;
        set
        {
            _isCalibrationReminderEnabled = value;
            CalibrationReminderNotificationChanged?.Invoke(_isCalibrationReminderEnabled, _calibrationReminderPeriod);
        }
    }

    public int CalibrationReminderPeriod
    {
        get => _calibrationReminderPeriod;
        set
        {
            _calibrationReminderPeriod = value;
            CalibrationReminderNotificationChanged?.Invoke(_isCalibrationReminderEnabled, _calibrationReminderPeriod);
        }
    }

    public AlarmBeepStatus AlarmBeepStatus { get; set; }
    public string AudioFilePath { get; set; }
    public string DisplayLanguage { get; set; } = "en-GB";
    public ThemeStyle Theme { get; set; }
    public bool UseSoftwareUIUpdate { get; set; }
    public WindowPlacement WindowPlacement { get; set; }
    public List<SimpleConfiguration> ControlSettings { get; set; } = new List<SimpleConfiguration>();

    public bool ContainsControl(string viewId)
    {
        return ControlSettings.Any(x => x.Name == viewId);
    }

    /// <summary>
    /// A view with no stored settings gets a configuration whose Value is null.
    /// </summary>
    public SimpleConfiguration GetControlSetting(string viewId)
    {
        return ControlSettings.FirstOrDefault(x => x.Name == viewId) ?? new SimpleConfiguration(viewId, null);
    }

    public void UpdateControlSetting(SimpleConfiguration setting)
    {
        RemoveControlSetting(setting.Name);
        ControlSettings.Add(setting);
    }

    public void RemoveControlSetting(string viewId)
    {
        ControlSettings.RemoveAll(x => x.Name == viewId);
    }
}

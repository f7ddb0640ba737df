namespace DalneTec.Common.Enumerations;
/// <summary>
/// Values do not rise with severity; Normal is zero, the default.
/// </summary>
public enum AlarmStatus
{
    /// <summary>
    /// The normal
    /// </summary>
    Normal = 0,
    /// <summary>
    /// The high alarm
    /// </summary>
    HighAlarm = 1,
    /// <summary>
    /// The high warning
    /// </summary>
    HighWarning = 2,
    /// <summary>
    /// The low warning
    /// </summary>
    LowWarning = 3,
    /// <summary>
    /// The low alarm
    /// </summary>
    LowAlarm = 4,
    /// <summary>
    /// A warning that has cleared
    /// </summary>
    WarningCleared = 5,
    /// <summary>
    /// An alarm that has cleared
    /// </summary>
    CriticalCleared = 6,
    OK = Normal,
    White = HighAlarm,
    Red = HighWarning,
    Blue = LowWarning,
    Black = LowAlarm,
    /// <summary>
    /// Label states of the ROI display that no alarm check sets.
    /// </summary>
    Saturation = 7,
    Invalid = 8
}

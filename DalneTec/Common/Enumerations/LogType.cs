namespace DalneTec.Common.Enumerations;

/// <summary>
/// Condition under which logging happens.
/// </summary>
public enum LogType
{
    Continuous,
    Triggered,
    Alarmed,
    /// <summary>
    /// The slag detection system's own log.
    /// </summary>
    Slag
}

namespace DalneTec.Common.Enumerations;

/// <summary>
/// Unit or meaning of a tag value. Unknown is the default value.
/// </summary>
public enum TagDataContext
{
    Unknown,
    TemperatureC,
    TemperatureF,
    TemperatureK,
    DistanceMetres,
    SpeedMetresSec,
    RocTemperatureCSec,
    Percent,
    SelectFromUIAndAlarm,
    ForRead,
    DoNotSave,
    Public,
    /// <summary>
    /// No context: the value is taken as it is.
    /// </summary>
    None = Unknown
}

namespace DalneTec.Database.AssetMonitor.Model
{
    /// <summary>
    /// Level of an archived alarm: the limit levels of a temperature and the levels of the camera,
    /// group and system states.
    /// </summary>
    public enum AlarmLevelId
    {
        LowAlarm,
        LowWarning,
        HighWarning,
        HighAlarm,
        Warning,
        Alarm,
        Error,
        Critical
    }
}

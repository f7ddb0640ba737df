namespace DalneTec.Database.AssetMonitor.Model
{
    /// <summary>
    /// What an archived alarm watches: a temperature reading of an area, or a camera, group or
    /// system state.
    /// </summary>
    public enum AlarmTemperatureTypeId
    {
        Ambient,
        Minimum,
        Mean,
        Maximum,
        RateOfChange,
        Connection,
        ConnectionState,
        CounterCamera,
        Motor,
        TEC,
        TECSet,
        Cover,
        GroupAlarm,
        GroupWarning,
        GroupErrorState,
        GroupWarningState,
        SystemAlarm,
        SystemWarning,
        SystemErrorState,
        SystemWarningState,
        NumberOfCamerasAlarm,
        NumberOfCamerasInGroups,
        None
    }
}

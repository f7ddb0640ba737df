/*
 * Immutable set of four independent flags for the low and high alarm and warning bands. The
 * constructor accepts any combination, so nothing here stops several flags being true at once.
 * ToString prints all four as labelled booleans.
 */
namespace DalneTec.Processors.Applications.AssetMonitor.Alarms
{
    public class AlarmStatus
    {
        public AlarmStatus(bool isLowAlarm, bool isLowWarning, bool isHighWarning, bool isHighAlarm)
        {
            IsLowAlarm = isLowAlarm;
            IsLowWarning = isLowWarning;
            IsHighWarning = isHighWarning;
            IsHighAlarm = isHighAlarm;
        }

        public bool IsLowAlarm { get; }
        public bool IsLowWarning { get; }
        public bool IsHighWarning { get; }
        public bool IsHighAlarm { get; }

        #region Overrides of Object

        public override string ToString()
        {
            return $@"Low Alarm: {IsLowAlarm}, Low Warning: {IsLowWarning}, High Warning: {IsHighWarning}, High Alarm: {IsHighAlarm}";
        }

        #endregion
    }
}

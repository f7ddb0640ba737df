/*
 * Alarm states with fixed values; Normal is 0, so it is the default.
 */
namespace DalneTec.DALTATO.Common
{
    public enum AlarmStatus
    {
        Normal = 0,
        HighAlarm = 1,
        HighWarning = 2,
        LowWarning = 3,
        LowAlarm = 4
    }
}

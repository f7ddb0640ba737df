/*
 * Alarm states, archived as numbers: Normal 0 through Deactivated 4.
 */
namespace DalneTec.Database.AssetMonitor.Model
{
    public enum AlarmStatusId
    {
        Normal,
        Active,
        Alarmed,
        Acknowledged,
        Deactivated
    }
}

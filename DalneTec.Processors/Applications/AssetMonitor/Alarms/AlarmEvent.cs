/*
 * Prism pub/sub event whose subscribers receive an AssetMonitorAlarm payload.
 */
using Prism.Events;

namespace DalneTec.Processors.Applications.AssetMonitor.Alarms
{
    public class AlarmEvent : PubSubEvent<AssetMonitorAlarm>
    {
    }
}

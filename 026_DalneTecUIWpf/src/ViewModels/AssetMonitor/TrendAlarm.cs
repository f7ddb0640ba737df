using DalneTec.Database.AssetMonitor.Model;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    /// <summary>
    /// An archived alarm shown beside the trend of its camera.
    /// </summary>
    public class TrendAlarm
    {
        public TrendAlarm(AlarmArchive alarm)
        {
            Alarm = alarm;
        }

        public AlarmArchive Alarm { get; }
    }
}

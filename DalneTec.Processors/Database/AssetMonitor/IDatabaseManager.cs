using DalneTec.Database.AssetMonitor.Model;

namespace DalneTec.Database.AssetMonitor
{
    /// <summary>
    /// Store of the asset monitor's archived alarm states and images.
    /// </summary>
    public interface IDatabaseManager
    {
        void AddAlarm(AlarmArchive alarm);

        void AddImage(ImageArchive image);
    }
}

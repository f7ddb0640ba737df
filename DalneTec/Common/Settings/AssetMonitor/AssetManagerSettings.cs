using System.Xml.Linq;

namespace DalneTec.Common.Settings.AssetMonitor;

/// <summary>
/// The asset monitor: general periods, overview, archive database, camera groups and alarms.
/// OnAlarmSettingsChange tells the listeners of AlarmSettingsChanged that the alarms were edited.
/// </summary>
public class AssetManagerSettings
{
    public event EventHandler AlarmSettingsChanged;

    public AssetManagerGeneralSettings General { get; set; } = new AssetManagerGeneralSettings();
    public AssetManagerOverviewSettings Overview { get; set; } = new AssetManagerOverviewSettings();
    public AssetManagerDatabaseSettings Database { get; set; } = new AssetManagerDatabaseSettings();
    public List<GroupSettings> Groups { get; set; } = new List<GroupSettings>();
    public List<AssetManagerCameraAlarmConfiguration> CameraAlarms { get; set; } = new List<AssetManagerCameraAlarmConfiguration>();

    /// <summary>
    /// False once groups or the database changed and the database has not been brought up to date.
    /// </summary>
    public bool IsDatabaseSynced { get; set; }

    public void OnAlarmSettingsChange()
    {
        AlarmSettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    public string AsString()
    {
        return SettingsBase.ToXml(this).ToString(SaveOptions.DisableFormatting);
    }
}

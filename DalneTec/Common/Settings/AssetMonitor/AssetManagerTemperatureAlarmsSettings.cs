namespace DalneTec.Common.Settings.AssetMonitor;

/// <summary>
/// The low and high warning and alarm levels of one temperature.
/// </summary>
public class AssetManagerTemperatureAlarmsSettings
{
    public AssetManagerLevelAlarmSettings LowAlarm { get; set; } = new AssetManagerLevelAlarmSettings();
    public AssetManagerLevelAlarmSettings LowWarning { get; set; } = new AssetManagerLevelAlarmSettings();
    public AssetManagerLevelAlarmSettings HighWarning { get; set; } = new AssetManagerLevelAlarmSettings();
    public AssetManagerLevelAlarmSettings HighAlarm { get; set; } = new AssetManagerLevelAlarmSettings();
}

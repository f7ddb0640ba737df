namespace DalneTec.Common.Settings.AssetMonitor;

/// <summary>
/// A camera's ambient, whole image and per region alarms.
/// </summary>
public class AssetManagerCameraAlarmsSettings
{
    public AssetManagerTemperatureAlarmsSettings AmbientAlarms { get; set; } = new AssetManagerTemperatureAlarmsSettings();
    public AssetManagerRegionAlarmsSettings ImageAlarms { get; set; } = new AssetManagerRegionAlarmsSettings();
    public List<AssetManagerRegionAlarmsSettings> RegionAlarms { get; set; } = new List<AssetManagerRegionAlarmsSettings>();
}

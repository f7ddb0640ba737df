namespace DalneTec.Common.Settings.AssetMonitor;

/// <summary>
/// The alarms on the minimum, mean, maximum and rate of change of a region (or of the image).
/// </summary>
public class AssetManagerRegionAlarmsSettings
{
    public AssetManagerTemperatureAlarmsSettings MinimumAlarms { get; set; } = new AssetManagerTemperatureAlarmsSettings();
    public AssetManagerTemperatureAlarmsSettings MeanAlarms { get; set; } = new AssetManagerTemperatureAlarmsSettings();
    public AssetManagerTemperatureAlarmsSettings MaximumAlarms { get; set; } = new AssetManagerTemperatureAlarmsSettings();
    public AssetManagerTemperatureAlarmsSettings RateOfChangeAlarms { get; set; } = new AssetManagerTemperatureAlarmsSettings();
}

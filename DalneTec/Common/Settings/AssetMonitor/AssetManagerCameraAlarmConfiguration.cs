namespace DalneTec.Common.Settings.AssetMonitor;

/// <summary>
/// The alarms of the camera named CameraName.
/// </summary>
public class AssetManagerCameraAlarmConfiguration
{
    public string CameraName { get; set; }
    public AssetManagerCameraAlarmsSettings CameraAlarms { get; set; } = new AssetManagerCameraAlarmsSettings();
}

namespace DalneTec.Common.Settings.AssetMonitor;

/// <summary>
/// One alarm level: raised past Level when enabled.
/// </summary>
public class AssetManagerLevelAlarmSettings
{
    public bool IsEnabled { get; set; }
    public double Level { get; set; }
}

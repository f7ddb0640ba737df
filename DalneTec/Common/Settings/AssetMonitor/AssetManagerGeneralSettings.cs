namespace DalneTec.Common.Settings.AssetMonitor;

/// <summary>
/// Archive periods (slow in minutes, fast in seconds), the rate of change period in seconds and
/// how many alarmed cameras raise the system warning and alarm.
/// </summary>
public class AssetManagerGeneralSettings
{
    public int ArchiveSlowPeriod { get; set; } = 5;
    public int ArchiveFastPeriod { get; set; } = 30;
    public int RateOfChangedPeriod { get; set; } = 60;
    public int NumberOfAlarmedCamerasWarning { get; set; } = 1;
    public int NumberOfAlarmedCamerasAlarm { get; set; } = 1;
    public double TrendImageRowHeight { get; set; } = 200;
}

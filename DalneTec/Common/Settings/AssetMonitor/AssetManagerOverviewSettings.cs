namespace DalneTec.Common.Settings.AssetMonitor;

/// <summary>
/// The overview's background picture.
/// </summary>
public class AssetManagerOverviewSettings
{
    public string BackgroundImageLocation { get; set; }
}

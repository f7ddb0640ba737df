namespace DalneTec.Common.Settings.AssetMonitor;

/// <summary>
/// A named group of cameras.
/// </summary>
public class GroupSettings
{
    public string Name { get; set; }
    public List<string> Cameras { get; set; } = new List<string>();
}

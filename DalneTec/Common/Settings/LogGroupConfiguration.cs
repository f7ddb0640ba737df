namespace DalneTec.Common.Settings;

/// <summary>
/// The log groups the user has set up.
/// </summary>
public class LogGroupConfiguration
{
    public List<LogSettings> LogSettingsCollection { get; set; } = new List<LogSettings>();

    public int Count => LogSettingsCollection.Count;

    public void AddLogSetting(LogSettings settings)
    {
        LogSettingsCollection.Add(settings);
    }

    public void RemoveLogSetting(LogSettings settings)
    {
        LogSettingsCollection.Remove(settings);
    }
}

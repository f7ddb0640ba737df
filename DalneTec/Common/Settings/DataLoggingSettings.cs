namespace DalneTec.Common.Settings;

/// <summary>
/// The logging groups the data logging service runs.
/// </summary>
public class DataLoggingSettings
{
    public List<LoggingGroupConfiguration> LoggingGroups { get; set; } = new List<LoggingGroupConfiguration>();

    public void AddLoggingGroup(LoggingGroupConfiguration loggingGroup)
    {
        LoggingGroups.Add(loggingGroup);
    }

    public void RemoveLoggingGroup(Guid id)
    {
        LoggingGroups.RemoveAll(x => x.ID == id);
    }
}

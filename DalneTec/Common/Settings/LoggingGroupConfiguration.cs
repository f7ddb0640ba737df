namespace DalneTec.Common.Settings;

/// <summary>
/// A group of tags logged together with one strategy to one storage.
/// </summary>
public class LoggingGroupConfiguration
{
    public Guid ID { get; set; } = Guid.NewGuid();
    public bool IsLogging { get; set; }
    public List<TagId> TagIDs { get; set; } = new List<TagId>();
    public LoggingStrategyConfiguration StrategyConfiguration { get; set; } = new LoggingStrategyConfiguration();
    public LogStorageConfiguration StorageConfiguration { get; set; } = new LogStorageConfiguration();
}

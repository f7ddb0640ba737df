namespace DalneTec.Common.Settings;

/// <summary>
/// What a log records (its tags) and where (LogStorageConfiguration).
/// </summary>
public class LogSettings
{
    public List<TagId> TagIDs { get; set; } = new List<TagId>();
    public LogStorageConfiguration LogStorageConfiguration { get; set; } = new LogStorageConfiguration();
    public bool IsIncludeTagValueInFileName { get; set; }
    public string TagNameForFileName { get; set; }
    public string TagValueForFileName { get; set; }
}

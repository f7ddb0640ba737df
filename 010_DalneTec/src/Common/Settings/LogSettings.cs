using System.IO;
using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Settings;

/// <summary>
/// One log group: what it records (its tags), when (LogMode with its frequency, trigger or
/// daily period) and where (LogStorageConfiguration).
/// </summary>
public class LogSettings
{
    public LogSettings()
    {
    }

    public LogSettings(LogType logMode, string deviceName, TimeSpan timeSpanFrequency, List<TagId> tagIds, LogStorageConfiguration logStorageConfiguration)
    {
        LogMode = logMode;
        DeviceName = deviceName;
        TimeSpanFrequency = timeSpanFrequency;
        TagIDs = tagIds;
        LogStorageConfiguration = logStorageConfiguration;
    }

    public LogType LogMode { get; set; }
    public string DeviceName { get; set; }
    public TimeSpan TimeSpanFrequency { get; set; }
    public string TriggerName { get; set; }
    public TimeSpan ContinuousStartTime { get; set; }
    public TimeSpan ContinuousStopTime { get; set; }
    public bool IsAlarmLoggingOnly { get; set; }
    public List<TagId> TagIDs { get; set; } = new List<TagId>();
    public LogStorageConfiguration LogStorageConfiguration { get; set; } = new LogStorageConfiguration();
    public bool IsIncludeTagValueInFileName { get; set; }
    public string TagNameForFileName { get; set; }
    public string TagValueForFileName { get; set; }

    /// <summary>
    /// False when the log goes to files and a file cannot be written in FilePath.
    /// </summary>
    public bool HasFileWriteAccess
    {
        get
        {
            if (!LogStorageConfiguration.IsFileStorage)
            {
                return true;
            }
            try
            {
                Directory.CreateDirectory(LogStorageConfiguration.FilePath);
                var probe = Path.Combine(LogStorageConfiguration.FilePath, Path.GetRandomFileName());
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                return false;
            }
        }
    }
}

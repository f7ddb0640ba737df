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

    /// <summary>
    /// Logs the tags at the frequency every day between the start and stop times.
    /// </summary>
    public static LogSettings CreateContinuousLogSettings(string deviceName, TimeSpan startTime, TimeSpan stopTime, TimeSpan frequency,
        List<TagId> tagIds, LogStorageConfiguration storage, bool isIncludeTagValueInFileName, string tagNameForFileName) =>
        new LogSettings(LogType.Continuous, deviceName, frequency, tagIds, storage)
        {
            ContinuousStartTime = startTime,
            ContinuousStopTime = stopTime,
            IsIncludeTagValueInFileName = isIncludeTagValueInFileName,
            TagNameForFileName = tagNameForFileName
        };

    /// <summary>
    /// Logs the tags at the frequency while the named trigger is active.
    /// </summary>
    public static LogSettings CreateTriggeredLogSettings(string deviceName, string triggerName, TimeSpan frequency,
        List<TagId> tagIds, LogStorageConfiguration storage, bool isIncludeTagValueInFileName, string tagNameForFileName) =>
        new LogSettings(LogType.Triggered, deviceName, frequency, tagIds, storage)
        {
            TriggerName = triggerName,
            IsIncludeTagValueInFileName = isIncludeTagValueInFileName,
            TagNameForFileName = tagNameForFileName
        };

    /// <summary>
    /// Logs the alarms at the frequency; alarm logging only is kept as given.
    /// </summary>
    public static LogSettings CreateAlarmedLogSettings(TimeSpan frequency, bool isAlarmLoggingOnly, LogStorageConfiguration storage,
        bool isIncludeTagValueInFileName, string tagNameForFileName) =>
        new LogSettings(LogType.Alarmed, null, frequency, new List<TagId>(), storage)
        {
            IsAlarmLoggingOnly = isAlarmLoggingOnly,
            IsIncludeTagValueInFileName = isIncludeTagValueInFileName,
            TagNameForFileName = tagNameForFileName
        };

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

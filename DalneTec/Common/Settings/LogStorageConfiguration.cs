using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Settings;

/// <summary>
/// Where a log is written: a file of the given type in a folder, or the database.
/// </summary>
public class LogStorageConfiguration
{
    public LogStorageConfiguration()
    {
    }

    public LogStorageConfiguration(LogStorageType logStorage, string filePath, string fileType)
    {
        LogStorage = logStorage;
        FilePath = filePath;
        FileType = fileType;
    }

    public LogStorageType LogStorage { get; set; }
    public string FilePath { get; set; }
    public string FileType { get; set; }
    public bool IsFileStorage => LogStorage == LogStorageType.FileStorage;
}

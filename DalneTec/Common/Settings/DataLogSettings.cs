/*
 * Carries the logging and archiving values given to the constructor, together with a list of
 * per-device log configurations. The scalar values are read-only once built; only the device list
 * changes, and only through AddDevice.
 */
namespace DalneTec.Common.Settings;

/// <summary>
/// Settings a database logger is started with: where data and archives go and which devices'
/// tags are logged.
/// </summary>
public class DataLogSettings
{
    /// <summary>
    /// Devices exposes this list as a plain sequence, so callers enumerate it but add to it through
    /// AddDevice.
    /// </summary>
    private readonly List<DeviceLogConfiguration> _devices = new List<DeviceLogConfiguration>();

    public DataLogSettings(bool isLoggingEnabled, int bufferSize, int writeInterval, string logPath, int archiveAfterDays,
        string archiveName, bool isArchiveEnabled, int maxFileSize, string archivePath, bool useDatabase)
    {
        IsLoggingEnabled = isLoggingEnabled;
        BufferSize = bufferSize;
        WriteInterval = writeInterval;
        LogPath = logPath;
        ArchiveAfterDays = archiveAfterDays;
        ArchiveName = archiveName;
        IsArchiveEnabled = isArchiveEnabled;
        MaxFileSize = maxFileSize;
        ArchivePath = archivePath;
        UseDatabase = useDatabase;
    }

    public bool IsLoggingEnabled { get; }
    public int BufferSize { get; }
    public int WriteInterval { get; }
    public string LogPath { get; }
    public int ArchiveAfterDays { get; }
    public string ArchiveName { get; }
    public bool IsArchiveEnabled { get; }
    public int MaxFileSize { get; }
    public string ArchivePath { get; }
    public bool UseDatabase { get; }
    public IEnumerable<DeviceLogConfiguration> Devices => _devices;

    /// <summary>
    /// Appends in call order, with no check for null or for a device already added.
    /// </summary>
    public void AddDevice(DeviceLogConfiguration device)
    {
        _devices.Add(device);
    }
}

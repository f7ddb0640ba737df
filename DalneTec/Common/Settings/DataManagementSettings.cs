namespace DalneTec.Common.Settings;

/// <summary>
/// Where logged data and recordings are stored.
/// </summary>
public class DataManagementSettings
{
    public DataManagementSettings()
    {
    }

    public DataManagementSettings(string storageType, bool useDatabase, string sqlitePath, string recordingPath,
        string serverName, string userName, bool isSQLAuthentication, bool isSQLServerSupported)
    {
        StorageType = storageType;
        UseDatabase = useDatabase;
        SQLitePath = sqlitePath;
        RecordingPath = recordingPath;
        // Until an archive folder is chosen, videos are archived where they are recorded: the
        // archive has no drive of its own.
        ArchiveVideoDataPath = recordingPath;
        ServerName = serverName;
        UserName = userName;
        IsSQLAuthentication = isSQLAuthentication;
        IsSQLServerSupported = isSQLServerSupported;
    }

    /// <summary>
    /// Raised by OnDatabaseConnectionStatusChanged when the database connection comes or goes.
    /// </summary>
    public event Action DatabaseConnectionStatusChanged;

    public string StorageType { get; set; }
    public bool UseDatabase { get; set; }
    public string SQLitePath { get; set; }
    public string RecordingPath { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
    public bool IsSQLAuthentication { get; set; }
    public bool IsSQLServerSupported { get; set; }
    public string ServerName { get; set; }
    public string ReferenceImagePath { get; set; }

    /// <summary>
    /// The percentage of disk use above which no recording is started; 90 until another is set.
    /// </summary>
    public int ReserveLevel { get; set; } = 90;

    public bool IsVideoStorageSupported { get; set; }
    public bool IsVideoArchiveSupported { get; set; }
    public bool IsDeleteLoggedDataEnabled { get; set; }
    public bool IsArchiveLoggedDataEnabled { get; set; }
    public string DeleteLoggedDataInterval { get; set; }
    public string ArchiveLoggedDataInterval { get; set; }
    public string ArchiveLoggedDataPath { get; set; }
    public bool IsDeleteVideoDataEnabled { get; set; }
    public bool IsArchiveVideoDataEnabled { get; set; }
    public string DeleteVideoDataInterval { get; set; }
    public string ArchiveVideoDataInterval { get; set; }
    public string ArchiveVideoDataPath { get; set; }

    public void OnDatabaseConnectionStatusChanged()
    {
        DatabaseConnectionStatusChanged?.Invoke();
    }
}

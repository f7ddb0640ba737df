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
        string userName, string password, bool isSQLAuthentication, bool isSQLServerSupported)
    {
        StorageType = storageType;
        UseDatabase = useDatabase;
        SQLitePath = sqlitePath;
        RecordingPath = recordingPath;
        UserName = userName;
        Password = password;
        IsSQLAuthentication = isSQLAuthentication;
        IsSQLServerSupported = isSQLServerSupported;
    }

    public string StorageType { get; set; }
    public bool UseDatabase { get; set; }
    public string SQLitePath { get; set; }
    public string RecordingPath { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
    public bool IsSQLAuthentication { get; set; }
    public bool IsSQLServerSupported { get; set; }
}

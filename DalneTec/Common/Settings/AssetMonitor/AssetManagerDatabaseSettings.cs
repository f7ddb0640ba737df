namespace DalneTec.Common.Settings.AssetMonitor;

/// <summary>
/// The SQL Server database the asset monitor archives to.
/// </summary>
public class AssetManagerDatabaseSettings
{
    public string ServerName { get; set; }
    public bool IsWindowsAuthentication { get; set; } = true;
    public string UserName { get; set; }
    public string Password { get; set; }
    public string DatabaseName { get; set; }
}

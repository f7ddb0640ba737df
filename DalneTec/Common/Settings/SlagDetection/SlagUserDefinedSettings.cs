namespace DalneTec.Common.Settings.SlagDetection;

/// <summary>
/// Slag settings saved by the user under a name.
/// </summary>
public class SlagUserDefinedSettings
{
    public SlagUserDefinedSettings()
    {
    }

    public SlagUserDefinedSettings(string settingName, SlagSettings slagSettings)
    {
        SettingName = settingName;
        SlagSettings = slagSettings;
    }

    public string SettingName { get; set; }
    public SlagSettings SlagSettings { get; set; }
}

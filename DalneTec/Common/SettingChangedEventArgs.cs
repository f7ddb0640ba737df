namespace DalneTec.Common;

/// <summary>
/// Names the SettingsBase property whose value was saved.
/// </summary>
public class SettingChangedEventArgs : EventArgs
{
    public SettingChangedEventArgs(string settingName)
    {
        SettingName = settingName;
    }

    public string SettingName { get; }
}

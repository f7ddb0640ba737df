namespace DalneTec.Common.Settings;

/// <summary>
/// Application-wide switches and the named settings of the applications (slag, ASPS...).
/// UpdateSetting raises SettingChanged with the setting's name; the object is saved when it is
/// assigned back to SettingsBase.ApplicationSettings.
/// </summary>
public class ApplicationSettings
{
    public event EventHandler<SettingChangedEventArgs> SettingChanged;

    public bool IsBasicMode { get; set; }
    public bool IsBackupCreated { get; set; }
    public List<SimpleConfiguration> Settings { get; set; } = new List<SimpleConfiguration>();

    /// <summary>
    /// A name with no stored setting gives a configuration whose Value is null.
    /// </summary>
    public SimpleConfiguration GetSetting(string name)
    {
        return Settings.FirstOrDefault(x => x.Name == name) ?? new SimpleConfiguration(name, null);
    }

    public void UpdateSetting(SimpleConfiguration setting)
    {
        Settings.RemoveAll(x => x.Name == setting.Name);
        Settings.Add(setting);
        SettingChanged?.Invoke(this, new SettingChangedEventArgs(setting.Name));
    }
}

namespace DalneTec.Common.Settings.SlagDetection;

/// <summary>
/// The slag settings the user has saved by name.
/// </summary>
public class SlagUserDefinedConfiguration
{
    public List<SlagUserDefinedSettings> SlagUserDefinedSettingsCollection { get; set; } = new List<SlagUserDefinedSettings>();

    public void AddSlagUserDefinedSettings(SlagUserDefinedSettings settings)
    {
        SlagUserDefinedSettingsCollection.Add(settings);
    }

    public void RemoveSlagUserDefinedSettings(SlagUserDefinedSettings settings)
    {
        SlagUserDefinedSettingsCollection.Remove(settings);
    }
}

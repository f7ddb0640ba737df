namespace DalneTec.Common.Settings;

/// <summary>
/// A display language offered to the user: its culture name and shown name.
/// </summary>
public class LanguageConfiguration
{
    public string Name { get; set; }
    public string Culture { get; set; }
    public bool IsAvailable { get; set; }
    public bool IsSelected { get; set; }
}

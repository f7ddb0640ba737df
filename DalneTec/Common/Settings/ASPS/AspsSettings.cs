using System.Xml.Linq;

namespace DalneTec.Common.Settings.ASPS;

/// <summary>
/// The ASPS application's settings, kept as text under SettingsName in the application settings.
/// </summary>
public class AspsSettings
{
    public const string SettingsName = "AspsSettings";

    public WedgeDetectionSettings Wedge { get; set; } = new WedgeDetectionSettings();
    public AlarmSettings Alarm { get; set; } = new AlarmSettings();

    /// <summary>
    /// Null or empty text gives null.
    /// </summary>
    public static AspsSettings FromString(string settings)
    {
        return string.IsNullOrEmpty(settings) ? null : SettingsBase.FromXml<AspsSettings>(XElement.Parse(settings));
    }

    public string AsString()
    {
        return SettingsBase.ToXml(this).ToString(SaveOptions.DisableFormatting);
    }
}

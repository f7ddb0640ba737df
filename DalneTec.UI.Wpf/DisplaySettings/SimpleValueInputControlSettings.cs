/*
 * A variant of the single-value settings that persists only the selected tag, the title and the
 * title flag, under a SimpleValueInputControl element. Its serialization members hide the base
 * ones with new rather than overriding them, so the format depends on the static type of the
 * reference. Called through a SimpleValueControlSettings variable, AsString writes the base
 * element with rounding and colors.
 */
using DalneTec.Common;
using System.Xml.Linq;

namespace DalneTec.UI.Wpf.DisplaySettings;

public class SimpleValueInputControlSettings : SimpleValueControlSettings
{
    public SimpleValueInputControlSettings()
    {
    }

    public SimpleValueInputControlSettings(TagId selectedTagId, string displayTitle, bool showDisplayTitle, int roundDigits)
    {
        SelectedTagId = selectedTagId;
        DisplayTitle = displayTitle;
        ShowDisplayTitle = showDisplayTitle;
        RoundDigits = roundDigits;
    }

    public new string AsString()
    {
        return AsXml().ToString(SaveOptions.DisableFormatting);
    }

    /// <summary>
    /// RoundDigits and the brushes are not written, so after FromXml they hold their initializer
    /// values.
    /// </summary>
    internal new XElement AsXml()
    {
        return new XElement("SimpleValueInputControl",
            new XElement("SelectedTagId", SelectedTagId.ToString()),
            new XElement("DisplayTitle", DisplayTitle),
            new XElement("ShowDisplayTitle", ShowDisplayTitle)
            );
    }

    public new static SimpleValueInputControlSettings FromString(string settings)
    {
        if (string.IsNullOrWhiteSpace(settings))
            return new SimpleValueInputControlSettings();

        return FromXml(XElement.Parse(settings));
    }

    internal static new SimpleValueInputControlSettings FromXml(XElement settingsRoot)
    {
        var settings = new SimpleValueInputControlSettings();
        var tagString = (string)settingsRoot.Element("SelectedTagId");
        if (!string.IsNullOrWhiteSpace(tagString))
            settings.SelectedTagId = TagId.TagIdFromString(tagString);

        settings.DisplayTitle = (string)settingsRoot.Element("DisplayTitle");
        settings.ShowDisplayTitle = (bool)settingsRoot.Element("ShowDisplayTitle");
        return settings;
    }
}

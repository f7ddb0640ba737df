/*
 * Holds what a single-value display shows (the selected tag, an optional title, rounding digits,
 * and text and background brushes) and converts it to and from a SimpleValueControl XML element.
 * Brushes are stored as BrushConverter strings. FromXml starts from a default instance and
 * overwrites only what the element supplies, so absent optional elements keep their initializer
 * values.
 */
using DalneTec.Common;
using System.Windows.Media;
using System.Xml.Linq;

namespace DalneTec.UI.Wpf.DisplaySettings;

public class SimpleValueControlSettings
{
    public TagId SelectedTagId { get; set; } = new TagId("", "");
    public string DisplayTitle { get; set; } = "";
    public int RoundDigits { get; set; } = 1;
    /// <summary>
    /// The brush defaults are looked up in Application.Current.Resources each time an instance is
    /// created, including from FromXml and the subclass, so a WPF Application must be running. A
    /// missing resource key yields a null brush.
    /// </summary>
    public Brush TextBackgroundColor { get; set; } = (Brush)System.Windows.Application.Current.Resources["SimpleValueWhiteSmokeBrush"];
    public Brush TextColor { get; set; } = (Brush)System.Windows.Application.Current.Resources["MarkerBrush"];

    public SimpleValueControlSettings()
    {
    }

    public SimpleValueControlSettings(TagId selectedTagId, string displayTitle, bool showDisplayTitle, int roundDigits, Brush textBackgroundColor, Brush textColor)
    {
        SelectedTagId = selectedTagId;
        DisplayTitle = displayTitle;
        ShowDisplayTitle = showDisplayTitle;
        RoundDigits = roundDigits;
        TextBackgroundColor = textBackgroundColor;
        TextColor = textColor;
    }

    public bool ShowDisplayTitle { get; set; }

    public string AsString()
    {
        return AsXml().ToString(SaveOptions.DisableFormatting);
    }

    internal XElement AsXml()
    {
        var brushConverter = new BrushConverter();
        return new XElement("SimpleValueControl",
            new XElement("SelectedTagId", SelectedTagId.ToString()),
            new XElement("DisplayTitle", DisplayTitle),
            new XElement("ShowDisplayTitle", ShowDisplayTitle),
            new XElement("RoundDigits", RoundDigits),
            new XElement("TextBackgroundColor", brushConverter.ConvertToString(TextBackgroundColor)),
            new XElement("TextColor", brushConverter.ConvertToString(TextColor))
            );
    }

    public static SimpleValueControlSettings FromString(string settings)
    {
        if (string.IsNullOrWhiteSpace(settings))
            return new SimpleValueControlSettings();

        var settingsRoot = XElement.Parse(settings);
        return FromXml(settingsRoot);
    }

    internal static SimpleValueControlSettings FromXml(XElement settingsRoot)
    {
        var settings = new SimpleValueControlSettings();
        var brushConverter = new BrushConverter();
        // A missing or blank SelectedTagId keeps the TagId from the property initializer.
        var tagString = (string)settingsRoot.Element("SelectedTagId");
        if (!string.IsNullOrWhiteSpace(tagString))
        {
            settings.SelectedTagId = TagId.TagIdFromString(tagString);
        }
        // DisplayTitle becomes null when its element is missing. ShowDisplayTitle is required,
        // because its bool cast throws without the element.
        settings.DisplayTitle = (string)settingsRoot.Element("DisplayTitle");
        settings.ShowDisplayTitle = (bool)settingsRoot.Element("ShowDisplayTitle");

        // RoundDigits, TextBackgroundColor and TextColor are optional and keep their defaults when
        // absent.
        var roundDigits = settingsRoot.Element("RoundDigits");
        if (roundDigits != null)
            settings.RoundDigits = int.Parse(roundDigits.Value);

        var textBackgroundColor = settingsRoot.Element("TextBackgroundColor");
        if (textBackgroundColor != null)
            settings.TextBackgroundColor = (Brush)brushConverter.ConvertFromString((string)textBackgroundColor);

        var textColor = settingsRoot.Element("TextColor");
        if (textColor != null)
            settings.TextColor = (Brush)brushConverter.ConvertFromString((string)textColor);

        return settings;
    }
}

/*
 * Describes one colored temperature band, and writes or reads it as an XML element with IsEnabled,
 * Color, Min and Max children.
 */
using System.Windows.Media;
using System.Xml.Linq;

namespace DalneTec.Common.Settings;

/// <summary>
/// One isotherm band: temperatures from Min to Max are painted in Color when enabled.
/// </summary>
public class IsothermColorSettings
{
    public IsothermColorSettings()
    {
    }

    public IsothermColorSettings(bool isEnabled, Color color, int min, int max)
    {
        IsEnabled = isEnabled;
        Color = color;
        Min = min;
        Max = max;
    }

    public bool IsEnabled { get; set; }
    public Color Color { get; set; }
    public int Min { get; set; }
    public int Max { get; set; }

    public XElement AsXml(string name)
    {
        // The color is stored in its text form, which ColorConverter in FromXml parses back.
        return new XElement(name, new XElement("IsEnabled", IsEnabled), new XElement("Color", Color.ToString()),
            new XElement("Min", Min), new XElement("Max", Max));
    }

    public static IsothermColorSettings FromXml(XElement element)
    {
        if (element == null)
        {
            // A missing element gives a disabled band with a default color and a zero range.
            return new IsothermColorSettings();
        }
        // All four children must be present, because the explicit conversions to bool and int
        // throw on a missing element.
        return new IsothermColorSettings((bool)element.Element("IsEnabled"), (Color)ColorConverter.ConvertFromString((string)element.Element("Color")),
            (int)element.Element("Min"), (int)element.Element("Max"));
    }
}

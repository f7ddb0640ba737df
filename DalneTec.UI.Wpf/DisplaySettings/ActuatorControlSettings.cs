/*
 * Holds the axis, label, legend and scan-count options of an actuator display and round-trips them
 * through a compact XML string. FromString turns a blank string into the defaults and any other
 * text into a parsed element for FromXml. AsString writes every property as a child of one
 * ActuatorDisplay element with formatting disabled, so the stored text is a single line.
 */
using System.Xml.Linq;

namespace DalneTec.UI.Wpf.DisplaySettings;

internal class ActuatorControlSettings
{
    /// <summary>
    /// Defaults: X is auto-scaled over -50 to 50 with empty labels and no inversion, Y is
    /// auto-scaled over 0 to 2000, one scan is shown and there is no legend.
    /// </summary>
    public ActuatorControlSettings() : this(true, -50, 50, "", "", false, true, 0, 2000, 1, false) { }

    public ActuatorControlSettings(bool autoScaleX, int minX, int maxX,
        string minLabel, string maxLabel, bool invertX,
        bool autoScaleY, int minY, int maxY, int scanDisplayCount, bool showLegend)
    {
        AutoScaleX = autoScaleX;
        MinX = minX;
        MaxX = maxX;
        MinLabel = minLabel;
        MaxLabel = maxLabel;
        InvertX = invertX;
        AutoScaleY = autoScaleY;
        MinY = minY;
        MaxY = maxY;
        ScanDisplayCount = scanDisplayCount;
        ShowLegend = showLegend;
    }


    public bool AutoScaleX { get; set; }
    public int MinX { get; set; }
    public int MaxX { get; set; }
    public string MinLabel { get; set; }
    public string MaxLabel { get; set; }
    public bool InvertX { get; set; }
    public bool AutoScaleY { get; set; }
    public int MinY { get; set; }
    public int MaxY { get; set; }
    public int ScanDisplayCount { get; set; }
    public bool ShowLegend { get; set; }

    public static ActuatorControlSettings FromString(string settings)
    {
        if (string.IsNullOrWhiteSpace(settings))
        {
            return new ActuatorControlSettings();
        }
        // XElement.Parse throws on text that is not well-formed XML, and the root element's name
        // is not checked.
        return FromXml(XElement.Parse(settings));
    }

    public string AsString() => AsXml().ToString(SaveOptions.DisableFormatting);

    private static ActuatorControlSettings FromXml(XElement settingsRoot)
    {
        // Every property is overwritten from the element, so the defaults only matter for creating
        // the object. A missing bool or int child makes its cast throw, while a missing label
        // becomes null.
        return new ActuatorControlSettings()
        {
            AutoScaleX = (bool)settingsRoot.Element("AutoScaleX"),
            MinX = (int)settingsRoot.Element("MinX"),
            MaxX = (int)settingsRoot.Element("MaxX"),
            MinLabel = (string)settingsRoot.Element("MinLabel"),
            MaxLabel = (string)settingsRoot.Element("MaxLabel"),
            InvertX = (bool)settingsRoot.Element("InvertX"),
            AutoScaleY = (bool)settingsRoot.Element("AutoScaleY"),
            MinY = (int)settingsRoot.Element("MinY"),
            MaxY = (int)settingsRoot.Element("MaxY"),
            ScanDisplayCount = (int)settingsRoot.Element("ScanDisplayCount"),
            ShowLegend = (bool)settingsRoot.Element("ShowLegend")
        };
    }

    private XElement AsXml()
    {
        return new XElement("ActuatorDisplay",
            new XElement("AutoScaleX", AutoScaleX),
            new XElement("MinX", MinX),
            new XElement("MaxX", MaxX),
            new XElement("MinLabel", MinLabel),
            new XElement("MaxLabel", MaxLabel),
            new XElement("InvertX", InvertX),
            new XElement("AutoScaleY", AutoScaleY),
            new XElement("MinY", MinY),
            new XElement("MaxY", MaxY),
            new XElement("ScanDisplayCount", ScanDisplayCount),
            new XElement("ShowLegend", ShowLegend)
        );
    }
}

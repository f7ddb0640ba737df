/*
 * Stores whether ROIs, the ROI group and the ROI editor are shown, plus the ROI display color, and
 * converts them to and from a RoiSettings XML element.
 */
using System.Windows.Media;
using System.Xml.Linq;

namespace DalneTec.UI.Wpf.DisplaySettings;

public class RoiSettings
{
    public RoiSettings(bool showRois, Color displayColor, bool showRoiGroup, bool showRoiEditor)
    {
        ShowRois = showRois;
        ShowRoiEditor = showRoiEditor;
        DisplayColor = displayColor;
        ShowRoiGroup = showRoiGroup;
    }

    public RoiSettings() : this(true, Colors.White, false, false)
    {
    }

    public bool ShowRois { get; set; }
    public bool ShowRoiEditor { get; set; }
    public Color DisplayColor { get; set; }

    public bool ShowRoiGroup { get; set; }

    /// <summary>
    /// ShowRoiGroup and ShowRoiEditor are optional and fall back to false, as in the parameterless
    /// constructor. ShowRois must be present, because its bool cast throws on a missing element.
    /// DisplayColor is read back with ColorConverter from the string AsXml writes with
    /// Color.ToString.
    /// </summary>
    internal static RoiSettings FromXml(XElement roiRoot)
    {
        bool showRoisGroup = false;
        if (roiRoot.Element("ShowRoiGroup") != null)
        {
            showRoisGroup = (bool)roiRoot.Element("ShowRoiGroup");
        }

        bool showRoiEditor = false;
        if (roiRoot.Element("ShowRoiEditor") != null)
        {
            showRoiEditor = (bool)roiRoot.Element("ShowRoiEditor");
        }

        return new RoiSettings((bool)roiRoot.Element("ShowRois"),
        (Color)ColorConverter.ConvertFromString((string)roiRoot.Element("DisplayColor")), showRoisGroup, showRoiEditor);
    }

    internal XElement AsXml()
    {
        return new XElement("RoiSettings",
            new XElement("ShowRois", ShowRois),
            new XElement("DisplayColor", DisplayColor.ToString()),
            new XElement("ShowRoiGroup", ShowRoiGroup),
            new XElement("ShowRoiEditor", ShowRoiEditor));
    }
}

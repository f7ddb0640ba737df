/*
 * Wraps a GlassDisplaySettings in the video display settings base class, with image integration
 * and above/below filtering switched off and their values zero. AsXml builds a GlassVideoDisplay
 * element holding a copy of the glass XML and passes it to ApplyAsXml. FromXml expects the parent
 * of such an element, reads the glass part from its GlassBatchDisplay child, and hands the same
 * element to the two-argument FromXml.
 */
namespace DalneTec.UI.Wpf.DisplaySettings;

using System.Xml.Linq;

public class GlassVideoDisplayControlSettings : VideoDisplayControlSettingsBase
{
    public GlassVideoDisplayControlSettings() : this(new GlassDisplaySettings())
    {
    }

    public GlassVideoDisplayControlSettings(GlassDisplaySettings glassDisplaySettings)
    {
        GlassDisplaySettings = glassDisplaySettings;
    }

    public GlassDisplaySettings GlassDisplaySettings { get; set; }


    #region Overrides of VideoDisplayControlSettingsBase

    public override bool IsImageIntegration => false;
    public override ushort IntegrationFrames => 0;
    public override bool IsFilterAbove => false;
    public override int FilterAbove => 0;
    public override bool IsFilterBelow => false;
    public override int FilterBelow => 0;

    public static GlassVideoDisplayControlSettings FromString(string settings)
    {
        if (string.IsNullOrWhiteSpace(settings))
        {
            return new GlassVideoDisplayControlSettings();
        }

        return FromXml(XElement.Parse(settings));
    }

    public static GlassVideoDisplayControlSettings FromXml(XElement settingsRoot)
    {
        var settings = new GlassVideoDisplayControlSettings();

        // The given root is treated as that parent, so a parsed string needs a wrapper around
        // GlassVideoDisplay; if that child is missing, the next lookup throws a
        // NullReferenceException.
        var glassDisplayEl = settingsRoot.Element("GlassVideoDisplay");
        settings.GlassDisplaySettings =
            DisplaySettings.GlassDisplaySettings.FromXml(glassDisplayEl.Element("GlassBatchDisplay"));

        FromXml(settings, glassDisplayEl);

        return settings;
    }


    internal override XElement AsXml()
    {
        var xml = new XElement("GlassVideoDisplay", new XElement(GlassDisplaySettings.AsXml()));

        ApplyAsXml(xml);

        return xml;
    }

    #endregion
}

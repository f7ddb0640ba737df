/*
 * Groups four independent glass display control settings: live, historical, and historical left
 * and right. Each is stored under its own view element inside a GlassDisplay root, and that view
 * element is the wrapper GlassVideoDisplayControlSettings.FromXml expects around a control's
 * GlassVideoDisplay element.
 */
namespace DalneTec.UI.Wpf.DisplaySettings;

using System.Xml.Linq;

public class GlassVideoDisplaySettings
{
    /// <summary>
    /// Each view gets its own instance, so changing one view's settings leaves the others
    /// unchanged.
    /// </summary>
    public GlassVideoDisplaySettings()
    {
        GlassDisplayLiveSettings = new GlassVideoDisplayControlSettings();
        GlassDisplayHistoricalSettings = new GlassVideoDisplayControlSettings();
        GlassDisplayHistoricalLeftSettings = new GlassVideoDisplayControlSettings();
        GlassDisplayHistoricalRightSettings = new GlassVideoDisplayControlSettings();
    }

    public GlassVideoDisplayControlSettings GlassDisplayLiveSettings { get; set; }
    public GlassVideoDisplayControlSettings GlassDisplayHistoricalSettings { get; set; }
    public GlassVideoDisplayControlSettings GlassDisplayHistoricalLeftSettings { get; set; }
    public GlassVideoDisplayControlSettings GlassDisplayHistoricalRightSettings { get; set; }

    public static GlassVideoDisplaySettings FromString(string settings)
    {
        // Blank input yields four default views; any other text must be well-formed XML.
        if (string.IsNullOrWhiteSpace(settings))
        {
            return new GlassVideoDisplaySettings();
        }

        return FromXml(XElement.Parse(settings));
    }

    /// <summary>
    /// The root name is not checked, but all four view elements must be present: a missing one
    /// reaches the control's FromXml as null and throws a NullReferenceException there.
    /// </summary>
    private static GlassVideoDisplaySettings FromXml(XElement settingsRoot)
    {
        return new GlassVideoDisplaySettings
        {
            GlassDisplayLiveSettings = GlassVideoDisplayControlSettings.FromXml(
                settingsRoot.Element("GlassBatchLiveView")),
            GlassDisplayHistoricalSettings = GlassVideoDisplayControlSettings.FromXml(
                settingsRoot.Element("GlassBatchHistoricalView")),
            GlassDisplayHistoricalLeftSettings = GlassVideoDisplayControlSettings.FromXml(
                settingsRoot.Element("GlassBatchHistoricalLeftView")),
            GlassDisplayHistoricalRightSettings = GlassVideoDisplayControlSettings.FromXml(
                settingsRoot.Element("GlassBatchHistoricalRightView"))
        };
    }

    public XElement AsXml()
    {
        return new XElement("GlassDisplay",
            new XElement("GlassBatchLiveView", GlassDisplayLiveSettings.AsXml()),
            new XElement("GlassBatchHistoricalView", GlassDisplayHistoricalSettings.AsXml()),
            new XElement("GlassBatchHistoricalLeftView", GlassDisplayHistoricalLeftSettings.AsXml()),
            new XElement("GlassBatchHistoricalRightView", GlassDisplayHistoricalRightSettings.AsXml())
        );
    }
}

/*
 * Wraps a CalculatedImageSettings object in the video display settings base class and converts the
 * pair to and from XML. FromString gives the defaults for a blank string. Otherwise FromXml fills
 * the calculated-image part and then passes the same root to the base class's two-argument
 * FromXml. AsXml mirrors this by nesting the calculated-image element and handing the root to
 * ApplyAsXml.
 */
using System.Xml.Linq;

namespace DalneTec.UI.Wpf.DisplaySettings;

public class CalculatedImageDisplayControlSettings : VideoDisplayControlSettingsBase
{
    public CalculatedImageDisplayControlSettings() : this(new CalculatedImageSettings())
    {

    }

    public CalculatedImageDisplayControlSettings(CalculatedImageSettings calculatedImageSettings)
    {
        CalculatedImageSettings = calculatedImageSettings;
    }

    public CalculatedImageSettings CalculatedImageSettings { get; set; }

    /// <summary>
    /// Integration and filtering values are not part of this display, so reading any of these six
    /// properties throws NotSupportedException.
    /// </summary>
    public override bool IsImageIntegration => throw new NotSupportedException();

    public override ushort IntegrationFrames => throw new NotSupportedException();

    public override bool IsFilterAbove => throw new NotSupportedException();

    public override int FilterAbove => throw new NotSupportedException();

    public override bool IsFilterBelow => throw new NotSupportedException();

    public override int FilterBelow => throw new NotSupportedException();

    public static CalculatedImageDisplayControlSettings FromString(string settings)
    {
        if (string.IsNullOrWhiteSpace(settings))
        {
            return new CalculatedImageDisplayControlSettings();
        }

        return FromXml(XElement.Parse(settings));

    }

    private static CalculatedImageDisplayControlSettings FromXml(XElement settingsRoot)
    {
        var calculatedImageDisplayControlSettings = new CalculatedImageDisplayControlSettings();

        // Without a CalculatedImageSettings child, the instance keeps its default-constructed
        // settings.
        if (settingsRoot.Element("CalculatedImageSettings") is not null)
        {
            calculatedImageDisplayControlSettings.CalculatedImageSettings =
                CalculatedImageSettings.FromXml(settingsRoot.Element("CalculatedImageSettings"));
        }

        FromXml(calculatedImageDisplayControlSettings, settingsRoot);

        return calculatedImageDisplayControlSettings;
    }

    internal override XElement AsXml()
    {
        var settingsRoot = new XElement("CalculatedImageDisplay", new XElement(CalculatedImageSettings.AsXml()));

        ApplyAsXml(settingsRoot);   

        return settingsRoot;
    }
}

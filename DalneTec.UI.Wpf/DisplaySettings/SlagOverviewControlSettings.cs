/*
 * Holds two layout configuration strings, one for live view and one for playback, and converts
 * them to and from a SlagOverviewControl XML element. XElement escapes the text.
 */
using System.Xml.Linq;

namespace DalneTec.UI.Wpf.DisplaySettings;

public class SlagOverviewControlSettings
{
    public SlagOverviewControlSettings() : this(string.Empty, string.Empty)
    {
    }

    public SlagOverviewControlSettings(string liveLayoutConfiguration, string playbackLayoutConfiguration)
    {
        LiveLayoutConfiguration = liveLayoutConfiguration;
        PlaybackLayoutConfiguration = playbackLayoutConfiguration;
    }

    public string LiveLayoutConfiguration { get; set; }
    public string PlaybackLayoutConfiguration { get; set; }

    /// <summary>
    /// Writes unindented XML, the same form FromString parses.
    /// </summary>
    public string AsString()
    {
        var xml = AsXml();
        return xml.ToString(SaveOptions.DisableFormatting);
    }

    internal XElement AsXml()
    {
        return new XElement("SlagOverviewControl",
            new XElement("LiveLayoutConfiguration", LiveLayoutConfiguration),
            new XElement("PlaybackLayoutConfiguration", PlaybackLayoutConfiguration)
            );
    }

    public static SlagOverviewControlSettings FromString(string settings)
    {
        // Null, empty or whitespace input gives both strings empty.
        if (string.IsNullOrWhiteSpace(settings))
            return new SlagOverviewControlSettings();

        var settingsRoot = XElement.Parse(settings);
        return FromXml(settingsRoot);
    }

    internal static SlagOverviewControlSettings FromXml(XElement settingsRoot)
    {
        // A missing child element yields null here, not the empty string the parameterless
        // constructor uses.
        return new SlagOverviewControlSettings
        {
            LiveLayoutConfiguration = (string)settingsRoot.Element("LiveLayoutConfiguration"),
            PlaybackLayoutConfiguration = (string)settingsRoot.Element("PlaybackLayoutConfiguration")
        };
    }
}

/*
 * Holds the slag view's colours and palette range, and turns them into XML and back. FromString
 * and FromXml read them, AsString and AsXml write them, and both directions go through
 * SettingsBase under one element name. AsString's output can be fed back to FromString for a round
 * trip.
 */
using System.Windows.Media;
using System.Xml.Linq;

namespace DalneTec.Common.Settings.SlagDetection;

/// <summary>
/// How steel, slag, the detection area and the alarm thresholds are coloured, and the palette
/// range. Kept as text under SettingsName in the application settings, and in a slag recording's
/// metadata as the element "SlagDisplay".
/// </summary>
public class SlagDisplaySettings
{
    /// <summary>
    /// This public name is the key under which the application settings keep the text. It differs
    /// from ElementName, which names the XML element itself.
    /// </summary>
    public const string SettingsName = "SlagDisplaySettings";
    /// <summary>
    /// Reading and writing both pass this name, so text written by AsXml is read back by FromXml
    /// under the same element.
    /// </summary>
    private const string ElementName = "SlagDisplay";

    /// <summary>
    /// The defaults colour slag red and leave steel uncoloured, and they show both the remaining
    /// time and the last tap time.
    /// </summary>
    public SlagDisplaySettings()
        : this(true, Colors.Red, false, Colors.SlateGray, Colors.SteelBlue, Colors.Blue, Colors.Goldenrod, Colors.Red, true, true)
    {
    }

    public SlagDisplaySettings(bool useSlagColor, Color slagColor, bool useSteelColor, Color steelColor, Color detectionColor,
        Color thresholdIndicatorColor, Color warningThresholdIndicatorColor, Color playbackSliderColor,
        bool showRemainingTime, bool showLastTapTime)
    {
        UseSlagColor = useSlagColor;
        SlagColor = slagColor;
        UseSteelColor = useSteelColor;
        SteelColor = steelColor;
        DetectionColor = detectionColor;
        ThresholdIndicatorColor = thresholdIndicatorColor;
        WarningThresholdIndicatorColor = warningThresholdIndicatorColor;
        PlaybackSliderColor = playbackSliderColor;
        ShowRemainingTime = showRemainingTime;
        ShowLastTapTime = showLastTapTime;
    }

    public bool UseSlagColor { get; set; }
    public Color SlagColor { get; set; }
    public bool UseSteelColor { get; set; }
    public Color SteelColor { get; set; }
    public Color DetectionColor { get; set; }
    public Color ThresholdIndicatorColor { get; set; }
    public Color WarningThresholdIndicatorColor { get; set; }
    public Color PlaybackSliderColor { get; set; }
    public bool ShowRemainingTime { get; set; }
    public bool ShowLastTapTime { get; set; }
    /// <summary>
    /// The palette range is not a constructor parameter. Its initializers run for both
    /// constructors, so every instance starts at 600 to 2000.
    /// </summary>
    public int PaletteMin { get; set; } = 600;
    public int PaletteMax { get; set; } = 2000;

    /// <summary>
    /// Empty text gives the default settings.
    /// </summary>
    public static SlagDisplaySettings FromString(string settings)
    {
        // Null or whitespace-only text gives the defaults. Non-empty text that is not well-formed
        // XML makes XElement.Parse throw.
        return string.IsNullOrWhiteSpace(settings) ? new SlagDisplaySettings() : FromXml(XElement.Parse(settings));
    }

    public static SlagDisplaySettings FromXml(XElement element)
    {
        return SettingsBase.FromXml<SlagDisplaySettings>(element, ElementName);
    }

    public string AsString()
    {
        // Disabling formatting writes the XML on one line without indentation.
        return AsXml().ToString(SaveOptions.DisableFormatting);
    }

    public XElement AsXml()
    {
        return SettingsBase.ToXml(this, ElementName);
    }
}

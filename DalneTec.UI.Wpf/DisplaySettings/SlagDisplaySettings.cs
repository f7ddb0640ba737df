/*
 * Holds the palette range, colours and display flags for the slag view, and turns them to and from
 * a compact XML string. FromString gives the defaults for a blank string. Otherwise it parses the
 * XML and hands the root to FromXml, which reads each property from the child element of the same
 * name. AsString writes those same elements under a SlagDisplay root through AsXml. Colours are
 * stored as the text form that ColorConverter writes and reads, so a Color saved by AsString loads
 * back as the same Color.
 */
using System.Windows.Media;
using System.Xml.Linq;

namespace DalneTec.UI.Wpf.DisplaySettings
{
    public class SlagDisplaySettings
    {
        /// <summary>
        /// Defaults are a palette of 600 to 2000, slag colouring on in red, steel colouring off
        /// with slate grey, steel blue detection, a blue threshold, a goldenrod warning threshold,
        /// a red playback slider, and both time readouts shown.
        /// </summary>
        public SlagDisplaySettings()
            : this(600, 2000, true, Colors.Red, false, Colors.SlateGray, Colors.SteelBlue, Colors.Blue, Colors.Goldenrod, Colors.Red, true, true) { }
            

        public SlagDisplaySettings(
            int paletteMin, int paletteMax, 
            bool useSlagColor, Color slagColor, 
            bool useSteelColor, Color steelColor, 
            Color detectionColor,
            Color thresholdIndicatorColor, 
            Color warningThresholdIndicatorColor,
            Color playbackSliderColor,
            bool showRemainingTime, 
            bool showLastTapTime)
        {
            PaletteMin = paletteMin;
            PaletteMax = paletteMax;

            UseSlagColor = useSlagColor;
            SlagColor = slagColor;

            UseSteelColor = useSteelColor;
            SteelColor = steelColor;

            DetectionColor = detectionColor;
            ShowRemainingTime = showRemainingTime;
            ShowLastTapTime = showLastTapTime;

            ThresholdIndicatorColor = thresholdIndicatorColor;
            WarningThresholdIndicatorColor = warningThresholdIndicatorColor;
            PlaybackSliderColor = playbackSliderColor;
        }


        /// <summary>
        /// Both palette bounds are stored as given; nothing here checks that the minimum lies below
        /// the maximum.
        /// </summary>
        public int PaletteMin { get; set; }
        public int PaletteMax { get; set; }

        /// <summary>
        /// Each Use flag sits beside its colour, and the colour is kept and serialized even when
        /// its flag is off.
        /// </summary>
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

        

        //SettingsName
        public static string SettingsName = "SlagDisplaySettings";

        // De-serialize
        public static SlagDisplaySettings FromString(string settings)
        {
            // A null, empty or whitespace-only string gives the defaults instead of an error; any
            // other text must be well-formed XML, or XElement.Parse throws.
            if (string.IsNullOrWhiteSpace(settings))
                return new SlagDisplaySettings();
            return FromXml(XElement.Parse(settings));
        }
        // Serialize
        public string AsString()
        {
            // DisableFormatting writes the whole element on one line with no indentation, which
            // keeps the string compact for storage.
            return AsXml().ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Only the root's children are read; the root's own name is not checked.
        /// </summary>
        internal static SlagDisplaySettings FromXml(XElement settingsRoot)
        {
            // The object initializer runs after the default constructor, so every default is
            // overwritten. A missing int or bool element makes the explicit XElement cast throw
            // ArgumentNullException, so the whole load fails.
            return new SlagDisplaySettings
            {
                PaletteMin = (int)settingsRoot.Element("PaletteMin"),
                PaletteMax = (int)settingsRoot.Element("PaletteMax"),

                UseSlagColor = (bool)settingsRoot.Element("UseSlagColor"),
                SlagColor = (Color)ColorConverter.ConvertFromString((string)settingsRoot.Element("SlagColor")),

                UseSteelColor = (bool)settingsRoot.Element("UseSteelColor"),
                SteelColor = (Color)ColorConverter.ConvertFromString((string)settingsRoot.Element("SteelColor")),
                DetectionColor = (Color)ColorConverter.ConvertFromString((string)settingsRoot.Element("DetectionColor")),
                ThresholdIndicatorColor = (Color)ColorConverter.ConvertFromString((string)settingsRoot.Element("ThresholdIndicatorColor")),
                WarningThresholdIndicatorColor = (Color)ColorConverter.ConvertFromString((string)settingsRoot.Element("WarningThresholdIndicatorColor")),
                PlaybackSliderColor = (Color)ColorConverter.ConvertFromString((string)settingsRoot.Element("PlaybackSliderColor")),
                ShowRemainingTime = (bool)settingsRoot.Element("ShowRemainingTime"),
                ShowLastTapTime = (bool)settingsRoot.Element("ShowLastTapTime")
            };
        }

        internal XElement AsXml()
        {
            var converter = new ColorConverter();
            // These element names must match the ones FromXml reads; renaming one here stops
            // strings that use the old name from loading.
            return new XElement("SlagDisplay",
                new XElement("PaletteMin", PaletteMin),
                new XElement("PaletteMax", PaletteMax),

                new XElement("UseSlagColor", UseSlagColor),
                new XElement("SlagColor", converter.ConvertToString(SlagColor)),

                new XElement("UseSteelColor", UseSteelColor),
                new XElement("SteelColor", converter.ConvertToString(SteelColor)),

                new XElement("DetectionColor", converter.ConvertToString(DetectionColor)),
                new XElement("ThresholdIndicatorColor", converter.ConvertToString(ThresholdIndicatorColor)),
                new XElement("WarningThresholdIndicatorColor", converter.ConvertToString(WarningThresholdIndicatorColor)),
                new XElement("PlaybackSliderColor", converter.ConvertToString(PlaybackSliderColor)),
                new XElement("ShowRemainingTime", ShowRemainingTime),
                new XElement("ShowLastTapTime", ShowLastTapTime)
                );
        }
    }
}

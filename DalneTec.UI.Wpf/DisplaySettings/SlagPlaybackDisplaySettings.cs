using System;
using System.Windows.Media;
using System.Xml.Linq;
using DalneTec.Common.Enumerations;

namespace DalneTec.UI.Wpf.DisplaySettings
{
    /// <summary>
    /// Playback-specified settings for Slag detection video display
    /// </summary>
    public class SlagPlaybackDisplaySettings : VideoDisplayControlSettingsBase
    {
        /// <summary>
        /// Settings used for playback display, at startup
        /// </summary>
        public SlagPlaybackDisplaySettings() :
            this(false, false, true, Colors.Red, false, Colors.SlateGray, Colors.SteelBlue, Colors.Blue,
                Colors.Goldenrod, Colors.Red, false, Common.Enumerations.ImageRotation.Rotate0)
        {

        }

        /// <summary>
        /// Settings used for playback display, at startup
        /// </summary>
        /// <param name="useColorSettings">Use color settings for slag detection</param>
        /// <param name="usePaletteRange">Show palette range threshold lines on time series</param>
        /// <param name="useSlagColor">Use slop/slag color</param>
        /// <param name="slagColor">Desired slop/slag color</param>
        /// <param name="useSteelColor">Use steel color</param>
        /// <param name="steelColor">Desired steel color</param>
        /// <param name="detectionColor">Desired detection color</param>
        /// <param name="thresholdIndicatorColor">Desired frame increment threshold line color</param>
        /// <param name="warningThresholdIndicatorColor">Desired frame increment warning threshold line color</param>
        /// <param name="playbackSliderColor">Desired playback slider indicator color</param>
        /// <param name="useRotation">Rotate video/thermal data</param>
        /// <param name="rotation">Desired rotation</param>
        public SlagPlaybackDisplaySettings(
            bool useColorSettings,
            bool usePaletteRange,
            bool useSlagColor,
            Color slagColor,
            bool useSteelColor,
            Color steelColor,
            Color detectionColor,
            Color thresholdIndicatorColor,
            Color warningThresholdIndicatorColor,
            Color playbackSliderColor,
            bool useRotation,
            ImageRotation rotation)
        {
            // Property order here does not matter; each value is stored as given, and the
            // parameterless overload supplies the startup defaults (red slag, no rotation, CW000).
            UseColorSettings = useColorSettings;
            UsePaletteRange = usePaletteRange;
            UseSlagColor = useSlagColor;
            SlagColor = slagColor;
            UseSteelColor = useSteelColor;
            SteelColor = steelColor;
            DetectionColor = detectionColor;
            ThresholdIndicatorColor = thresholdIndicatorColor;
            WarningThresholdIndicatorColor = warningThresholdIndicatorColor;
            PlaybackSliderColor = playbackSliderColor;
            Rotation = rotation;
            UseRotation = useRotation;
        }

        /// <summary>
        /// Use user color settings
        /// </summary>
        public bool UseColorSettings { get; set; }
        /// <summary>
        /// Show palette range as threshold on time series
        /// </summary>
        public bool UsePaletteRange { get; set; }
        /// <summary>
        /// Enable rotation
        /// </summary>
        public bool UseRotation { get; set; }
        /// <summary>
        /// Enable slag color
        /// </summary>
        public bool UseSlagColor { get; set; }
        /// <summary>
        /// [Tag="settings/palette-overlay-hottest-color"]Slag color
        /// </summary>
        public Color SlagColor { get; set; }
        /// <summary>
        /// Enable steel color
        /// </summary>
        public bool UseSteelColor { get; set; }
        /// <summary>
        /// [Tag="settings/palette-overlay-coldest-color"]Steel color
        /// </summary>
        public Color SteelColor { get; set; }
        /// <summary>
        /// [Tag="settings/palette-overlay-detection-color"]Detection color
        /// </summary>
        public Color DetectionColor { get; set; }
        /// <summary>
        /// [Tag="settings/palette-overlay-threshold-istream"]Threshold line on timeseries plot
        /// </summary>
        public Color ThresholdIndicatorColor { get; set; }
        /// <summary>
        /// [Tag="settings/slag-warning-threshold"]Warning threshold line on timeseries plot
        /// </summary>
        public Color WarningThresholdIndicatorColor { get; set; }
        /// <summary>
        /// The playback slider color
        /// </summary>
        public Color PlaybackSliderColor { get; set; }

        // Following not implemented in settings
        /// <summary>
        /// Do not configure image integration
        /// </summary>
        public override bool IsImageIntegration => false;
        /// <summary>
        /// Do not configure image integration frame count
        /// </summary>
        public override ushort IntegrationFrames => 1;
        /// <summary>
        /// Do not configure image filter above
        /// </summary>
        [Obsolete("To be implemented as needed; not in ConfigXML", true)]
        public override bool IsFilterAbove => false;
        /// <summary>
        /// Do not configure image filter value above
        /// </summary>
        [Obsolete("To be implemented as needed; not in ConfigXML", true)]
        public override int FilterAbove => 0;
        /// <summary>
        /// Do not configure image filter below
        /// </summary>
        [Obsolete("To be implemented as needed; not in ConfigXML", true)]
        public override bool IsFilterBelow => false;
        /// <summary>
        /// Do not configure image filter value below
        /// </summary>
        [Obsolete("To be implemented as needed; not in ConfigXML", true)]
        public override int FilterBelow => 0;

        /// <summary>
        /// Gets or sets if image should be rotated
        /// </summary>
        public ImageRotation Rotation { get; set; }

        /// <summary>
        /// Creates and settings instance from a string value
        /// </summary>
        /// <param name="settings">XML string to be parsed</param>
        /// <returns>Instance object corresponding to given settings</returns>
        public static SlagPlaybackDisplaySettings FromString(string settings)
        {
            // Null, empty or whitespace-only text yields the startup defaults instead of a parse
            // error, so an unsaved setting is not a failure.
            if (string.IsNullOrWhiteSpace(settings))
                return new SlagPlaybackDisplaySettings();

            // Any other text must be well-formed XML; XElement.Parse throws on malformed input and
            // nothing here catches it.
            return FromXml(XElement.Parse(settings));
        }

        /// <summary>
        /// Creates a new instance from given xml
        /// </summary>
        /// <param name="settingsRoot">xml to be parsed</param>
        /// <returns>Instance corresponding to the given xml</returns>
        internal static SlagPlaybackDisplaySettings FromXml(XElement settingsRoot)
        {
            // Each of these elements is required: the explicit bool cast throws
            // ArgumentNullException when the element is missing, and FormatException when its text
            // is not "true" or "false".
            var useColorsSetting = (bool)settingsRoot.Element("UseColorSettings");
            var usePaletteRange = (bool)settingsRoot.Element("UsePaletteRange");
            var useSlagColor = (bool)settingsRoot.Element("UseSlagColor");
            // A missing colour element gives a null string, which makes ConvertFromString throw; a
            // present value must be a name or hex form such as "Red" or "#FFFF0000".
            var slagColor = (Color)ColorConverter.ConvertFromString((string)settingsRoot.Element("SlagColor"));
            var useSteelColor = (bool)settingsRoot.Element("UseSteelColor");
            var steelColor = (Color)ColorConverter.ConvertFromString((string)settingsRoot.Element("SteelColor"));
            var detectionColor = (Color)ColorConverter.ConvertFromString((string)settingsRoot.Element("DetectionColor"));
            var thresholdIndicatorColor = (Color)ColorConverter.ConvertFromString((string)settingsRoot.Element("ThresholdIndicatorColor"));
            var warningThresholdIndicatorColor = (Color)ColorConverter.ConvertFromString((string)settingsRoot.Element("WarningThresholdIndicatorColor"));
            var playbackSliderColor = (Color)ColorConverter.ConvertFromString((string)settingsRoot.Element("PlaybackSliderColor"));

            // Rotation and UseRotation are read leniently, defaulting to rotation value 0 and
            // false, so XML written before these two elements existed still loads.
            var settings = new SlagPlaybackDisplaySettings
            {
                UseColorSettings = useColorsSetting,
                UsePaletteRange = usePaletteRange,
                UseSlagColor = useSlagColor,
                SlagColor = slagColor,
                UseSteelColor = useSteelColor,
                SteelColor = steelColor,
                DetectionColor = detectionColor,
                ThresholdIndicatorColor = thresholdIndicatorColor,
                WarningThresholdIndicatorColor = warningThresholdIndicatorColor,
                PlaybackSliderColor = playbackSliderColor,
                Rotation = settingsRoot.Element("Rotation") != null ?
                    (ImageRotation)Enum.Parse(typeof(ImageRotation), (string)settingsRoot.Element("Rotation")) : 0,
                UseRotation = settingsRoot.Element("UseRotation") != null
                    ? (bool)settingsRoot.Element("UseRotation")
                    : false
            };

            // Apply settings from derived types
            FromXml(settings, settingsRoot);

            // The base-class FromXml call above has already applied shared settings onto this
            // instance, so it is returned fully populated.
            return settings;
        }

        /// <summary>
        /// Gets an XML representation of the settings.
        /// </summary>
        /// <returns>XML string that can be passed to ProcessManager.ExchangeData</returns>
        internal override XElement AsXml()
        {
            // ConvertToString writes colours in the same form ConvertFromString reads back, so
            // SlagColor of Colors.Red round-trips as "#FFFF0000".
            var cc = new ColorConverter();

            // Element names here must match those read in FromXml exactly; renaming one side alone
            // turns saved settings into a load failure.
            var settingsRoot = new XElement("SlagPlaybackSettings",
                new XElement("UseColorSettings", UseColorSettings),
                new XElement("UsePaletteRange", UsePaletteRange),
                new XElement("UseSlagColor", UseSlagColor),
                new XElement("SlagColor", cc.ConvertToString(SlagColor)),
                new XElement("UseSteelColor", UseSteelColor),
                new XElement("SteelColor", cc.ConvertToString(SteelColor)),
                new XElement("DetectionColor", cc.ConvertToString(DetectionColor)),
                new XElement("ThresholdIndicatorColor", cc.ConvertToString(ThresholdIndicatorColor)),
                new XElement("WarningThresholdIndicatorColor", cc.ConvertToString(WarningThresholdIndicatorColor)),
                new XElement("PlaybackSliderColor", cc.ConvertToString(PlaybackSliderColor)),
                new XElement("Rotation", Rotation.ToString()),
                new XElement("UseRotation", UseRotation)
                );

            // Base-class settings are appended to the same root so that the base FromXml can find
            // them again when loading.
            ApplyAsXml(settingsRoot);

            return settingsRoot;
        }
    }
}

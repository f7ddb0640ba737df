using System;
using System.Xml.Linq;
using DalneTec.Common;
using DalneTec.DALTATO.Common;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;

namespace DalneTec.Processors.Applications
{
    using System.Drawing;

    /// <summary>
    /// Slag settings class
    /// </summary>
    public class SlagSettings
    {         
        #region private fields

        /// <summary>
        /// Settings version
        /// </summary>
        private const double SettingsVersion = 1.0;

        /// <summary>
        /// The default steel emissivity
        /// </summary>
        private const double DEF_STEEL_EMIS = 0.30;

        /// <summary>
        /// The default slag emissivity
        /// </summary>
        private const double DEF_SLAG_EMIS = 0.85;

        /// <summary>
        /// The default slag scale factor A
        /// </summary>
        private const double DEF_SLAG_SCALE_A = 0.65;

        /// <summary>
        /// The default slag scale factor B
        /// </summary>
        private const double DEF_SLAG_SCALE_B = 0.80;

        /// <summary>
        /// The default Steel scale factor A
        /// </summary>
        private const double DEF_STEEL_SCALE_A = 0.50;

        /// <summary>
        /// The default Steel scale factor B
        /// </summary>
        private const double DEF_STEEL_SCALE_B = 0.80;

        #endregion private fields

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SlagSettings" /> class.
        /// </summary>
        public SlagSettings()
            : this(true, 1650, 886, 1350, 2000, false, true, 30, 20, 100, false, 10, 10, true, 100, 30, false, TimeSpan.FromSeconds(45), true, false, 7.5f, @"C:\Corvane\ImageProSDS\VideoRecordings",false, false, "","","","","", "", "", "", "", "")
        {           
            // The detection area is set here because the chained constructor has no rectangle
            // parameter. The rectangle is at x 77, y 101, with width 227 and height 100.
            DetectionArea = new Rectangle(77, 101, 227, 100);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SlagSettings" /> class.
        /// </summary>
        /// <param name="useTapTemp">if set to <c>true</c> [use tap temp].</param>
        /// <param name="tapTemperature">The tap temperature.</param>
        /// <param name="t1">The alarm threshold.</param>
        /// <param name="t2">The warning threshold.</param>
        /// <param name="t3">The t3.</param>
        /// <param name="isImageRotated">If the image is rotated</param>
        /// <param name="isSteelAlarm">if the steel alarm (steel emisivity)</param>
        /// <param name="alarmThreshold">The alarm threshold.</param>
        /// <param name="warningThreshold">The warning threshold</param>
        /// <param name="alarmFrameCount">The alarm frame count.</param>
        /// <param name="isAutoTrack">if set to <c>true</c> [is automatic track].</param>
        /// <param name="minStreamWidth">Minimum width of the stream.</param>
        /// <param name="streamBoundary">The stream boundary.</param>
        /// <param name="isAutoTap">if set to <c>true</c> [is automatic tap].</param>
        /// <param name="autoTapPixelCount">The automatic tap pixel count.</param>
        /// <param name="triggerFrameCount">The trigger frame count.</param>
        /// <param name="isAutoEndTap">if set to <c>true</c> [is automatic end tap].</param>
        /// <param name="endTapTime">The automatic end tap time period.</param>
        /// <param name="enableAutoTapRecording">if set to <c>true</c> [enable automatic tap recording].</param>
        /// <param name="prefixTapNumberForRecording">if set to <c>true</c> [prefix tap number for recording].</param>
        /// <param name="frameRate">The video capture frame rate specified in frames per second</param>
        /// <param name="recordingPath">The directory in which video recordings will be stored.</param>
        /// <param name="isGraphResultsImageSaved">if set to <c>true</c> the graph results image is saved.</param>
        /// <param name="isTapNumberFromIO">Is the tap number input sourced from IO</param>
        public SlagSettings(bool useTapTemp, int tapTemperature, int t1, int t2, int t3, bool isImageRotated, bool isSteelAlarm, int alarmThreshold, 
            int warningThreshold, int alarmFrameCount, bool isAutoTrack, int minStreamWidth, int streamBoundary, bool isAutoTap, int autoTapPixelCount, 
            int triggerFrameCount, bool isAutoEndTap, TimeSpan endTapTime, bool enableAutoTapRecording, bool prefixTapNumberForRecording, float frameRate, 
            string recordingPath, bool isGraphResultsImageSaved, bool isTapNumberFromIO, string userDataTag1, string userDataTag2, string userDataTag3, 
            string userDataTag4, string userDataTag5, string userDataTag1Name, string userDataTag2Name, string userDataTag3Name, string userDataTag4Name, string userDataTag5Name)
        {            
            // Each argument is stored unchanged. No range checks are made, so thresholds, counts
            // and the frame rate may be zero or negative.
            UseTapTemp = useTapTemp;

            // This is the temperature that SetTapTemperature overwrites before it recalculates T1
            // and T2.
            TapTemperature = tapTemperature;

            // CalculateThreshold overwrites T1 when UseTapTemp is true and a correction is
            // supplied.
            T1 = t1;

            // T2 is recalculated together with T1 under the same conditions.
            T2 = t2;

            T3 = t3;

            IsImageRotated = isImageRotated;

            IsSteelAlarm = isSteelAlarm;

            // AlarmThreshold and WarningThreshold are stored apart from T1 and T2, and the
            // threshold calculation never changes them.
            AlarmThreshold = alarmThreshold;

            WarningThreshold = warningThreshold;

            AlarmFrameCount = alarmFrameCount;

            IsAutoTrack = isAutoTrack;

            MinStreamWidth = minStreamWidth;

            StreamBoundary = streamBoundary;

            IsAutoTap = isAutoTap;

            AutoTapPixelCount = autoTapPixelCount;

            TriggerFrameCount = triggerFrameCount;

            IsAutoEndTap = isAutoEndTap;

            // EndTapTime is written to XML through XElement's TimeSpan conversion and read back
            // with the matching cast.
            EndTapTime = endTapTime;

            EnableAutoTapRecording = enableAutoTapRecording;

            PrefixTapNumberForRecording = prefixTapNumberForRecording;

            // FrameRate is a float, and FromXml reads it back with a float cast.
            FrameRate = frameRate;

            // RecordingPath is required in saved XML, and FromXml reads it with .Value.
            RecordingPath = recordingPath;

            IsGraphResultsImageSaved = isGraphResultsImageSaved;

            IsTapNumberFromIO = isTapNumberFromIO;

            // Tags 1 to 5 are required when loading. FromXml reads them with .Value, which throws
            // if an element is missing.
            UserDataTag1 = userDataTag1;

            UserDataTag2 = userDataTag2;

            UserDataTag3 = userDataTag3;

            UserDataTag4 = userDataTag4;

            UserDataTag5 = userDataTag5;

            // The tag names are optional when loading, so they may be null after FromXml.
            UserDataTag1Name = userDataTag1Name;

            UserDataTag2Name = userDataTag2Name;

            UserDataTag3Name = userDataTag3Name;

            UserDataTag4Name = userDataTag4Name;

            UserDataTag5Name = userDataTag5Name;
        }

        #endregion constructor

        #region properties

        /// <summary>
        /// Gets or sets a value indicating whether [use tap temperature].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use tap temperature]; otherwise, <c>false</c>.
        /// </value>
        public bool UseTapTemp { get; set; }

        /// <summary>
        /// Gets or sets the tap temperature.
        /// </summary>
        /// <value>
        /// The tap temperature.
        /// </value>
        public int TapTemperature { get; set; }

        /// <summary>
        /// Gets or sets the alarm threshold.
        /// </summary>
        /// <value>
        /// The alarm threshold.
        /// </value>
        public int T1 { get; set; }

        /// <summary>
        /// Gets or sets the warning threshold.
        /// </summary>
        /// <value>
        /// The warning threshold.
        /// </value>
        public int T2 { get; set; }

        /// <summary>
        /// Gets or sets the stream tap limit.
        /// </summary>
        /// <value>
        /// The pixel count.
        /// </value>
        public int T3 { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use Rotated image.
        /// </summary>
        /// <value>
        ///   <c>true</c> if is image rotated; otherwise, <c>false</c>.
        /// </value>
        public bool IsImageRotated { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [is alarm steel].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is alarm steel]; otherwise, <c>false</c>.
        /// </value>
        public bool IsSteelAlarm { get; set; }

        /// <summary>
        /// Gets or sets the alarm threshold.
        /// </summary>
        /// <value>
        /// The alarm threshold.
        /// </value>
        public int AlarmThreshold { get; set; }

        /// <summary>
        /// Gets or sets the warning threshold.
        /// </summary>
        /// <value>
        /// The warning threshold.
        /// </value>
        public int WarningThreshold { get; set; }

        /// <summary>
        /// Gets or sets the alarm frame count.
        /// </summary>
        /// <value>
        /// The alarm frame count.
        /// </value>
        public int AlarmFrameCount { get; set; }

        /// <summary>
        /// Gets or sets the detection area.
        /// </summary>
        /// <value>
        /// The detection area.
        /// </value>
        public Rectangle DetectionArea { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance [automatic track].
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance [automatic track]; otherwise, <c>false</c>.
        /// </value>
        public bool IsAutoTrack { get; set; }

        /// <summary>
        /// Gets or sets the minimum width of the stream.
        /// </summary>
        /// <value>
        /// The minimum width of the stream.
        /// </value>
        public int MinStreamWidth { get; set; }

        /// <summary>
        /// Gets or sets the stream boundary.
        /// </summary>
        /// <value>
        /// The stream boundary.
        /// </value>
        public int StreamBoundary { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance [automatic tap].
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance [automatic tap]; otherwise, <c>false</c>.
        /// </value>
        public bool IsAutoTap { get; set; }

        /// <summary>
        /// Gets or sets the automatic tap pixel count.
        /// </summary>
        /// <value>
        /// The pixel count.
        /// </value>
        public int AutoTapPixelCount { get; set; }

        /// <summary>
        /// Gets or sets the trigger frame count.
        /// </summary>
        /// <value>
        /// The trigger frame count.
        /// </value>
        public int TriggerFrameCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance [automatic tap end].
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance [automatic tap end]; otherwise, <c>false</c>.
        /// </value>
        public bool IsAutoEndTap { get; set; }

        /// <summary>
        /// Gets or sets the automatic tap end period.
        /// </summary>
        /// <value>
        /// The automatic end tap time period.
        /// </value>
        public TimeSpan EndTapTime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [automatic tap recording].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [automatic tap recording]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableAutoTapRecording { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [prefix tap number for recording].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [prefix tap number for recording]; otherwise, <c>false</c>.
        /// </value>
        public bool PrefixTapNumberForRecording { get; set; }

        /// <summary>
        /// Gets or sets the video capture frame rate specified in frames per second.
        /// </summary>
        /// <value>
        /// The frame rate.
        /// </value>
        public float FrameRate { get; set; }

        /// <summary>
        /// Gets or sets the directory in which video recordings will be stored.
        /// </summary>
        /// <value>
        /// The recording path.
        /// </value>
        public string RecordingPath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance graph results image saved.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance graph results image is saved; otherwise, <c>false</c>.
        /// </value>
        public bool IsGraphResultsImageSaved { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is tap number from IO.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is tap number from IO; otherwise, <c>false</c>.
        /// </value>
        public bool IsTapNumberFromIO { get; set; }

        /// <summary>
        /// Gets or sets the user data tag 1.
        /// </summary>
        /// <value>
        /// The user data tag 1.
        /// </value>
        public string UserDataTag1 { get; set; }

        /// <summary>
        /// Gets or sets the user data tag 2.
        /// </summary>
        /// <value>
        /// The user data tag 2.
        /// </value>
        public string UserDataTag2 { get; set; }

        /// <summary>
        /// Gets or sets the user data tag 3.
        /// </summary>
        /// <value>
        /// The user data tag 3.
        /// </value>
        public string UserDataTag3 { get; set; }

        /// <summary>
        /// Gets or sets the user data tag 4.
        /// </summary>
        /// <value>
        /// The user data tag 4.
        /// </value>
        public string UserDataTag4 { get; set; }

        /// <summary>
        /// Gets or sets the user data tag 5.
        /// </summary>
        /// <value>
        /// The user data tag 5.
        /// </value>
        public string UserDataTag5 { get; set; }

        /// <summary>
        /// Gets or sets the user data tag 1 name.
        /// </summary>
        /// <value>
        /// The user data tag 1 name.
        /// </value>
        public string UserDataTag1Name { get; set; }

        /// <summary>
        /// Gets or sets the user data tag 2 name.
        /// </summary>
        /// <value>
        /// The user data tag 2 name.
        /// </value>
        public string UserDataTag2Name { get; set; }

        /// <summary>
        /// Gets or sets the user data tag 3 name.
        /// </summary>
        /// <value>
        /// The user data tag 3 name.
        /// </value>
        public string UserDataTag3Name { get; set; }

        /// <summary>
        /// Gets or sets the user data tag 4 name.
        /// </summary>
        /// <value>
        /// The user data tag 4 name.
        /// </value>
        public string UserDataTag4Name { get; set; }

        /// <summary>
        /// Gets or sets the user data tag 5 name.
        /// </summary>
        /// <value>
        /// The user data tag 5 name.
        /// </value>
        public string UserDataTag5Name { get; set; }

        #endregion properties

        #region public methods

        /// <summary>
        /// Froms the string.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns></returns>
        public static SlagSettings FromString(string settings)
        {
            // Null, empty or whitespace input gives the defaults from the parameterless
            // constructor. Any other text must parse as XML, or XElement.Parse throws.
            if (string.IsNullOrWhiteSpace(settings))
            {
                return new SlagSettings();
            }

            // This can return null when the stored version differs from SettingsVersion.
            return FromXml(XElement.Parse(settings));
        }

        /// <summary>
        /// Froms the XML.
        /// </summary>
        /// <param name="xSlag">The x slag.</param>
        /// <returns></returns>
        public static SlagSettings FromXml(XElement xSlag)
        {
            // The explicit double cast throws if the Version element is missing. A present but
            // different version returns null rather than a default instance, so callers must
            // handle null.
            if ((double)xSlag.Element("Version") != SettingsVersion)
            {
                ErrorLogService.Warn(typeof(SlagSettings), "Unsupported or unrecognised settings version, using defaults");
                // Null is returned here. FromString only falls back to defaults for empty input,
                // not for a version mismatch.
                return null;
            }

            // Left, Top, Right and Bottom are required. A missing one makes the int cast throw.
            XElement xDetectionArea = xSlag.Element("DetectionArea");
            // FromLTRB turns Right and Bottom back into a width and height, matching what AsXml
            // writes. The default area (77, 101, 227, 100) is stored as Right 304 and Bottom 201,
            // and it round-trips to the same rectangle.
            Rectangle detectionArea = Rectangle.FromLTRB(
                (int)xDetectionArea.Element("Left"),
                (int)xDetectionArea.Element("Top"),
                (int)xDetectionArea.Element("Right"),
                (int)xDetectionArea.Element("Bottom"));

            // This element is optional, so settings saved without it load as false.
            bool isGraphResultsImageSaved = false;
            XElement xIsGraphResultsImageSaved = xSlag.Element("IsGraphResultsImageSaved");

            if (xIsGraphResultsImageSaved != null)
            {
                isGraphResultsImageSaved = (bool)xIsGraphResultsImageSaved;
            }

            // IsImageRotated, PrefixTapNumberForRecording, IsGraphResultsImageSaved and the five
            // tag names are optional. Every other element is required, and a missing one throws
            // from the cast or from .Value.
            return new SlagSettings(
                (bool)xSlag.Element("UseTapTemp"),
                (int)xSlag.Element("TapTemperature"),
                (int)xSlag.Element("T1"),
                (int)xSlag.Element("T2"),
                (int)xSlag.Element("T3"),
                xSlag.Element("IsImageRotated") != null ? (bool)xSlag.Element("IsImageRotated") : false,
                (bool)xSlag.Element("IsSteelAlarm"),
                (int)xSlag.Element("AlarmThreshold"),
                (int)xSlag.Element("WarningThreshold"),
                (int)xSlag.Element("AlarmFrameCount"),
                (bool)xSlag.Element("IsAutoTrack"),
                (int)xSlag.Element("MinStreamWidth"),
                (int)xSlag.Element("StreamBoundary"),
                (bool)xSlag.Element("IsAutoTap"),
                (int)xSlag.Element("AutoTapPixelCount"),
                (int)xSlag.Element("TriggerFrameCount"),
                (bool)xSlag.Element("IsAutoEndTap"),
                (TimeSpan)xSlag.Element("EndTapTime"),
                (bool)xSlag.Element("EnableAutoTapRecording"),

                // Handles the option being null.
                xSlag.Element("PrefixTapNumberForRecording") != null ? (bool)xSlag.Element("PrefixTapNumberForRecording") : false,
                (float)xSlag.Element("FrameRate"),
                xSlag.Element("RecordingPath").Value,
                isGraphResultsImageSaved,
                (bool)xSlag.Element("IsTapNumberFromIO"),
                xSlag.Element("UserDataTag1").Value,
                xSlag.Element("UserDataTag2").Value,
                xSlag.Element("UserDataTag3").Value,
                xSlag.Element("UserDataTag4").Value,
                xSlag.Element("UserDataTag5").Value,
                xSlag.Element("UserDataTag1Name")?.Value,
                xSlag.Element("UserDataTag2Name")?.Value,
                xSlag.Element("UserDataTag3Name")?.Value,
                xSlag.Element("UserDataTag4Name")?.Value,
                xSlag.Element("UserDataTag5Name")?.Value)
                {
                    // The detection area is applied after construction because the constructor
                    // takes no rectangle.
                    DetectionArea = detectionArea
                };
        }

        /// <summary>
        /// Ases the string.
        /// </summary>
        /// <returns></returns>
        public string AsString()
        {
            // The XML is written on a single line with no indentation, and FromString reads it
            // back.
            return AsXml().ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Ases the XML.
        /// </summary>
        /// <returns></returns>
        public XElement AsXml()
        {
            // Element names here must match the names FromXml reads. Renaming one on either side
            // breaks loading of saved settings.
            return new XElement(
                "SlagSettings",
                new XElement("Version", SettingsVersion),
                new XElement("UseTapTemp", this.UseTapTemp),
                new XElement("TapTemperature", this.TapTemperature),
                new XElement("T1", this.T1),
                new XElement("T2", this.T2),
                new XElement("T3", this.T3),
                new XElement("IsImageRotated", this.IsImageRotated),
                new XElement("IsSteelAlarm", this.IsSteelAlarm),
                new XElement("AlarmThreshold", this.AlarmThreshold),
                new XElement("WarningThreshold", this.WarningThreshold),
                new XElement("AlarmFrameCount", this.AlarmFrameCount),
                new XElement(
                    "DetectionArea",
                    new XElement("Left", this.DetectionArea.Left),
                    new XElement("Top", this.DetectionArea.Top),
                    new XElement("Right", this.DetectionArea.Right),
                    new XElement("Bottom", this.DetectionArea.Bottom)),
                new XElement("IsAutoTrack", this.IsAutoTrack),
                new XElement("MinStreamWidth", this.MinStreamWidth),
                new XElement("StreamBoundary", this.StreamBoundary),
                new XElement("IsAutoTap", this.IsAutoTap),
                new XElement("AutoTapPixelCount", this.AutoTapPixelCount),
                new XElement("TriggerFrameCount", this.TriggerFrameCount),
                new XElement("IsAutoEndTap", this.IsAutoEndTap),
                new XElement("EndTapTime", this.EndTapTime),
                new XElement("EnableAutoTapRecording", this.EnableAutoTapRecording),
                new XElement("PrefixTapNumberForRecording", this.PrefixTapNumberForRecording),
                new XElement("FrameRate", this.FrameRate),
                new XElement("RecordingPath", this.RecordingPath),
                new XElement("IsGraphResultsImageSaved", this.IsGraphResultsImageSaved),
                new XElement("IsTapNumberFromIO", this.IsTapNumberFromIO),
                new XElement("UserDataTag1", this.UserDataTag1),
                new XElement("UserDataTag2", this.UserDataTag2),
                new XElement("UserDataTag3", this.UserDataTag3),
                new XElement("UserDataTag4", this.UserDataTag4),
                new XElement("UserDataTag5", this.UserDataTag5),
                new XElement("UserDataTag1Name", this.UserDataTag1Name),
                new XElement("UserDataTag2Name", this.UserDataTag2Name),
                new XElement("UserDataTag3Name", this.UserDataTag3Name),
                new XElement("UserDataTag4Name", this.UserDataTag4Name),
                new XElement("UserDataTag5Name", this.UserDataTag5Name));
        }

        /// <summary>
        /// Sets the tap temperature
        /// </summary>
        /// <param name="tapTemperature"></param>
        /// <param name="correction"></param>
        /// <param name="cameraDLOffset"></param>
        /// <returns></returns>
        public void SetTapTemperature(int tapTemperature, TemperatureCorrection correction, ulong cameraDLOffset)
        {
           // TapTemperature must be set before the calculation runs, because CalculateThreshold
           // reads it to get the scale shape.
           this.TapTemperature = tapTemperature;

           // Run threshold calculation.
           this.CalculateThreshold(correction, cameraDLOffset);
        }
        
        #endregion puclic methods

        #region private methods

        /// <summary>
        /// Calculates the alarm thresholds
        /// </summary>
        /// <param name="correction"></param>
        /// <param name="cameraDLOffset"></param>
        private void CalculateThreshold(TemperatureCorrection correction, ulong cameraDLOffset)
        {
            // These are the slag-mode defaults. Only scale factors A and B may be replaced below.
            double scaleFactorA = DEF_SLAG_SCALE_A;
            double scaleFactorB = DEF_SLAG_SCALE_B;
            double steelEmissivity = DEF_STEEL_EMIS;
            double slagEmissivity = DEF_SLAG_EMIS;

            // Thresholds are only derived when tap-temperature mode is on and a correction is
            // supplied. Otherwise T1 and T2 keep their current values, and the defaults chosen
            // above go unused.
            if (this.UseTapTemp && correction != null)
            {
                // Steel-alarm mode only changes scale factor A. The emissivity constants stay the
                // same in both modes.
                if (this.IsSteelAlarm)
                {
                    // Set memeber of scale factors.
                    scaleFactorA = DEF_STEEL_SCALE_A;
                    // DEF_STEEL_SCALE_B equals DEF_SLAG_SCALE_B, so this assignment leaves the
                    // value unchanged.
                    scaleFactorB = DEF_STEEL_SCALE_B;
                }

                // Get the scale shape of the target temp.
                ulong scaleShape = correction.TemperatureToScaleShape(this.TapTemperature);
                // The camera DL offset is taken out of the scale shape before scaling and added
                // back after, so only the part above the offset is scaled by emissivity. For
                // example, a scale shape of 5000 with an offset of 1000 scales 4000 and adds 1000
                // back.
                ulong deltaScaleShapeOffsetDelta = cameraDLOffset;
                ulong tl = scaleShape, tl2 = scaleShape;

                // Apply slag emissivity.
                double finalEmisDelta = steelEmissivity + ((slagEmissivity - steelEmissivity) * scaleFactorA);

                // Apply steel emissivity.
                double finalEmisDeltaHigh = steelEmissivity * scaleFactorB;

                // A factor of exactly 1.0 would leave the scale shape as it is, so scaling is
                // skipped in that case.
                if (finalEmisDelta != 1.0)
                {
                    // We want to apply the emissivity without taking the camera DL offset into account
                    // so subtract it, apply the correction and then add the offset back on.
                    tl -= deltaScaleShapeOffsetDelta;
                    // Adding 0.5 and then casting rounds half up, because the scaled value is
                    // non-negative. In slag mode with a scale shape of 5000 and an offset of 1000
                    // this gives 1000 + round(4000 * 0.6575) = 3630.
                    tl = deltaScaleShapeOffsetDelta + (ulong)((tl * finalEmisDelta) + 0.5);
                }

                // The same skip applies here when the factor is exactly 1.0.
                if (finalEmisDeltaHigh != 1.0)
                {
                    // Do the same as above but for finalEmisHigh.
                    tl2 -= deltaScaleShapeOffsetDelta;
                    // With the same inputs this gives 1000 + round(4000 * 0.24) = 1960. The result
                    // converts to a lower temperature than the T2 result.
                    tl2 = deltaScaleShapeOffsetDelta + (ulong)((tl2 * finalEmisDeltaHigh) + 0.5);
                }

                // Convert back to temperatures from the new scale shapes.
                int temp0 = (int)correction.ScaleShapeToTemperature(tl2);
                // The int cast truncates whatever ScaleShapeToTemperature returns.
                int tempL = (int)correction.ScaleShapeToTemperature(tl);

                // Setting the Alarm threshold controls.
                T1 = temp0;
                // Only T1 and T2 change here. AlarmThreshold and WarningThreshold stay as they
                // were.
                T2 = tempL;
            }
        }

        #endregion
        #region public fields

        /// <summary>
        /// Settings name
        /// </summary>
        public static string SettingsName = "SlagSettings";

        #endregion public fields
    }
}

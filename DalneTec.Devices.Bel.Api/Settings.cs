using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Devices.Api.Level2;
using System;
using System.IO;
using System.Xml.Linq;

namespace DalneTec.Devices.Bel.Api
{
    /// <summary>
    /// Per-camera measurement settings, stored as one XML file per camera id.
    /// </summary>
    class Settings
    {
        /// <summary>
        /// Stored in each file; files with a different value are ignored and the defaults are used,
        /// so raise this whenever the XML layout changes.
        /// </summary>
        private const int SettingsVersion = 2;

        /// <summary>
        /// Defaults: background 0 °C, constant background, emissivity 1, automatic NUC every 60,
        /// frame rate divider 1.
        /// </summary>
        public Settings(CameraSettings cameraSettings) : 
            this(cameraSettings, 0, BackgroundMode.Constant, 1, DeviceCameraLevel2Enumerations.NucState.Auto, 60, 1)
        {
        }

        public Settings(
            CameraSettings cameraSettings,
            double backgroundTempC, BackgroundMode bgMode, double emissivity,
            DeviceCameraLevel2Enumerations.NucState nucState, int nucTime,
            ushort frameRateDivider)
        {
            CameraSettings = cameraSettings;
            BackgroundTemperatureC = backgroundTempC;
            BackgroundMode = bgMode;
            Emissivity = emissivity;
            NucState = nucState;
            NucTime = nucTime;
            FrameRateDivider = frameRateDivider;
        }

        public Cameras CameraType { get { return Cameras.HyperCam; } }

        public CameraSettings CameraSettings { get; set; }

        public double BackgroundTemperatureC { get; set; }

        public BackgroundMode BackgroundMode { get; set; }

        public double Emissivity { get; set; }

        public ushort FrameRateDivider { get; set; }

        public DeviceCameraLevel2Enumerations.NucState NucState { get; set; }

        public int NucTime { get; set; }

        /// <summary>
        /// Retrieves the <see cref="Settings"/> from file.
        /// </summary>
        /// <param name="settingsPath">Directory path to the file storage.</param>
        /// <param name="cameraId">The Id of the camera, which correlates to the name of the file.</param>
        /// <param name="defaults">Default values to retrieve in case the file was not found.</param>
        /// <returns></returns>
        public static Settings FromFile(
            string settingsPath,
            string cameraId,
            Settings defaults)
        {
            if (string.IsNullOrWhiteSpace(settingsPath)
                || string.IsNullOrWhiteSpace(cameraId))
            {
                return defaults;
            }

            // Load and save must build the same name; for id "A1" the file is Bel_A1.xml.
            var fileName = Path.Combine(settingsPath, $"Bel_{cameraId}.xml");

            if (!File.Exists(fileName))
            {
                return defaults;
            }

            // Unlike the checks above, a missing file between the check and this call, or
            // malformed XML, throws instead of falling back to defaults.
            var xSettings = XElement.Load(fileName);
            return FromXml(xSettings, defaults);
        }

        /// <summary>
        /// Updates this instance by parsing a specified xml element. See also <see cref="AsXml()"/>.
        /// </summary>
        /// <param name="xSettings">The xml element to parse.</param>
        /// <param name="defaults">Default values to use in case the version of <paramref name="xSettings"/> does not match.</param>
        /// <returns>The updated <see cref="Settings"/>.</returns>
        public static Settings FromXml(
            XElement xSettings,
            Settings defaults)
        {
            // A missing Version element throws on the int cast instead of returning the defaults.
            if ((int)xSettings.Element("Version") != SettingsVersion)
            {
                return defaults;
            }

            // Get the enumerations
            Enum.TryParse((string)xSettings.Element("NucState"), out DeviceCameraLevel2Enumerations.NucState nucState);
            Enum.TryParse((string)xSettings.Element("BgMode"), out BackgroundMode bgMode);

            var settings = new Settings(
                CameraSettings.FromXml(xSettings.Element("CameraSettings")),
                (double)xSettings.Element("BgTemp"),
                bgMode,
                (double)xSettings.Element("Emissivity"),
                nucState,
                (int)xSettings.Element("NucTime"),
                (ushort)(int)xSettings.Element("FrameRateDivider"));
            return settings;
        }

        /// <summary>
        /// Saves the <see cref="Settings"/> to a disk file.
        /// </summary>
        /// <param name="settingsPath">Directory path to the file storage.</param>
        /// <param name="cameraId">The Id of the camera, which correlates to the name of the file.</param>
        public void ToFile(
            string settingsPath,
            string cameraId)
        {
            if (string.IsNullOrWhiteSpace(settingsPath)
                || string.IsNullOrWhiteSpace(cameraId))
            {
                return;
            }

            if (!Directory.Exists(settingsPath))
            {
                Directory.CreateDirectory(settingsPath);
            }

            var fileName = Path.Combine(settingsPath, $"Bel_{cameraId}.xml");
            var xSettings = AsXml();
            // The file is written on a single line, and an existing file with the same name is
            // replaced.
            xSettings.Save(fileName, SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Gets the entire <see cref="Settings"/> as an xml element. Usually used when storing all settings for this application.
        /// </summary>
        /// <returns>The xml element.</returns>
        public XElement AsXml()
        {
            // Element names must stay in step with FromXml; renaming one requires a version
            // increase.
            var xSettings = new XElement("Settings",
                new XElement("Version", SettingsVersion),

                CameraSettings.AsXml(),
                new XElement("BgTemp", BackgroundTemperatureC),
                new XElement("BgMode", BackgroundMode.ToString()),
                new XElement("Emissivity", Emissivity),
                new XElement("NucState", NucState.ToString()),
                new XElement("NucTime", NucTime),
                new XElement("FrameRateDivider", FrameRateDivider));
            return xSettings;
        }
    }
}

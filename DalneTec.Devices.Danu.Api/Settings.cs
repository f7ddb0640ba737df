using System;
using System.IO;
using System.Xml.Linq;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Devices.Api.Level2;

namespace DalneTec.Devices.Danu.Api
{
    /// <summary>
    /// Local settings for a camera
    /// </summary>
    internal class Settings
    {
        /// <summary>
        /// The XML version for the settings file
        /// </summary>
        private const int SettingsVersion = 2;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cameraSettings">The camera settings</param>
        public Settings(CameraSettings cameraSettings)
        {
            CameraSettings = cameraSettings;
            Emissivity = 1;
            BackgroundMode = BackgroundMode.Ambient;
            BackgroundTemperaturedK = 0;
        }

        /// <summary>
        /// The camera settings
        /// </summary>
        public CameraSettings CameraSettings { get; set; }

        /// <summary>
        /// The background temperature in Kelvin
        /// </summary>
        public double BackgroundTemperaturedK { get; set; }

        /// <summary>
        /// Background temperature mode
        /// </summary>
        public BackgroundMode BackgroundMode { get; set; }

        /// <summary>
        /// The emissivity level
        /// </summary>
        public double Emissivity { get; set; }

        /// <summary>
        /// Get settings file from disk
        /// </summary>
        /// <param name="settingsPath">The path with the required xml files</param>
        /// <param name="cameraId">Camera identifier</param>
        /// <param name="defaults">Return if file don't exist</param>
        /// <returns>Settings object</returns>
        public static Settings FromFile(string settingsPath, string cameraId, Settings defaults)
        {
            if (string.IsNullOrWhiteSpace(settingsPath) || string.IsNullOrWhiteSpace(cameraId))
                return defaults;

            var path = Path.Combine(settingsPath, "Danu_" + cameraId + ".xml");
            if (File.Exists(path) == false)
                return defaults;

            return FromXml(XElement.Load(path), defaults);
        }

        /// <summary>
        /// Create settings object from XML element
        /// </summary>
        /// <param name="xSettings">XML element describe settings</param>
        /// <param name="defaults">Return if some issue with the XML structure</param>
        /// <returns></returns>
        public static Settings FromXml(XElement xSettings, Settings defaults)
        {
            // Check XML version
            if ((int?)xSettings.Element("Version") != SettingsVersion)
                return defaults;

            // Background temperature mode
            if (Enum.TryParse<BackgroundMode>((string) xSettings.Element("BgMode"), out var bgMode) == false)
                bgMode = BackgroundMode.Ambient;

            // Missing BgTemp or Emissivity fall back to 0 and 1, matching the constructor
            // defaults.
            return new Settings(CameraSettings.FromXml(xSettings.Element("CameraSettings")))
                   {
                       BackgroundMode = bgMode, BackgroundTemperaturedK = (double?)xSettings.Element("BgTemp") ?? 0d,
                       Emissivity = (double?)xSettings.Element("Emissivity") ?? 1d,
                   };
        }

        /// <summary>
        /// Save settings in XML file
        /// </summary>
        /// <param name="settingsPath">The path with the required xml files</param>
        /// <param name="cameraId">Camera identifier</param>
        public void ToFile(string settingsPath, string cameraId)
        {
            if (string.IsNullOrWhiteSpace(settingsPath) || string.IsNullOrWhiteSpace(cameraId))
                return;

            if (Directory.Exists(settingsPath) == false)
                Directory.CreateDirectory(settingsPath);                

            var path = Path.Combine(settingsPath, "Danu_" + cameraId + ".xml");
            // Overwrites any existing file for this camera. The layout must stay in step with
            // FromXml and SettingsVersion.
            AsXml().Save(path, SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Create settings file XML element
        /// </summary>
        /// <returns></returns>
        public XElement AsXml()
        {
            return new XElement(
                "Settings",
                new XElement("Version", SettingsVersion),
                new XElement("Emissivity", Emissivity),
                new XElement("BgTemp", BackgroundTemperaturedK),
                new XElement("BgMode", BackgroundMode.ToString()), new XElement(CameraSettings.AsXml()));            
        }   
    }
}

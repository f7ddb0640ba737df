using System;
using System.Xml.Linq;

namespace DalneTec.UI.Wpf.DisplaySettings
{
    /// <summary>
    /// Settings for spot plus control display
    /// </summary>
    internal class SpotPlusControlSettings
    {
        /// <summary>
        /// Name of root element for the settings
        /// </summary>
        private const string IdStringSettingsRoot = "SpotPlusControl";
        /// <summary>
        /// Name of element that contains image save path
        /// </summary>
        private const string IdStringSavePath = "ImgSavePath";
        /// <summary>
        /// Name of element that contains the rotation index
        /// </summary>
        private const string IdStringRotationIndex = "RotationIndex";

        /// <summary>
        /// The last path an image was saved to
        /// </summary>
        public string LastImageSavePath { get; set; }
        /// <summary>
        /// The rotation index applied to the spot display
        /// </summary>
        public int RotationIndex { get; set; }

        /// <summary>
        /// Create a new instance of the settings
        /// </summary>
        public SpotPlusControlSettings()
        {
            // The default path is the user's Pictures folder, and it is kept whenever saved XML
            // has no path element.
            LastImageSavePath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        }

        /// <summary>
        /// Create a settings instance from string value
        /// </summary>
        /// <param name="settings">The settings value to process</param>
        /// <returns>An instance of the settings</returns>
        public static SpotPlusControlSettings FromString(string settings)
        {
            // Null, empty or whitespace text gives defaults with rotation index 0; other text must
            // be well-formed XML.
            if (string.IsNullOrWhiteSpace(settings))
                return new SpotPlusControlSettings();

            return FromXml(XElement.Parse(settings));
        }

        /// <summary>
        /// Creates a new instance from XML settings
        /// </summary>
        /// <param name="settingsRoot">The settings xml</param>
        /// <returns>An instance of the settings</returns>
        internal static SpotPlusControlSettings FromXml(XElement settingsRoot)
        {
            // Starting from a default instance lets each missing element fall back to its default
            // instead of throwing.
            var settings = new SpotPlusControlSettings();
            // The nullable cast returns null only when the element is absent; a present element
            // with non-integer text still throws FormatException.
            settings.RotationIndex = (int?)settingsRoot.Element(IdStringRotationIndex) ?? settings.RotationIndex;
            // An empty ImgSavePath element gives an empty string rather than null, so it overrides
            // the default path.
            settings.LastImageSavePath = (string)settingsRoot.Element(IdStringSavePath) ?? settings.LastImageSavePath;
            return settings;
        }

        /// <summary>
        /// Converts settings to their equivalent xml string representation
        /// </summary>
        /// <returns>The settings as xml strong</returns>
        public string ToXMLString()
        {
            // Output is a single line with no indentation, as stored; FromString accepts it
            // unchanged.
            return ToXML().ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Converts settings to their equivalent raw xml
        /// </summary>
        /// <returns>The settings as Xml</returns>
        public XElement ToXML()
        {
            // A null LastImageSavePath produces an empty element, which reads back as an empty
            // string, not the default.
            return new XElement(IdStringSettingsRoot,
                new XElement(IdStringRotationIndex, RotationIndex),
                new XElement(IdStringSavePath, LastImageSavePath)
            );
        }
    }
}

using System.Xml.Linq;

namespace DalneTec.UI.Wpf.DisplaySettings
{
    /// <summary>
    /// A System 5 display settings
    /// </summary>
    internal class System5ControlSettings
    {
        /// <summary>
        /// Settings used for playback display, at startup
        /// </summary>
        public System5ControlSettings() : this("", "", true, true)
        {

        }

        /// <summary>
        /// Settings used for playback display, at startup
        /// </summary>
        /// <param name="topLabel">The top label</param>
        /// <param name="bottomLabel">The bottom label</param>
        /// <param name="showInstrumentPane">Instrument pane shown</param>
        /// <param name="showAdvancedPane">Advance Settings pane shown</param>
        public System5ControlSettings(string topLabel, string bottomLabel, bool showInstrumentPane, bool showAdvancedPane)
        {
            // The parameterless default gives empty labels with both panes shown.
            TopLabel = topLabel;
            BottomLabel = bottomLabel;
            ShowInstrumentPane = showInstrumentPane;
            ShowAdvancedPane = showAdvancedPane;
        }

        /// <summary>
        /// [Tag="settings/instrument-label-1"]Top label
        /// </summary>
        public string TopLabel { get; set; }

        /// <summary>
        /// [Tag="settings/instrument-label-2"]Bottom label
        /// </summary>
        public string BottomLabel { get; set; }
        /// <summary>
        /// Instrument pane shown
        /// </summary>
        public bool ShowInstrumentPane { get; set; }
        /// <summary>
        /// Advance Settings pane shown
        /// </summary>
        public bool ShowAdvancedPane { get; set; }

        /// <summary>
        /// Creates and settings instance from a string value
        /// </summary>
        /// <param name="settings">XML string to be parsed</param>
        /// <returns>Instance object corresponding to given settings</returns>
        public static System5ControlSettings FromString(string settings)
        {
            // Null, empty or whitespace text gives defaults; any other text must be well-formed
            // XML.
            if (string.IsNullOrWhiteSpace(settings))
                return new System5ControlSettings();

            return FromXml(XElement.Parse(settings));
        }

        /// <summary>
        /// Gets settings instance as string value
        /// </summary>
        /// <returns>The settings as string</returns>
        public string AsString()
        {
            // Output is a single line with no indentation; FromString parses it back.
            return AsXml().ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Creates a new instance from given xml
        /// </summary>
        /// <param name="settingsRoot">xml to be parsed</param>
        /// <returns>Instance corresponding to the given xml</returns>
        internal static System5ControlSettings FromXml(XElement settingsRoot)
        {
            // Labels may be missing and then read as null. Both pane flags are required: the bool
            // cast throws when the element is absent or its text is not a boolean.
            var settings = new System5ControlSettings
            {
                TopLabel = (string)settingsRoot.Element("TopLabel"),
                BottomLabel = (string)settingsRoot.Element("BottomLabel"),
                ShowInstrumentPane = (bool)settingsRoot.Element("ShowInstrumentPane"),
                ShowAdvancedPane = (bool)settingsRoot.Element("ShowAdvancedPane")
            };

            // The initializer replaces the constructor defaults, so an absent label becomes null
            // rather than an empty string.
            return settings;
        }

        /// <summary>
        /// Gets an XML representation of the settings.
        /// </summary>
        /// <returns>XML string that can be passed to ProcessManager.ExchangeData</returns>
        internal XElement AsXml()
        {
            // A null label writes an empty element, which reads back as an empty string. Element
            // names must match those read in FromXml.
            return new XElement("System5Display",
                new XElement("TopLabel", TopLabel),
                new XElement("BottomLabel", BottomLabel),
                new XElement("ShowInstrumentPane", ShowInstrumentPane),
                new XElement("ShowAdvancedPane", ShowAdvancedPane));
        }
    }
}

using System;
using System.Xml.Linq;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings.SlagDetection;

namespace DalneTec.UI.Wpf.DisplaySettings
{
    /// <summary>
    /// A slag video display settings
    /// </summary>
    public class SlagVideoDisplayControlSettings : VideoDisplayControlSettingsBase
    {
        /// <summary>
        /// Create an instance of slag video display control settings
        /// </summary>
        public SlagVideoDisplayControlSettings(): this(new SlagDisplaySettings())
        {
            // Start in spot view
            PaletteSettings.PaletteState = PaletteState.InterpolatedAndSpot;
            // Select palette 1
            PaletteSettings.SelectedPalette = 1;
        }

        /// <summary>
        /// Create an instance of slag video display control settings
        /// </summary>
        /// <param name="slagDisplaySettings">Slag detection display settings</param>
        public SlagVideoDisplayControlSettings(SlagDisplaySettings slagDisplaySettings)
        {

            // The instance is stored as given and not copied, so later changes by the caller show
            // up in these settings.
            SlagDisplaySettings = slagDisplaySettings;
        }

        /// <summary>
        /// Settings with respect to slag detection display
        /// </summary>
        public SlagDisplaySettings SlagDisplaySettings { get; set; }

        #region not implemented
        /// <summary>
        /// Do not configure image integration
        /// </summary>
        public override bool IsImageIntegration => false;
        /// <summary>
        /// Do not configure image integration frame count
        /// </summary>
        public override ushort IntegrationFrames => 0;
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

        #endregion

        /// <summary>
        /// Creates and settings instance from a string value
        /// </summary>
        /// <param name="settings">XML string to be parsed</param>
        /// <returns>Instance object corresponding to given settings</returns>
        public static SlagVideoDisplayControlSettings FromString(string settings)
        {
            // Null, empty or whitespace text gives defaults, which start in interpolated-plus-spot
            // view with palette 1; other text must be well-formed XML.
            if (string.IsNullOrWhiteSpace(settings))
                return new SlagVideoDisplayControlSettings();

            return FromXml(XElement.Parse(settings));
        }


        /// <summary>
        /// Creates a new instance from given xml
        /// </summary>
        /// <param name="settingsRoot">xml to be parsed</param>
        /// <returns>Instance corresponding to the given xml</returns>
        private static SlagVideoDisplayControlSettings FromXml(XElement settingsRoot)
        {
            // The object initializer runs after the parameterless constructor, so its palette
            // defaults are set first and then this step replaces only SlagDisplaySettings. A
            // missing "SlagDisplay" element passes null on to SlagDisplaySettings.FromXml.
            var settings = new SlagVideoDisplayControlSettings { SlagDisplaySettings = SlagDisplaySettings.FromXml(settingsRoot.Element("SlagDisplay")) };

            // Apply settings from derived types
            FromXml(settings, settingsRoot);

            // The base FromXml has already filled the shared palette and display values from the
            // same root.
            return settings;
        }

        /// <summary>
        /// Gets an XML representation of the settings.
        /// </summary>
        /// <returns>XML string that can be passed to ProcessManager.ExchangeData</returns>
        internal override XElement AsXml()
        {
            // The nested element is wrapped in a new XElement, which copies it. Loading looks for
            // a child named "SlagDisplay", so SlagDisplaySettings.AsXml must keep that root name.
            var settingsRoot = new XElement("SlagVideoDisplay",
                new XElement(SlagDisplaySettings.AsXml())
            );

            // Shared base-class settings are added after the slag element; the base reader is
            // given the same root when loading.
            ApplyAsXml(settingsRoot);

            return settingsRoot;
        }
    }
}

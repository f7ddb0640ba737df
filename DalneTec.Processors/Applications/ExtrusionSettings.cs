/*
 * Holds the extrusion distance and converts it to and from a small XML element with Version and
 * Distance children. FromString treats empty input as defaults; otherwise it parses the text and
 * passes the element to FromXml. FromXml falls back to defaults, with a warning, when the version
 * is not 1.0. AsString writes the element in the shape that FromXml reads.
 */
using System;
using System.Xml.Linq;
using DalneTec.Common;
namespace DalneTec.Processors.Applications
{
    public class ExtrusionSettings
    {
        /// <summary>
        /// Key used to look up this class's serialized form in the application settings.
        /// </summary>
        public static string SettingsName = "ExtrusionSettings";
        private const double SettingsVersion = 1.0;
        /// <summary>
        /// The default distance is 10.
        /// </summary>
        public ExtrusionSettings() : this(10.0f) { }

        public ExtrusionSettings(float distance)
        {
            Distance = distance;

        }

        public float Distance { get; set; }

        public static ExtrusionSettings FromString(string settings)
        {
            if (string.IsNullOrWhiteSpace(settings))
            {
                return new ExtrusionSettings();
            }
            else
            {
                // Malformed XML makes Parse throw; there is no fallback to defaults here.
                XElement xSettings = XElement.Parse(settings);
                return FromXml(xSettings);
            }
        }

        public static ExtrusionSettings FromXml(XElement xExtrusion)
        {
            // A missing Version element makes the explicit conversion throw instead of falling
            // back to defaults.
            if ((double)xExtrusion.Element("Version") != SettingsVersion)
            {
                ErrorLogService.Warn(typeof(ExtrusionSettings), $"Unsupported or unrecognised settings version, using defaults", "FromXml");
                return new ExtrusionSettings();
            }
            else
            {
                // A missing Distance element makes the float conversion throw.
                return new ExtrusionSettings((float)xExtrusion.Element("Distance"));
            }
        }

        public string AsString()
        {
            XElement xSettings = AsXml();
            // Written without formatting, so the whole element stays on one line.
            return xSettings.ToString(SaveOptions.DisableFormatting);
        }

        public XElement AsXml()
        {
            XElement xContainer = new XElement("ExtrusionSettings",
                new XElement("Version", SettingsVersion),
                new XElement("Distance", Distance));
            return xContainer;
        }
    }
}

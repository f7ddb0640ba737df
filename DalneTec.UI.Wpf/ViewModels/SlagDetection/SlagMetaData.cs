/*
 * Bundles slag settings, display settings, raw result bytes and a tap number, and converts them to
 * and from a single XML element. Result bytes are stored as Base64 text. A version element guards
 * reading, so only data written with the same version number is accepted.
 */
using System;
using System.Xml.Linq;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.SlagDetection;

namespace DalneTec.UI.Wpf.ViewModels.SlagDetection
{
    public class SlagMetaData
    {
        /// <summary>
        /// Written by AsXml and compared exactly in FromXml; data carrying a different value is
        /// rejected.
        /// </summary>
        private const double SlagDataVersion = 1.0;
        public SlagMetaData(SlagSettings slagSettings, SlagDisplaySettings slagDisplaySettings, byte[] slagResults, int tapNumber)
        {
            SlagSettings = slagSettings;
            SlagDisplaySettings = slagDisplaySettings;
            SlagResults = slagResults;
            TapNumber = tapNumber;
        }

        public SlagSettings SlagSettings { get; set; }

        public SlagDisplaySettings SlagDisplaySettings { get; set; }

        public byte[] SlagResults { get; set; }

        public int TapNumber { get; set; }

        public XElement AsXml()
        {
            return new XElement("SlagMetaData",
                                new XElement("Version", SlagDataVersion),
                                SlagSettings.AsXml(),
                                SlagDisplaySettings.AsXml(),
                                new XElement("SlagResults", Convert.ToBase64String(SlagResults)),
                                new XElement("TapNumber", TapNumber));

        }

        public static SlagMetaData FromApplicationMetaData(ApplicationMetaData applicationMetaData)
        {
            return FromXml(applicationMetaData.Content);
        }

        public static SlagMetaData FromXml(XElement xSettings)
        {
            if (xSettings != null)
            {
                // A missing version reads as -10.0, which never matches, so data without a version
                // is rejected with a warning and a null result.
                double version = (double?)xSettings.Element("Version") ?? -10.0;
                if (version != SlagDataVersion)
                {
                    ErrorLogService.Warn(typeof(MachineSettings),
                    "Unsupported or unrecognised file settings version",nameof(FromXml));
                    return null;
                }
                SlagSettings slagSettings = SlagSettings.FromXml(xSettings.Element("SlagSettings"));
                // Data without a display element gets default display settings.
                SlagDisplaySettings displaySettings = xSettings.Element("SlagDisplay") != null
                    ? SlagDisplaySettings.FromXml(xSettings.Element("SlagDisplay"))
                    : new SlagDisplaySettings();
                byte[] slagResults =  Convert.FromBase64String(xSettings.Element("SlagResults").Value);
                // A missing tap number defaults to 0.
                int tapNumber =  (int?)xSettings.Element("TapNumber") ?? 0;
                return new SlagMetaData(slagSettings, displaySettings, slagResults, tapNumber);
            }

            // A null element yields default settings, no result bytes and tap number 0, rather
            // than null.
            return new SlagMetaData(new SlagSettings(), new SlagDisplaySettings(), null, 0);
        }
    }
}

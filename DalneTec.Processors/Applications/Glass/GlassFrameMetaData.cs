/*
 * Carries the batch results, a raw overlay byte array and the furnace settings for one glass
 * frame, and converts them to and from XML. AsXml writes a GlassBatchMetaData element holding the
 * overlay as Base64 plus the batch results and settings elements; FromXml reads the same child
 * names back.
 */
using System;
using System.Xml.Linq;
using DalneTec.Common.Settings.Glass;

namespace DalneTec.Processors.Applications.Glass
{
    public class GlassFrameMetaData
    {
        private BatchResults _batchResults;
        private byte[] _overlayData;
        private GlassFurnaceSettings _glassFurnaceSettings;

        public GlassFrameMetaData(BatchResults batchResults, byte[] overlayData, GlassFurnaceSettings glassFurnaceSettings)
        {
            _batchResults = batchResults;
            _overlayData = overlayData;
            _glassFurnaceSettings = glassFurnaceSettings;
        }

        public BatchResults BatchResults { get { return _batchResults; } }

        public byte[] OverlayData { get { return _overlayData; } }

        public GlassFurnaceSettings GlassFurnaceSettings { get { return _glassFurnaceSettings; } }

        /// <summary>
        /// A null element gives null; the root name is not checked, and a missing BatchResults or
        /// GlassFurnaceSettings child passes null to that type's FromXml.
        /// </summary>
        public static GlassFrameMetaData FromXml(XElement xMetaData)
        {
            if (xMetaData == null)
            {
                return null;
            }

            byte[] overlayData = null;
            // A missing or blank Overlay element leaves overlayData null rather than an empty
            // array; AsXml writes a null array as an empty Overlay element.
            var xOverlayData = (string)xMetaData.Element("Overlay");
            if (!string.IsNullOrWhiteSpace(xOverlayData))
            {
                overlayData = Convert.FromBase64String(xOverlayData);
            }

            var batchResults = BatchResults.FromXml(xMetaData.Element("BatchResults"));
            var glassFurnaceSettings = GlassFurnaceSettings.FromXml(xMetaData.Element("GlassFurnaceSettings"));
            return new GlassFrameMetaData(batchResults, overlayData, glassFurnaceSettings);
        }

        public XElement AsXml()
        {
            XElement xMetaData = new XElement("GlassBatchMetaData");
            xMetaData.Add(new XElement("Overlay", Convert.ToBase64String(_overlayData ?? new byte[0])));
            // Batch results and settings must be non-null here, since AsXml is called on each.
            xMetaData.Add(_batchResults.AsXml());
            xMetaData.Add(_glassFurnaceSettings.AsXml());
            return xMetaData;
        }
    }
}

using System.Xml.Linq;
using DalneTec.Common.Settings;

namespace DalneTec.Common.Imaging
{
    /// <summary>
    /// What an image file stores once after its frames: the device configuration, the palette and
    /// the data of the application that recorded it, as XML.
    /// </summary>
    public class ImageFileMetaData
    {
        public ImageFileMetaData(DeviceConfiguration deviceConfiguration, PaletteSettings paletteSettings,
            ApplicationMetaData applicationMetaData)
        {
            DeviceConfiguration = deviceConfiguration;
            PaletteSettings = paletteSettings;
            ApplicationMetaData = applicationMetaData;
        }

        public DeviceConfiguration DeviceConfiguration { get; }

        public PaletteSettings PaletteSettings { get; }

        public ApplicationMetaData ApplicationMetaData { get; }

        public XElement AsXml() =>
            new XElement("ImageFileMetaData",
                DeviceConfiguration?.AsXml(),
                PaletteSettings?.AsXml(),
                ApplicationMetaData?.AsXml());

        /// <summary>
        /// A part that was not written is read back as null.
        /// </summary>
        public static ImageFileMetaData FromXml(XElement xMetaData)
        {
            var xDevice = xMetaData.Element("DeviceConfiguration");
            var xPalette = xMetaData.Element("PaletteSettings");
            var xApplication = xMetaData.Element("ApplicationMetaData");
            return new ImageFileMetaData(
                xDevice == null ? null : DeviceConfiguration.FromXml(xDevice),
                xPalette == null ? null : PaletteSettings.FromXml(xPalette),
                xApplication == null ? null : ApplicationMetaData.FromXml(xApplication));
        }
    }
}

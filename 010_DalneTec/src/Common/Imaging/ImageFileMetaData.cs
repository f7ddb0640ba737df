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
        /// A missing part is read back as its defaults.
        /// </summary>
        public static ImageFileMetaData FromXml(XElement xMetaData) =>
            new ImageFileMetaData(
                DeviceConfiguration.FromXml(xMetaData.Element("DeviceConfiguration")),
                PaletteSettings.FromXml(xMetaData.Element("PaletteSettings")),
                ApplicationMetaData.FromXml(xMetaData.Element("ApplicationMetaData")));
    }
}

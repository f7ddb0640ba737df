using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using DalneTec.Devices.System5.Api.DeviceData;

namespace DalneTec.Devices.System5.Api.Settings
{
    /// <summary>
    /// The material calibrations kept in a System5's device configuration. AsXml gives the content
    /// of the configuration's MaterialCalibrationSettings element and FromXml reads that element
    /// back.
    /// </summary>
    public class MaterialCalibrationSettings
    {
        public ObservableCollection<MaterialCalibration> Calibrations { get; } = new ObservableCollection<MaterialCalibration>();

        /// <summary>
        /// An element without a Calibrations child gives an empty list.
        /// </summary>
        public static MaterialCalibrationSettings FromXml(XElement xSettings)
        {
            var settings = new MaterialCalibrationSettings();
            var xCalibrations = xSettings.Element("Calibrations");
            if (xCalibrations != null)
            {
                foreach (var material in xCalibrations.Elements("Material").Select(MaterialCalibration.FromXml))
                {
                    settings.Calibrations.Add(material);
                }
            }

            return settings;
        }

        public XElement AsXml()
        {
            return new XElement("Calibrations", Calibrations.Select(x => x.AsXml()));
        }
    }
}

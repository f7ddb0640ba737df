/*
 * Holds a material name and its readings, and converts both to and from a Material element with a
 * Name attribute and one Reading child per reading. FromXml adds readings in document order and
 * AsXml writes them in collection order, so a round trip keeps their order.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace DalneTec.Devices.System5.Api.DeviceData
{
    /// <summary>
    /// A named material and its reference readings, newest first as the calibration screen inserts
    /// them.
    /// </summary>
    public class MaterialCalibration
    {
        public string Name { get; set; }

        public ObservableCollection<MaterialCalibrationReading> Readings { get; } = new ObservableCollection<MaterialCalibrationReading>();

        internal static MaterialCalibration FromXml(XElement xMaterial)
        {
            // A missing Name attribute gives a null name, which AsXml writes back as an empty
            // string.
            var material = new MaterialCalibration { Name = (string)xMaterial.Attribute("Name") };
            foreach (var reading in xMaterial.Elements("Reading").Select(MaterialCalibrationReading.FromXml))
            {
                material.Readings.Add(reading);
            }

            return material;
        }

        internal XElement AsXml()
        {
            return new XElement("Material",
                new XAttribute("Name", Name ?? string.Empty),
                Readings.Select(x => x.AsXml()));
        }
    }
}

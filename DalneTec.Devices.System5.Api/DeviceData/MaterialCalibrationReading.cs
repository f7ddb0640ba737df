using System;
using System.Xml;
using System.Xml.Linq;

namespace DalneTec.Devices.System5.Api.DeviceData
{
    /// <summary>
    /// One reference reading of a material: the reference temperature, the two detector
    /// temperatures at that moment and the calibration computed from them.
    /// </summary>
    public class MaterialCalibrationReading
    {
        public MaterialCalibrationReading(DateTime time, double referenceTemp, double temp1, double temp2, double calibration)
        {
            Time = time;
            ReferenceTemp = referenceTemp;
            Temp1 = temp1;
            Temp2 = temp2;
            Calibration = calibration;
        }

        public DateTime Time { get; }

        public double ReferenceTemp { get; }

        public double Temp1 { get; }

        public double Temp2 { get; }

        public double Calibration { get; set; }

        /// <summary>
        /// Numbers and the time are written in XML's own invariant format.
        /// </summary>
        internal static MaterialCalibrationReading FromXml(XElement xReading)
        {
            return new MaterialCalibrationReading(
                XmlConvert.ToDateTime((string)xReading.Attribute("Time"), XmlDateTimeSerializationMode.RoundtripKind),
                (double)xReading.Attribute("Reference"), (double)xReading.Attribute("Temp1"),
                (double)xReading.Attribute("Temp2"), (double)xReading.Attribute("Calibration"));
        }

        internal XElement AsXml()
        {
            return new XElement("Reading",
                new XAttribute("Time", XmlConvert.ToString(Time, XmlDateTimeSerializationMode.RoundtripKind)),
                new XAttribute("Reference", ReferenceTemp),
                new XAttribute("Temp1", Temp1),
                new XAttribute("Temp2", Temp2),
                new XAttribute("Calibration", Calibration));
        }
    }
}

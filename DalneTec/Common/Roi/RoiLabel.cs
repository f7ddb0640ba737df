/*
 * Holds the drawing settings of a region's label and writes and reads them as a RoiLabel XML
 * element. FromXml reads back the element names AsXml writes, parsing enums by name and the
 * position as invariant-culture text, and gives a default label when the element is absent.
 */
using System;
using System.Windows;
using System.Xml.Linq;
using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Roi
{
    /// <summary>
    /// The label drawn beside a region: where it stands, its size and turn, and which reading it shows.
    /// </summary>
    public class RoiLabel
    {
        public Point Position { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// A new or default label starts at font size 12.
        /// </summary>
        public float FontSize { get; set; } = 12;
        public LabelRotation RotationAngle { get; set; }
        public bool ShowRoiTemperature { get; set; }
        public AlarmParameter RoiTemperatureParameter { get; set; }
        public bool ShowAlarmIcon { get; set; }

        /// <summary>
        /// The position is written with the invariant culture, so the text has a dot decimal
        /// separator and Point.Parse in FromXml reads it back on any machine.
        /// </summary>
        public XElement AsXml() =>
            new XElement("RoiLabel",
                new XElement("Position", Position.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                new XElement("DisplayName", DisplayName),
                new XElement("FontSize", FontSize),
                new XElement("RotationAngle", RotationAngle),
                new XElement("ShowRoiTemperature", ShowRoiTemperature),
                new XElement("RoiTemperatureParameter", RoiTemperatureParameter),
                new XElement("ShowAlarmIcon", ShowAlarmIcon));

        /// <summary>
        /// A missing element gives a default label.
        /// </summary>
        public static RoiLabel FromXml(XElement element) =>
            element == null
                ? new RoiLabel()
                : new RoiLabel
                {
                    Position = Point.Parse((string)element.Element("Position")),
                    DisplayName = (string)element.Element("DisplayName"),
                    FontSize = (float)element.Element("FontSize"),
                    RotationAngle = Enum.Parse<LabelRotation>((string)element.Element("RotationAngle")),
                    ShowRoiTemperature = (bool)element.Element("ShowRoiTemperature"),
                    RoiTemperatureParameter = Enum.Parse<AlarmParameter>((string)element.Element("RoiTemperatureParameter")),
                    ShowAlarmIcon = (bool)element.Element("ShowAlarmIcon")
                };
    }
}

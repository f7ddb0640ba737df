using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using DalneTec.Devices.System5.Api.DeviceData;

namespace DalneTec.Devices.System5.Api.Settings
{
    /// <summary>
    /// Reads the material calibrations of a file written by ApcosFileWriter. Lines of one material
    /// name are gathered into one material, in the order the names first appear; blank lines are
    /// skipped. A number or time that does not parse throws from the constructor.
    /// </summary>
    public class ApcosFileReader
    {
        private readonly List<MaterialCalibration> _calibrations = new List<MaterialCalibration>();

        public ApcosFileReader(string filePath)
        {
            var materials = new Dictionary<string, MaterialCalibration>();
            foreach (var line in File.ReadAllLines(filePath))
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                var fields = line.Split('\t');
                if (!materials.TryGetValue(fields[0], out var material))
                {
                    material = new MaterialCalibration { Name = fields[0] };
                    materials.Add(fields[0], material);
                    _calibrations.Add(material);
                }

                if (fields.Length >= 6)
                {
                    // Each reading goes on top, as the calibration screen adds them.
                    material.Readings.Insert(0, new MaterialCalibrationReading(
                        DateTime.Parse(fields[1], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                        double.Parse(fields[2], CultureInfo.InvariantCulture), double.Parse(fields[3], CultureInfo.InvariantCulture),
                        double.Parse(fields[4], CultureInfo.InvariantCulture), double.Parse(fields[5], CultureInfo.InvariantCulture)));
                }
            }
        }

        public IEnumerable<MaterialCalibration> Calibrations => _calibrations;
    }
}

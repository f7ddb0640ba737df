using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DalneTec.Devices.System5.Api.DeviceData;

namespace DalneTec.Devices.System5.Api.Settings
{
    /// <summary>
    /// Writes material calibrations as text that ApcosFileReader reads back. The layout is this
    /// project's own: one line per reading, tab separated (material name, time, reference
    /// temperature, detector 1 and detector 2 temperatures, calibration), numbers and times in the
    /// invariant culture; a material without readings gets a line with its name alone.
    /// </summary>
    public static class ApcosFileWriter
    {
        public static void WriteFile(string filePath, List<MaterialCalibration> calibrations)
        {
            var lines = new List<string>();
            foreach (var material in calibrations)
            {
                if (!material.Readings.Any())
                {
                    lines.Add(material.Name);
                }

                // Oldest first, so a file read back and inserted at the top keeps the screen's
                // newest-first order.
                foreach (var reading in material.Readings.Reverse())
                {
                    lines.Add(string.Join("\t", material.Name, reading.Time.ToString("o", CultureInfo.InvariantCulture),
                        reading.ReferenceTemp.ToString(CultureInfo.InvariantCulture), reading.Temp1.ToString(CultureInfo.InvariantCulture),
                        reading.Temp2.ToString(CultureInfo.InvariantCulture), reading.Calibration.ToString(CultureInfo.InvariantCulture)));
                }
            }

            File.WriteAllLines(filePath, lines);
        }
    }
}

using System;
using System.Globalization;
using DalneTec.Common.Enumerations;

namespace DalneTec.Devices.Danu.Api
{
    /// <summary>
    /// Reads the two calibration labels of the camera (RCL,1 and RCL,2). A label is laid out
    /// recipe/min/max/coefficients, e.g. 1/600/2000/x/y/z/h; the temperature range spans the
    /// ranges of both labels, and a label that gives no range is left out of it.
    /// </summary>
    internal class DanuCalibrationDataParser
    {
        public DanuCalibrationDataParser(Cameras cameraType)
        {
            CalibrationLabel1 = string.Empty;
            CalibrationLabel2 = string.Empty;
        }

        public string CalibrationLabel1 { get; private set; }

        public string CalibrationLabel2 { get; private set; }

        public double MinTempC { get; private set; }

        public double MaxTempC { get; private set; }

        public void ReadCalibration(string calibrationLabel1, string calibrationLabel2)
        {
            CalibrationLabel1 = calibrationLabel1;
            CalibrationLabel2 = calibrationLabel2;

            var isFirst = true;
            foreach (var label in new[] { calibrationLabel1, calibrationLabel2 })
            {
                var parts = label.Split('/');
                if (parts.Length < 3 ||
                    !double.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out var minTempC) ||
                    !double.TryParse(parts[2], NumberStyles.Any, CultureInfo.InvariantCulture, out var maxTempC))
                    continue;

                MinTempC = isFirst ? minTempC : Math.Min(MinTempC, minTempC);
                MaxTempC = isFirst ? maxTempC : Math.Max(MaxTempC, maxTempC);
                isFirst = false;
            }
        }
    }
}

using System;
using System.Globalization;
using DalneTec.Common.Enumerations;

namespace DalneTec.Common.TemperatureProcessing
{
    /// <summary>
    /// Reads an Ftie1000 calibration label, the text a label-calibrated NIR camera carries as its
    /// name: recipe/min/max/gain/filter/date/k1/k2, e.g. 1/600/1600/2/0/20240102/0.1/0.01. Min and
    /// max are whole degrees C, the filter is a Ftie1000ScaleShapeFilters number, the date is
    /// yyyyMMdd, and k1, k2 give the field-angle brightness loss 1 + k1 r² + k2 r⁴ at radius r.
    /// </summary>
    public class Ftie1000CalibrationLabelParser
    {
        protected float FieldAngleK1 { get; set; }
        protected float FieldAngleK2 { get; set; }

        public DateTime CalibrationDate { get; protected set; }

        public int[] TemperatureRangeC { get; protected set; } = new int[2];

        public int Gain { get; private set; }

        public Ftie1000ScaleShapeFilters Filter { get; private set; }

        public void ParseCalibrationLabel(string calibrationLabel)
        {
            var fields = calibrationLabel.Split('/');
            TemperatureRangeC = new[] { int.Parse(fields[1]), int.Parse(fields[2]) };
            Gain = int.Parse(fields[3]);
            Filter = (Ftie1000ScaleShapeFilters)int.Parse(fields[4]);
            CalibrationDate = DateTime.ParseExact(fields[5], "yyyyMMdd", CultureInfo.InvariantCulture);
            FieldAngleK1 = float.Parse(fields[6], CultureInfo.InvariantCulture);
            FieldAngleK2 = float.Parse(fields[7], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// One factor per pixel, row by row, that makes up for the brightness lost off axis; r is
        /// the distance from the image centre over the half diagonal, so the centre gets 1.
        /// </summary>
        public float[] CalculateFieldAngleCorrections(int width, int height)
        {
            var factors = new float[width * height];
            var halfDiagonalSquared = ((width - 1) * (width - 1) + (height - 1) * (height - 1)) / 4f;
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    var dx = x - (width - 1) / 2f;
                    var dy = y - (height - 1) / 2f;
                    var r2 = (dx * dx + dy * dy) / halfDiagonalSquared;
                    factors[y * width + x] = 1 + FieldAngleK1 * r2 + FieldAngleK2 * r2 * r2;
                }
            }

            return factors;
        }
    }
}

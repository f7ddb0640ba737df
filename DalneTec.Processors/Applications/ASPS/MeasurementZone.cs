/*
 * Divides a temperature line into one zone by percentage, reduces that zone to a single minimum,
 * mean or maximum value, and keeps the value for display and alarm checks. The constructor copies
 * every field from a ZoneSettings, so a zone never changes after it is built. CalculateTemperature
 * picks a reducer from Function and stores the result in _temperature, which the Temperature and
 * ToString members later report.
 */
using DalneTec.Common.Settings.ASPS;
using System;

namespace DalneTec.Processors.Applications.ASPS
{
    public class MeasurementZone
    {
        public MeasurementZone(ZoneSettings settings)
        {
            Enabled = settings.Enabled;
            From = settings.From;
            To = settings.To;
            Function = settings.Function;
            Alarm = settings.AlarmEnabled;
            TLower = settings.TLower;
            TUpper = settings.TUpper;
            Colour = settings.Colour;
        }

        public bool Enabled { get; }
        public int From { get; }
        public int To { get; }
        public MeasurementType Function { get; }
        public int TLower { get; }
        public int TUpper { get; }
        public System.Windows.Media.Color Colour { get; }

        /// <summary>
        /// Holds the most recent result of CalculateTemperature and stays 0 until the first call.
        /// </summary>
        private float _temperature = 0;
        /// <summary>
        /// Math.Round uses banker's rounding by default, so 23.5 gives 24 but 22.5 gives 22.
        /// </summary>
        public int Temperature => (int)Math.Round(_temperature);
        public bool Alarm { get; }

        /// <summary>
        /// If Function is none of the three handled cases, _temperature keeps its previous value
        /// and that value is returned.
        /// </summary>
        public float CalculateTemperature(float[] line)
        {
            switch (Function)
            {
                case MeasurementType.Minimum:
                    _temperature = CalculateMinimumTemperature(line);
                    break;
                case MeasurementType.Mean:
                    _temperature = CalculateMeanTemperature(line);
                    break;
                case MeasurementType.Maximum:
                    _temperature = CalculateMaximumTemperature(line);
                    break;
            }
            return _temperature;
        }

        private float CalculateMaximumTemperature(float[] line)
        {
            int count = line.Length;
            // From and To are percentages of the line length, e.g. 640 pixels with From 10 and To
            // 50 gives firstPixel 64 and lastPixel 320.
            int firstPixel = (int)Math.Round((count / 100.0) * From);
            int lastPixel = (int)Math.Round((count / 100.0) * To);
            float maxTemperature = line[firstPixel];
            // The range is half-open, so lastPixel itself is never examined; in the example
            // indices 64 to 319 are scanned.
            for (int i = firstPixel; i < lastPixel; i++)
            {
                if (line[i] > maxTemperature) maxTemperature = line[i];
            }
            return maxTemperature;
        }

        private float CalculateMinimumTemperature(float[] line)
        {
            int count = line.Length;
            int firstPixel = (int)Math.Round((count / 100.0) * From);
            int lastPixel = (int)Math.Round((count / 100.0) * To);
            float minTemperature = line[firstPixel];
            for (int i = firstPixel; i < lastPixel; i++)
            {
                if (line[i] < minTemperature) minTemperature = line[i];
            }
            return minTemperature;
        }

        private float CalculateMeanTemperature(float[] line)
        {
            int count = line.Length;
            int firstPixel = (int)Math.Round((count / 100.0) * From);
            int lastPixel = (int)Math.Round((count / 100.0) * To);
            float meanTemperature = 0;
            for (int i = firstPixel; i < lastPixel; i++)
            {
                meanTemperature += line[i];
            }
            // The divisor is the pixel count of the half-open range, matching the number of values
            // summed.
            float num = lastPixel - firstPixel;
            return meanTemperature / num;
        }

        public override string ToString()
        {
            // Reports the unrounded _temperature, unlike the Temperature property.
            return $"{Function} temperature between {From} % and {To} % is {_temperature} °C." +
                $"\nExpected range is {TLower} to {TUpper}";
        }
    }
}

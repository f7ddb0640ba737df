using System;
using System.Threading.Tasks;
using DalneTec.Common.Enumerations;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;

namespace DalneTec.Common.Imaging
{
    /// <summary>
    /// Look-up table from every 16-bit raw value to a temperature in deci-Kelvin, for one
    /// emissivity, background and ambient (camera) temperature.
    /// </summary>
    public class TemperatureLUT
    {
        private const int LutSize = ushort.MaxValue + 1;
        private const double KelvinZeroDeciK = 2731.5;

        public TemperatureLUT(TemperatureCorrection correction, double emissivity, double backgroundTemperatureC,
            BackgroundMode backgroundMode, double ambientTemperatureC)
        {
            Correction = correction;
            InvalidateCacheNow(emissivity, backgroundTemperatureC, backgroundMode, ambientTemperatureC);
        }

        public TemperatureCorrection Correction { get; }

        public ushort[] LUT { get; private set; }

        public void InvalidateCacheNow(double emissivity, double backgroundTemperatureC, BackgroundMode backgroundMode,
            double ambientTemperatureC)
        {
            var backgrounddK = backgroundTemperatureC * 10 + KelvinZeroDeciK;
            var ambientdK = ambientTemperatureC * 10 + KelvinZeroDeciK;
            var lut = new ushort[LutSize];
            for (var raw = 0; raw < LutSize; raw++)
                lut[raw] = Correction.RawToTemperaturedK(raw, emissivity, backgrounddK, backgroundMode, ambientdK, 1.0);
            LUT = lut;
        }

        /// <summary>
        /// Rebuilds the table in the background; LUT keeps the previous table until then.
        /// </summary>
        public void BeginInvalidateCache(double emissivity, double backgroundTemperatureC, BackgroundMode backgroundMode,
            double ambientTemperatureC)
        {
            Task.Run(() => InvalidateCacheNow(emissivity, backgroundTemperatureC, backgroundMode, ambientTemperatureC));
        }

        public void CopyLut(ref ushort[] buffer)
        {
            var lut = LUT;
            if (buffer == null || buffer.Length != lut.Length)
                buffer = new ushort[lut.Length];
            Array.Copy(lut, buffer, lut.Length);
        }

        public ushort GetTemperatureDeciK(int rawValue) => LUT[rawValue];

        public float GetTemperatureC(int rawValue) => TemperatureConverter.ConvertDeciKelvinToCelsius(LUT[rawValue]);

        /// <summary>
        /// The lowest raw value whose temperature is at least the given one; the highest raw value
        /// when none is.
        /// </summary>
        public ushort GetRawFromTemperature(float temperatureC)
        {
            var lut = LUT;
            var deciK = TemperatureConverter.ConvertCelsiusToDeciKelvin(temperatureC);
            int low = 0, high = lut.Length - 1;
            while (low < high)
            {
                var middle = (low + high) / 2;
                if (lut[middle] < deciK)
                    low = middle + 1;
                else
                    high = middle;
            }
            return (ushort)low;
        }
    }
}

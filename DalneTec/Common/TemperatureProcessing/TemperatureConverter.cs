/*
 * Converts temperatures between Celsius, kelvin, Fahrenheit and tenths of a kelvin, each method
 * one arithmetic step; ConvertValue goes from any unit to any other by passing through Celsius.
 */
using System;
using DalneTec.Common.Enumerations;

namespace DalneTec.Common.TemperatureProcessing
{
    /// <summary>
    /// Converts temperatures between units. An offset value is a temperature difference, so only the
    /// scale of the unit applies to it and no zero point is added or taken away.
    /// </summary>
    public static class TemperatureConverter
    {
        private const double KelvinZeroC = 273.15;

        /// <summary>
        /// Rounds to the nearest tenth: 25 °C gives (25 + 273.15) × 10 = 2981.5, which Math.Round
        /// takes to the even 2982.
        /// </summary>
        public static ushort ConvertCelsiusToDeciKelvin(double celsius, bool isOffset = false) =>
            (ushort)Math.Round((isOffset ? celsius : celsius + KelvinZeroC) * 10);

        /// <summary>
        /// The inverse of the above but without rounding: 2982 gives 298.2 − 273.15 ≈ 25.05 °C.
        /// </summary>
        public static float ConvertDeciKelvinToCelsius(double deciKelvin, bool isOffset = false) =>
            (float)(isOffset ? deciKelvin / 10.0 : deciKelvin / 10.0 - KelvinZeroC);

        public static double ConvertCelsiusToKelvin(double celsius, bool isOffset = false) =>
            isOffset ? celsius : celsius + KelvinZeroC;

        public static double ConvertKelvinToCelsius(double kelvin, bool isOffset = false) =>
            isOffset ? kelvin : kelvin - KelvinZeroC;

        public static double ConvertCelsiusToFahrenheit(double celsius, bool isOffset = false) =>
            isOffset ? celsius * 1.8 : celsius * 1.8 + 32;

        public static double ConvertFahrenheitToCelsius(double fahrenheit, bool isOffset = false) =>
            isOffset ? fahrenheit / 1.8 : (fahrenheit - 32) / 1.8;

        public static double ConvertValue(double value, TemperatureUnits sourceUnit, TemperatureUnits targetUnit, bool isOffset = false)
        {
            if (sourceUnit == targetUnit)
                return value;

            // A unit other than F or K is taken as Celsius here and in the next switch, e.g. 212 F
            // becomes (212 − 32) / 1.8 = 100 °C, then 373.15 K; as an offset, 18 F becomes 10 K.
            var celsius = sourceUnit switch
            {
                TemperatureUnits.F => ConvertFahrenheitToCelsius(value, isOffset),
                TemperatureUnits.K => ConvertKelvinToCelsius(value, isOffset),
                _ => value
            };

            return targetUnit switch
            {
                TemperatureUnits.F => ConvertCelsiusToFahrenheit(celsius, isOffset),
                TemperatureUnits.K => ConvertCelsiusToKelvin(celsius, isOffset),
                _ => celsius
            };
        }
    }
}

/*
 * Converts a distance between feet, inches and metres with fixed factors, rounding each converted
 * result to a unit-specific number of decimals and returning the input unchanged when source and
 * target match.
 */
using DalneTec.Common.Enumerations;
using System;

namespace DalneTec.Common
{
    public class DistanceConverter
    {
        public static double ConvertValue(double unconverted, DistanceUnits sourceUnit, DistanceUnits targetUnit)
        {
            // A source unit outside the three listed is treated as metres, and an unlisted target
            // returns the value unconverted.
            switch (sourceUnit)
            {
                case DistanceUnits.Feet:
                    switch (targetUnit)
                    {
                        case DistanceUnits.Metres:
                            // Metre and feet results keep two decimals and inch results one: 10
                            // feet gives 3.048, rounded to 3.05 metres.
                            return Math.Round(unconverted * 0.3048, 2);
                        case DistanceUnits.Inches:
                            return Math.Round(unconverted * 12, 1);
                        case DistanceUnits.Feet:
                            return unconverted;
                    }
                    return unconverted;
                case DistanceUnits.Inches:
                    switch (targetUnit)
                    {
                        case DistanceUnits.Metres:
                            return Math.Round(unconverted * 0.0254, 2);
                        case DistanceUnits.Feet:
                            // Seven inches gives 0.5833, rounded to 0.58 feet.
                            return Math.Round(unconverted / 12, 2);
                        case DistanceUnits.Inches:
                            return unconverted;
                    }
                    return unconverted;

                case DistanceUnits.Metres:
                default:
                    switch (targetUnit)
                    {
                        case DistanceUnits.Inches:
                            // One metre gives 39.37, rounded to 39.4 inches.
                            return Math.Round(unconverted * 39.37, 1);
                        case DistanceUnits.Feet:
                            return Math.Round(unconverted * 3.28084, 2);
                        case DistanceUnits.Metres:
                            return unconverted;
                    }
                    return unconverted;
            }
        }
    }
}

/*
 * Measurement statistics: minimum, mean or maximum.
 */
namespace DalneTec.Common.Settings.ASPS;

public enum MeasurementType
{
    Minimum,
    Mean,
    Maximum
}

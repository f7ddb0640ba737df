/*
 * Three scale shape filter settings, with Standard as 0.
 */
namespace DalneTec.Common.Enumerations;

public enum Ftie1000ScaleShapeFilters
{
    Standard,
    Borescope,
    GreaterThan1pt6
}

/*
 * Temperature units F, C and K, valued 0, 1 and 2.
 */
namespace DalneTec.Common.Enumerations;

public enum TemperatureUnits
{
    F = 0,
    C,
    K
}

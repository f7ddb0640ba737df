/*
 * Barrel distortion settings, with Off as 0, On as 1, and BarrelNeg11 as 2.
 */
namespace DalneTec.Common.Enumerations;

public enum BarrelDistortion
{
    Off = 0,
    On = 1,
    BarrelNeg11 = 2
}

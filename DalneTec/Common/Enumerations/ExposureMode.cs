/*
 * Five exposure modes with distinct values, from Auto as 0 to FixedExposure as 4.
 */
namespace DalneTec.Common.Enumerations;

public enum ExposureMode
{
    Auto,
    Manual,
    AutoExposure,
    AutoExposureManaged,
    FixedExposure
}

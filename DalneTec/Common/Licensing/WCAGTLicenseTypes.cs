/*
 * License types with fixed values: Advanced 7, RealTime 6, Basic 5 and Offline 2.
 */
namespace DalneTec.Common.Licensing;

public enum WCAGTLicenseTypes : uint
{
    Basic = 5,
    Advanced = 0x7,
    RealTime = 6,
    Offline = 2
}

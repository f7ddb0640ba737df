/*
 * License types with the same values as WCAGTLicenseTypes: Basic 5, Advanced 7, RealTime 6 and
 * Offline 2.
 */
namespace DalneTec.Common.Licensing;

public enum WCALicenseTypes : uint
{
    Basic = 5,
    Advanced = 7,
    RealTime = 6,
    Offline = 2
}

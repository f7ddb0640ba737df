/*
 * Security levels 0 to 2: none, signing, or signing and encryption.
 */
namespace DalneTec.Common.Enumerations;

public enum SecurityLevel
{
    None = 0,
    Sign = 1,
    SignAndEncrypt = 2
}

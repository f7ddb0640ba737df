/*
 * Address modes with fixed values 0 to 2; Fixed is the default.
 */
namespace DalneTec.DALTATO.Common
{
    public enum IPMode
    {
        Fixed = 0,
        DHCP = 1,
        Auto = 2
    }
}

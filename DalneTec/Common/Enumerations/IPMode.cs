/*
 * Nine IP addressing modes, from Fixed as 0 to V4 as 8.
 */
namespace DalneTec.Common.Enumerations;

public enum IPMode
{
    Fixed,
    DHCP,
    Auto,
    AutoIP,
    DHCPAutoIP,
    Static,
    StaticIP,
    Manual,
    V4
}

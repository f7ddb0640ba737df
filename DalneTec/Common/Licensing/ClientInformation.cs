/*
 * Two client identifiers, valued 0 and 1.
 */
namespace DalneTec.Common.Licensing;

public enum ClientInformation
{
    Land,
    Garsatec
}

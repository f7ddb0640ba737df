/*
 * Selects whether displayed times are file times or real times.
 */
namespace DalneTec.Common.Enumerations;

public enum DisplayTime
{
    File,
    Real
}

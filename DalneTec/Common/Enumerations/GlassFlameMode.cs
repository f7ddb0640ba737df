/*
 * Glass flame modes: Alternating is 0 and Continuous is 1.
 */
namespace DalneTec.Common.Enumerations;

public enum GlassFlameMode
{
    Alternating = 0,
    Continuous = 1
}

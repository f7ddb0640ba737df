/*
 * Glass flame direction: None as 0, then Left and Right.
 */
namespace DalneTec.Common.Enumerations;

public enum GlassFlameDirection
{
    None,
    Left,
    Right,
}

/*
 * Glass flame filter modes, set explicitly: Pixel as 0 and Frame as 1.
 */
namespace DalneTec.Common.Enumerations;

public enum GlassFlameFilterMode
{
    Pixel = 0,
    Frame = 1,
}

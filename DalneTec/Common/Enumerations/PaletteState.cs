/*
 * Palette modes: manual (0), single auto (1) and continuous auto (2).
 */
namespace DalneTec.Common.Enumerations;

public enum PaletteState
{
    Manual = 0,
    SingleAuto = 1,
    ContinousAuto = 2,
}

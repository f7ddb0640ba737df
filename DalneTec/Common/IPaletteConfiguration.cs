/*
 * Contract supplying palette settings, rotation and flip information, and a display scale factor.
 */
using DalneTec.Common.Settings;

namespace DalneTec.Common
{
    public interface IPaletteConfiguration
    {
        PaletteSettings GetPaletteSettings();
        RotationAndFlipInfo GetRotationAndFlipInformation();
        float GetDisplayScale();
    }
}

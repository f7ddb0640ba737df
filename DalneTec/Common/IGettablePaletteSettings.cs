/*
 * Contract for objects that return a PaletteSettings instance on request.
 */
using DalneTec.Common.Settings;

namespace DalneTec.Common
{
    public interface IGettablePaletteSettings
    {
        PaletteSettings GetPaletteSettings();
    }
}

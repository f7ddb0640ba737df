/*
 * Palette settings for a camera: a selected palette number, its min and max range, and an invert
 * flag.
 */
namespace DalneTec.Online.Api.Models
{
    public class PaletteInformation
    {
        public int SelectedPalette { get; set; }
        public int PaletteRangeMin { get; set; }
        public int PaletteRangeMax { get; set; }
        public bool IsPaletteInverted { get; set; }
    }
}

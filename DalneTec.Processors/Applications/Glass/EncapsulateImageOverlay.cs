/*
 * Plain holder that bundles an image frame with a byte segment map, the map's width and height, a
 * view character and a palette choice.
 */
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings;

namespace DalneTec.Processors.Applications.Glass
{
    public class EncapsulateImageOverlay
    {
        public ImageFrame ImageFrame { get; set; }
        public byte[] SegmentMap { get; set; }
        public int SegmentWidth { get; set; }
        public int SegmentHeight { get; set; }
        public char View { get; set; }
        public PaletteSettings SelectedPalette { get; set; }
    }
}

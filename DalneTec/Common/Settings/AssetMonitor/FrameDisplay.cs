/*
 * Holds the display state of an archived frame as plain settable values: rotation, translation,
 * flips, a zoom factor with its window, and a palette index with its range and inversion. Either
 * constructor may be used, and nothing checks the values or ties them together.
 */
namespace DalneTec.Common.Settings.AssetMonitor;

/// <summary>
/// How an archived frame was shown: rotation, flips, zoom and palette.
/// </summary>
public class FrameDisplay
{
    /// <summary>
    /// Every value starts at zero or false until it is set.
    /// </summary>
    public FrameDisplay()
    {
    }

    /// <summary>
    /// Copies each argument into the property of the same name; no value is checked or clamped.
    /// </summary>
    public FrameDisplay(double imageRotation, int imageTransformX, int imageTransformY, bool isXFlipped, bool isYFlipped,
        float zoomValue, int zoomX, int zoomY, double zoomWidth, double zoomHeight, int palette, int paletteMin,
        int paletteMax, bool isPaletteInverted)
    {
        ImageRotation = imageRotation;
        ImageTransformX = imageTransformX;
        ImageTransformY = imageTransformY;
        IsXFlipped = isXFlipped;
        IsYFlipped = isYFlipped;
        ZoomValue = zoomValue;
        ZoomX = zoomX;
        ZoomY = zoomY;
        ZoomWidth = zoomWidth;
        ZoomHeight = zoomHeight;
        Palette = palette;
        PaletteMin = paletteMin;
        PaletteMax = paletteMax;
        IsPaletteInverted = isPaletteInverted;
    }

    public double ImageRotation { get; set; }
    public int ImageTransformX { get; set; }
    public int ImageTransformY { get; set; }
    public bool IsXFlipped { get; set; }
    public bool IsYFlipped { get; set; }
    public float ZoomValue { get; set; }
    public int ZoomX { get; set; }
    public int ZoomY { get; set; }
    public double ZoomWidth { get; set; }
    public double ZoomHeight { get; set; }
    public int Palette { get; set; }
    public int PaletteMin { get; set; }
    public int PaletteMax { get; set; }
    public bool IsPaletteInverted { get; set; }
}

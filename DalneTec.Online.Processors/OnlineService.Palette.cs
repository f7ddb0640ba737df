/*
 * Colours online-service frames by looking up each pixel's deci-Kelvin value in a full lookup
 * table, so the work per pixel is a single array read. The cache holds the settings last applied,
 * the base palette, the lookup table and the deci-Kelvin range the table was built for. Comparing
 * these with the incoming settings decides what must be rebuilt before the pixel loop runs.
 */
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Devices.Api.Level2;

namespace DalneTec.Online.Processors;

public partial class OnlineService
{
    /// <summary>
    /// Colours the camera's current frame into its BmpData. The base palette is rebuilt when the
    /// palette, its inversion or split levels change, the lookup table when the range changes too
    /// or an isotherm band is on; continuous auto takes the range of the frame.
    /// </summary>
    private unsafe void ApplyColorPalette(VideoProcessingCache cache, PaletteSettings paletteSettings)
    {
        var frame = cache.CurrentFrame;
        var applied = cache.PaletteSettings;
        var isAuto = paletteSettings.PaletteState == PaletteState.ContinousAuto;
        // In continuous auto mode, the frame metadata's range is cast to whole degrees and stored
        // in the applied settings, which are then passed to GeneratePaletteLUT.
        applied.PaletteRangeMinC = isAuto ? (int)frame.MetaData.AutoPaletteMinC : paletteSettings.PaletteRangeMinC;
        applied.PaletteRangeMaxC = isAuto ? (int)frame.MetaData.AutoPaletteMaxC : paletteSettings.PaletteRangeMaxC;
        var palMin = TemperatureConverter.ConvertCelsiusToDeciKelvin(applied.PaletteRangeMinC);
        var palMax = TemperatureConverter.ConvertCelsiusToDeciKelvin(applied.PaletteRangeMaxC);

        var paletteChanged = cache.BasePalette == null || applied.SelectedPalette != paletteSettings.SelectedPalette
            || applied.IsPaletteInverted != paletteSettings.IsPaletteInverted || applied.SplitTopLevel != paletteSettings.SplitTopLevel
            || applied.SplitMidLevel != paletteSettings.SplitMidLevel;
        if (paletteChanged)
        {
            applied.SelectedPalette = paletteSettings.SelectedPalette;
            applied.IsPaletteInverted = paletteSettings.IsPaletteInverted;
            applied.SplitTopLevel = paletteSettings.SplitTopLevel;
            applied.SplitMidLevel = paletteSettings.SplitMidLevel;
            cache.BasePalette = ColorTable.CreatePalette(applied.SelectedPalette, applied.IsPaletteInverted, applied.SplitTopLevel, applied.SplitMidLevel);
        }

        var isotherms = new[] { paletteSettings.IsothermColor1, paletteSettings.IsothermColor2, paletteSettings.IsothermColor3,
            paletteSettings.IsothermColor4, paletteSettings.IsothermColor5 }.Where(x => x is { IsEnabled: true }).ToList();
        var fullPalette = cache.FullPalette;
        // While any isotherm is enabled, the table is rebuilt on every frame. Each enabled band is
        // then applied to it in order, starting with isotherm 1.
        if (paletteChanged || palMin != cache.CalcPalMin || palMax != cache.CalcPalMax || isotherms.Count > 0)
        {
            // fullPalette is passed by ref, so the call can replace the array. The pixel loop
            // reads this local, not cache.FullPalette.
            _imageHelper.GeneratePaletteLUT(ref fullPalette, applied, cache.BasePalette);
            foreach (var isotherm in isotherms)
            {
                ApplyIsothermRange(isotherm, fullPalette);
            }
            cache.CalcPalMin = palMin;
            cache.CalcPalMax = palMax;
        }

        // The area is capped at the length of the value array. For example, 640 x 480 metadata
        // with 300000 values colours only the first 300000 pixels.
        var frameArea = Math.Min(frame.MetaData.FrameWidth * frame.MetaData.FrameHeight, frame.FrameData.DeciKValues.Length);
        fixed (byte* bmpPtr = cache.BmpData)
        fixed (ushort* deciKPtr = frame.FrameData.DeciKValues)
        fixed (int* palettePtr = fullPalette)
        {
            var pixelPtr = (int*)bmpPtr;
            for (var i = 0; i < frameArea; i++)
            {
                // Each deci-Kelvin value indexes the table directly with no bounds check, so the
                // table needs an entry for every value that can occur. BmpData takes one 32-bit
                // int per pixel.
                pixelPtr[i] = palettePtr[deciKPtr[i]];
            }
        }
    }
}

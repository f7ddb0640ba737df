using System.Runtime.InteropServices;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.TemperatureProcessing;

namespace DalneTec.UI.Wpf.ViewModels
{
    public partial class VideoControlExport
    {
        /// <summary>
        /// Colours each pixel of the frame with the palette over its range (the frame's own auto
        /// range in continuous auto mode), as 32-bit BGRA into frameData, as the live display does.
        /// </summary>
        private static void ApplyColorPalette(byte[] frameData, ImageFrame frame, PaletteControlViewModel paletteControl)
        {
            var paletteMin = paletteControl.PaletteRangeMin;
            var paletteMax = paletteControl.PaletteRangeMax;
            if (paletteControl.PaletteState == PaletteState.ContinousAuto)
            {
                paletteMin = (int)frame.MetaData.AutoPaletteMinC;
                paletteMax = (int)frame.MetaData.AutoPaletteMaxC;
            }

            var palette = paletteControl.GetFramePalette(TemperatureConverter.ConvertCelsiusToDeciKelvin(paletteMin, frame.IsRelativeValues),
                                                         TemperatureConverter.ConvertCelsiusToDeciKelvin(paletteMax, frame.IsRelativeValues));
            var pixels = MemoryMarshal.Cast<byte, int>(frameData.AsSpan());
            var values = frame.FrameData.DeciKValues;
            for (var i = 0; i < pixels.Length && i < values.Length; i++)
            {
                pixels[i] = palette[values[i]];
            }
        }
    }
}

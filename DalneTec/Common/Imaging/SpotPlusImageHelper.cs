using System.Drawing;
using System.IO;

namespace DalneTec.Common.Imaging
{
    /// <summary>
    /// Builds the image saved for a spot thermometer with a camera: its picture with the time, the
    /// temperature and, where the device gives them, the signal and emissivity outputs written on it.
    /// </summary>
    public class SpotPlusImageHelper
    {
        public Bitmap GenerateSpotPlusCompositeImage(byte[] imageData, DateTime time, double temperatureC, int signalPc,
            double emissivity1, double emissivity2, bool showSignal, bool showEmissivity)
        {
            if (imageData == null || imageData.Length == 0)
                return null;

            // GDI+ reads the stream for as long as the bitmap lives, so it stays open.
            var image = new Bitmap(new MemoryStream(imageData));

            var lines = new List<string> { time.ToString("yyyy-MM-dd HH:mm:ss"), $"{temperatureC:F1} °C" };
            if (showSignal)
                lines.Add($"Signal {signalPc} %");
            if (showEmissivity)
                lines.Add($"Emissivity {emissivity1:F2} / {emissivity2:F2}");

            using (var graphics = Graphics.FromImage(image))
            using (var font = new Font(FontFamily.GenericSansSerif, 10))
            {
                graphics.DrawString(string.Join(Environment.NewLine, lines), font, Brushes.White, 4, 4);
            }
            return image;
        }
    }
}

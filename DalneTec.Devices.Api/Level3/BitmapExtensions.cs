using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DalneTec.Devices.Api.Level3
{
    public static class BitmapExtensions
    {
        /// <summary>
        /// Copies a 32 bit premultiplied BGRA bitmap (Pbgra32) into a GDI+ bitmap of the same layout.
        /// </summary>
        public static Bitmap ToBitmap(this BitmapSource source)
        {
            var bitmap = new Bitmap(source.PixelWidth, source.PixelHeight, PixelFormat.Format32bppPArgb);
            var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            source.CopyPixels(Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride);
            bitmap.UnlockBits(data);
            return bitmap;
        }
    }
}

/*
 * Turns an image frame's raw 16-bit values into a small PNG thumbnail. Each raw value is mapped
 * through a palette to a 32-bit pixel, and the pixel array is pinned and copied into a WPF bitmap
 * by WriteBitmapPixels. That bitmap is converted to a System.Drawing image, scaled to 100 pixels
 * wide with its aspect ratio kept, and encoded as PNG bytes.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using DalneTec.Common;
using DalneTec.Common.Imaging;
using DalneTec.Devices.Api.Level2;
using DalneTec.Devices.Api.Level3;

namespace DalneTec.Devices.Api
{
    public class DevicesHelper
    {
        #region Class helpers methods

        public static byte[] BuildThumbnailImage(ImageFrame frame)
        {
            ushort[] rawValues = frame.FrameData.RawValues;
            // The palette is indexed directly by raw value, so it must reach at least the frame's
            // maximum value.
            int[] numArray = ColorTable.CreateThumbnailPalette(1, rawValues.Min(), rawValues.Max());
            int[] pixels = new int[rawValues.Length];
            for (int index = 0; index < rawValues.Length; ++index)
                pixels[index] = numArray[(int)rawValues[index]];
            WriteableBitmap bitmap = new WriteableBitmap(frame.MetaData.FrameWidth, frame.MetaData.FrameHeight, 96.0, 96.0, System.Windows.Media.PixelFormats.Pbgra32, null);
            // Pinning fixes the array's address for WritePixels.
            GCHandle gcHandle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            DevicesHelper.WriteBitmapPixels(bitmap, gcHandle);
            gcHandle.Free();
            using (Bitmap bitmap1 = bitmap.ToBitmap())
            {
                // A 640x480 frame gives a factor of 6.4, so the thumbnail is 100x75.
                float pixelSizingFactor = (float)frame.MetaData.FrameWidth / 100f;
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (Image thumbnailImage = bitmap1.GetThumbnailImage(100, (int)(frame.MetaData.FrameHeight / pixelSizingFactor), null, nint.Zero))
                    {
                        thumbnailImage.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                        return memoryStream.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Updates the whole bitmap with pixels from buffer.
        /// </summary>
        /// <param name="bitmap">target object</param>
        /// <param name="imgHandle">pinned array with pixels</param>
        public static void WriteBitmapPixels(WriteableBitmap bitmap, GCHandle imgHandle)
        {
            Int32Rect rect = new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight);
            bitmap.Lock();
            // Pbgra32 uses 4 bytes per pixel, so the pixel array must hold at least width times
            // height ints.
            bitmap.WritePixels(rect, imgHandle.AddrOfPinnedObject(), bitmap.PixelWidth * bitmap.PixelHeight * 4, bitmap.PixelWidth * 4);
            bitmap.AddDirtyRect(rect);
            bitmap.Unlock();
        }

        #endregion
    }
}

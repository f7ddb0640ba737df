/*
 * Renders an ImageFrame into a bitmap with ROI overlays, ROI labels and a palette bar, then writes
 * it to disk as PNG, BMP or JPEG. SaveThermalImage checks its inputs, maps the rotation angle to a
 * rotation value and builds ImageGenerationSettings for ImageHelper.GetThermalBitmap. It saves the
 * resulting bitmap and disposes it in a finally block. Any failure after the argument checks is
 * logged and rethrown.
 */
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.Enums;
using System;
using System.Runtime;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Drawing;
using DalneTec.Common;
using DalneTec.Common.Imaging;

namespace DalneTec.UI.Wpf
{
    class ExportThermalImage
    {
        public static void SaveThermalImage(
            string imageSaveFilePath,
            FrameImageFormat imageFormat,
            ImageFrame currentFrame,
            PaletteSettings paletteSettings,
            DeviceConfiguration deviceConfiguration,
            double imageRotation,
            float displayScale)
        {
            if (currentFrame == null)
                throw new ArgumentNullException(nameof(currentFrame));

            ArgumentNullException.ThrowIfNull(currentFrame.FrameData);

            ArgumentException.ThrowIfNullOrEmpty(imageSaveFilePath);

            // Argument errors above escape without being logged. Rotation is matched by exact
            // value: 90, 180 and 270 map to their rotations, and anything else, such as -90 or
            // 450, gives Rotate0.
            try
            {
                // Get the image's final rotation.
                DalneTec.Common.Enumerations.ImageRotation rotation = imageRotation switch
                {
                    90 => DalneTec.Common.Enumerations.ImageRotation.Rotate90,
                    180 => DalneTec.Common.Enumerations.ImageRotation.Rotate180,
                    270 => DalneTec.Common.Enumerations.ImageRotation.Rotate270,
                    _ => DalneTec.Common.Enumerations.ImageRotation.Rotate0
                };

                // Exported images draw ROIs with labels and the palette bar, without min or max
                // markers, and uncropped. A null deviceConfiguration leaves RoiConfiguration null.
                var imageGenerationSettings = new ImageHelper.ImageGenerationSettings()
                {
                    PaletteSettings = paletteSettings,
                    RoiConfiguration = deviceConfiguration?.RoiConfiguration,
                    DrawRois = true,
                    DrawPaletteBar = true,
                    DrawMinMarker = false,
                    DrawMaxMarker = false,
                    DrawRoiLabel = true,
                    Rotation = rotation,
                    IsImageCropped = false,
                    DisplayScale = displayScale
                };

                // Combine the thermal image with its measurement ROIs.
                ImageHelper imageHelper = new();
                // Starts null and is passed by ref so GetThermalBitmap can supply it; declaring it
                // outside the inner try lets the finally block dispose whatever was produced.
                Bitmap bitmap = null;

                try
                {
                    imageHelper.GetThermalBitmap(ref bitmap, imageGenerationSettings, currentFrame);

                    // If no bitmap was produced, nothing is written and no error is raised.
                    if(bitmap is not null)
                    {
                        // Unrecognised format values fall back to PNG, so a path ending in another
                        // extension can still receive PNG content.
                        var format = imageFormat switch
                        {
                            FrameImageFormat.PNG => System.Drawing.Imaging.ImageFormat.Png,
                            FrameImageFormat.BMP => System.Drawing.Imaging.ImageFormat.Bmp,
                            FrameImageFormat.JPEG => System.Drawing.Imaging.ImageFormat.Jpeg,
                            _ => System.Drawing.Imaging.ImageFormat.Png,
                        };

                        // Save the thermal image to a file with specified format.
                        bitmap.Save(imageSaveFilePath, format);
                    }
                }
                finally
                {
                    bitmap?.Dispose();
                }
            }
            catch(Exception ex)
            {
                // The failure is logged with the method name, then rethrown with its original
                // stack trace so callers still see it.
                ErrorLogService.Error(typeof(ExportThermalImage), "Error saving thermal image with ROIs", ex, nameof(SaveThermalImage));
                throw;
            }
        }

    }
}

using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Recording;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api.Level2;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Enums;
using DalneTec.UI.Wpf.ViewModels;
using System;
using System.IO;

namespace DalneTec.UI.Wpf.Services.Export
{
    /// <summary>
    /// Service for exporting playback frames to various file formats.
    /// </summary>
    public class PlaybackFrameExportService
    {
        /// <summary>
        /// Saves a frame to a CSV file with calibration data and temperature matrix.
        /// </summary>
        /// <param name="fileName">The target CSV file path.</param>
        /// <param name="frame">The frame to export.</param>
        /// <param name="cameraSettings">Camera configuration settings.</param>
        /// <param name="deviceConfiguration">Device configuration including ROIs.</param>
        /// <param name="calibrationLabel1">Primary calibration label.</param>
        /// <param name="calibrationLabel2">Secondary calibration label.</param>
        /// <param name="cameraType">Type of camera used.</param>
        /// <exception cref="ArgumentNullException">Thrown when required parameters are null or empty.</exception>
        /// <exception cref="IOException">Thrown when file writing fails.</exception>
        public static void SaveFrameAsCsv(string fileName,
                                                 ImageFrame frame,
                                                 CameraSettings cameraSettings,
                                                 DeviceConfiguration deviceConfiguration,
                                                 string calibrationLabel1,
                                                 string calibrationLabel2,
                                                 Cameras cameraType)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException(nameof(fileName), "File name cannot be null or empty");
            }

            if (frame == null)
            {
                throw new ArgumentNullException(nameof(frame), "Frame cannot be null");
            }

            // The CSV export needs frame metadata, so its absence is reported here before any file
            // is touched.
            if (frame.MetaData == null)
            {
                throw new ArgumentNullException(nameof(frame.MetaData), "Frame metadata cannot be null");
            }

            try
            {
                VideoControlExport.SaveCSVFrame(fileName,
                                         frame,
                                         cameraSettings,
                                         deviceConfiguration,
                                         calibrationLabel1,
                                         calibrationLabel2,
                                         cameraType);
            }
            catch (IOException ex)
            {
                ErrorLogService.Error(typeof(PlaybackFrameExportService),
                                     $"I/O error while exporting CSV frame to '{fileName}'",
                                     ex,
                                     "SaveFrameAsCsv");
                // The exception is rethrown after logging so callers can still report the failure
                // to the user.
                throw;
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(typeof(PlaybackFrameExportService),
                                     $"Error while exporting CSV frame to '{fileName}'",
                                     ex,
                                     "SaveFrameAsCsv");
                throw;
            }
        }

        /// <summary>
        /// Saves a frame as a thermal image in the specified format (PNG, JPEG, BMP, or TIFF).
        /// </summary>
        /// <param name="fileName">The target image file path.</param>
        /// <param name="format">The image format to save as.</param>
        /// <param name="frame">The frame to export.</param>
        /// <param name="paletteSettings">Color palette configuration.</param>
        /// <param name="deviceConfiguration">Device configuration including ROIs.</param>
        /// <exception cref="ArgumentNullException">Thrown when required parameters are null or empty.</exception>
        /// <exception cref="IOException">Thrown when file writing fails.</exception>
        public static void SaveFrameAsImage(string fileName,
                                                   FrameImageFormat format,
                                                   ImageFrame frame,
                                                   PaletteSettings paletteSettings,
                                                   DeviceConfiguration deviceConfiguration = null)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException(nameof(fileName), "File name cannot be null or empty");
            }

            if (frame == null)
            {
                throw new ArgumentNullException(nameof(frame), "Frame cannot be null");
            }

            if (paletteSettings == null)
            {
                throw new ArgumentNullException(nameof(paletteSettings), "Palette settings cannot be null");
            }

            try
            {
                // deviceConfiguration may be null. It is passed on unchanged to the image
                // exporter.
                ExportThermalImage.SaveThermalImage(fileName, format, frame, paletteSettings, deviceConfiguration, 0, 1);
            }
            catch (IOException ex)
            {
                ErrorLogService.Error(typeof(PlaybackFrameExportService),
                                     $"I/O error while exporting thermal image to '{fileName}'",
                                     ex,
                                     "SaveFrameAsImage");
                throw;
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(typeof(PlaybackFrameExportService),
                                     $"Error while exporting thermal image to '{fileName}'",
                                     ex,
                                     "SaveFrameAsImage");
                throw;
            }
        }

        /// <summary>
        /// Saves a frame as an IMGX file with updated playback settings.
        /// </summary>
        /// <param name="fileName">The target IMGX file path.</param>
        /// <param name="frame">The frame to export.</param>
        /// <param name="sourceFileReader">Source file reader containing original metadata.</param>
        /// <param name="playbackSettings">Playback configuration settings.</param>
        /// <param name="deviceConfiguration">Device configuration including ROIs.</param>
        /// <exception cref="ArgumentNullException">Thrown when required parameters are null or empty.</exception>
        /// <exception cref="IOException">Thrown when file writing fails.</exception>
        public static void SaveFrameAsImgx(string fileName,
                                                  ImageFrame frame,
                                                  IImageFileReader sourceFileReader,
                                                  PlaybackSettings playbackSettings,
                                                  DeviceConfiguration deviceConfiguration)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException(nameof(fileName), "File name cannot be null or empty");
            }

            if (frame == null)
            {
                throw new ArgumentNullException(nameof(frame), "Frame cannot be null");
            }

            // The reader and its header are checked together, because the header supplies size and
            // calibration fields for the new file.
            if (sourceFileReader?.Header == null)
            {
                throw new ArgumentNullException(nameof(sourceFileReader), "Source file reader and header cannot be null");
            }

            if (playbackSettings == null)
            {
                throw new ArgumentNullException(nameof(playbackSettings), "Playback settings cannot be null");
            }

            try
            {
                // Ensure file has correct extension
                if (!Path.HasExtension(fileName))
                {
                    // The extension is added only when there is none. A name with another
                    // extension such as ".dat" is kept as given.
                    fileName += ".imgx";
                }

                // The header is built before the writer opens because OpenWrite takes it up front.
                // Frame size, calibration labels and timestamp come from the source, but the data
                // type comes from the exported frame.
                var imageFileHeader = BuildImageFileHeader(sourceFileReader.Header, frame, playbackSettings);

                using (var fileWriter = ImageFileFactory.OpenWrite(fileName, imageFileHeader))
                {
                    // Sync ROIs from device to source metadata before writing
                    if (sourceFileReader.MetaData?.DeviceConfiguration != null && deviceConfiguration != null)
                    {
                        sourceFileReader.MetaData.DeviceConfiguration.RoiConfiguration?.ImportRois(deviceConfiguration.RoiConfiguration);
                    }

                    // Create fresh metadata to avoid carrying through any internal references from source file
                    fileWriter.MetaData = new ImageFileMetaData(
                        sourceFileReader.MetaData?.DeviceConfiguration ?? deviceConfiguration,
                        sourceFileReader.MetaData?.PaletteSettings,
                        new ApplicationMetaData());

                    // The frame is written while the writer is open. Disposing the writer at the
                    // end of the using block finishes the file.
                    fileWriter.WriteFrame(frame);
                }
            }
            catch (IOException ex)
            {
                ErrorLogService.Error(typeof(PlaybackFrameExportService),
                                     $"I/O error while exporting IMGX file to '{fileName}'",
                                     ex,
                                     "SaveFrameAsImgx");
                throw;
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(typeof(PlaybackFrameExportService),
                                     $"Error while exporting IMGX file to '{fileName}'",
                                     ex,
                                     "SaveFrameAsImgx");
                throw;
            }
        }

        /// <summary>
        /// Builds an ImageFileHeader from the source header, updating  mutable properties with current values.
        /// </summary>
        /// <param name="sourceHeader">The original image file header.</param>
        /// <param name="frame">The current frame being exported.</param>
        /// <param name="playbackSettings">The current playback settings.</param>
        /// <returns>A new ImageFileHeader with updated frame data and playback settings.</returns>
        private static ImageFileHeader BuildImageFileHeader(ImageFileHeader sourceHeader,
                                                           ImageFrame frame,
                                                           PlaybackSettings playbackSettings)
        {
            ArgumentNullException.ThrowIfNull(sourceHeader, nameof(sourceHeader));
            ArgumentNullException.ThrowIfNull(frame, nameof(frame));
            ArgumentNullException.ThrowIfNull(playbackSettings, nameof(playbackSettings));

            // The frame null check is repeated after ThrowIfNull because the header needs
            // MetaData.FrameDataType.
            if (frame?.MetaData == null)
            {
                throw new ArgumentNullException(nameof(frame), "Frame metadata is required for header building");
            }

            // Use custom frame rate from playback settings if available, otherwise use source frame rate
            double frameRate = playbackSettings.AdjustFrameRate ? playbackSettings.FrameRate : sourceHeader.FrameRate;

            return new ImageFileHeader(
                sourceHeader.ProductCode,
                sourceHeader.CameraType,
                frame.MetaData.FrameDataType,
                sourceHeader.ImageWidth,
                sourceHeader.ImageHeight,
                sourceHeader.WindowTransmission,
                frameRate,
                sourceHeader.CalLabel1,
                sourceHeader.CalLabel2,
                sourceHeader.DateTimeTicks,
                sourceHeader.OnCameraEmissivity,
                sourceHeader.OnCameraBgMode,
                sourceHeader.OnCameraBgTempC,
                sourceHeader.TimeZoneOffSet);
        }
    }
}

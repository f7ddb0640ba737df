/*
 * Exports thermal recordings and single frames to other formats: a video through an ffmpeg
 * process, a straight copy of the open recording file, a CSV grid of per-pixel temperatures, or a
 * JPEG/PNG/BMP image. The video and CSV paths run frames through the same steps: a temperature
 * correction built from the camera type and calibration labels, a per-frame TemperatureLUT, then
 * FrameProcessPipeline.ProcessImage. The video path then colours each frame with a palette and
 * streams raw BGRA bytes to the encoder. All members are static and share no state, and progress
 * or errors are reported to the caller's reporter or to ErrorLogService.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Recording;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.Processors;
using DalneTec.UI.Wpf.Converters;
using DalneTec.UI.Wpf.Enums;

namespace DalneTec.UI.Wpf.ViewModels
{
    public partial class VideoControlExport
    {
        /// <summary>
        /// Encodes frames erfxMinRange (inclusive) to erfxMaxRange (exclusive) of the recording at
        /// currentOpenFilePath into filePath. A max of 0 means the whole file. Cancellation
        /// surfaces as OperationCanceledException, while other failures inside the encoding loop
        /// are logged and swallowed, and progress still ends at 100.
        /// </summary>
        public static void ExportToVideoFormat(string filePath, ProgressReporter progressReporter, VideoFormat videoFormat, PaletteSettings paletteSettings, CameraSettings cameraSettings,
            DeviceConfiguration deviceConfiguration, string currentOpenFilePath, CancellationToken cancellationToken, int erfxMinRange = 0, int erfxMaxRange = 0)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                cancellationToken.ThrowIfCancellationRequested();
            }
            progressReporter.Progress = 10;
            if (cancellationToken.IsCancellationRequested)
            {
                cancellationToken.ThrowIfCancellationRequested();
            }
            var frameProcessPipeline = new FrameProcessPipeline();

            IImageFileReader imageFileReader = ImageFileFactory.OpenRead(currentOpenFilePath);
            TemperatureCorrection temperatureCorrect = TemperatureCorrectionFactory.GetTemperatureCorrectionInstance(imageFileReader.Header.CameraType,
                imageFileReader.Header.CalLabel1, imageFileReader.Header.CalLabel2, (int)imageFileReader.Header.ImageWidth, (int)imageFileReader.Header.ImageHeight);
            // The header's window transmission is scaled by 1/1000, so a stored 950 becomes 0.95.
            temperatureCorrect.SetRawInputModifiers(1, imageFileReader.Header.WindowTransmission / 1000.0, false, 0);

            int height = imageFileReader.Header.ImageHeight;
            int width = imageFileReader.Header.ImageWidth;

            if (imageFileReader != null)
            {
                int frameCount;
                // A zero upper bound selects every frame and resets the lower bound, so a stray
                // min with max 0 is ignored.
                if (erfxMaxRange == 0)
                {
                    erfxMinRange = 0;
                    frameCount = imageFileReader.FrameCount;
                    erfxMaxRange = imageFileReader.FrameCount;
                }
                else
                {
                    // A sub-range such as 100 to 250 gives 150 frames.
                    frameCount = erfxMaxRange - erfxMinRange;
                }
                
                if (frameCount > 0)
                {
                    // One buffer, 4 bytes per pixel, is reused for every frame. For example,
                    // 640x480 needs 1,228,800 bytes, and each write sends the whole buffer.
                    byte[] frameData = new byte[width * height * 4];//Bgra  32 bit

                    // The view model starts from default settings and then takes the caller's
                    // palette, so the caller's object is not handed to it directly.
                    using (var paletteControl = new PaletteControlViewModel(new PaletteSettings()))
                    {
                        paletteControl.ImportPaletteSettings(paletteSettings);             

                        // The encoder is sized from the recording's frame rate and dimensions,
                        // which must match the frame buffer written below.
                        using (FfmpegWrapper wrapper = FfmpegWrapper.CreateFile(imageFileReader.Header.FrameRate, width, height, videoFormat, filePath))
                        {
                            wrapper.StartProcess();

                            try
                            {
                                ImageFrame frame = new ImageFrame();
                                TemperatureLUT frameLut;
                                for (int i = erfxMinRange; i < erfxMaxRange; i++)
                                {
                                    cancellationToken.ThrowIfCancellationRequested();
                                    // The same ImageFrame is refilled for each index rather than
                                    // allocated per frame.
                                    imageFileReader.ReadFrame(i, ref frame);
                                    // A new LUT is built per frame because emissivity, background
                                    // temperature and ambient come from that frame's metadata and
                                    // can change during the recording.
                                    frameLut = new TemperatureLUT(temperatureCorrect, frame.MetaData.Emissivity,
                                        frame.MetaData.BgTempC, BackgroundMode.Ambient, frame.AmbientC);
                                    frameProcessPipeline.FrameLUT = frameLut;
                                    frameProcessPipeline.ProcessImage(frame, deviceConfiguration, cameraSettings, deviceConfiguration?.RoiConfiguration);
                                    frame.MetaData.FrameLUT = frameLut;
                                    ApplyColorPalette(frameData, frame, paletteControl);
                                    // If the ffmpeg process has already ended, the loop stops
                                    // rather than writing to a closed pipe.
                                    if (wrapper.HasProcessExited)
                                    {
                                        break;
                                    }
                                    wrapper.WriteToStream(frameData, 0, frameData.Length);
                                    // Integer arithmetic scales frames onto 0–95, leaving the
                                    // final 5 for the finish. For a full 200-frame export, i = 50
                                    // gives 23.
                                    progressReporter.Progress = (i * 95) / frameCount;
                                }
                                if (!wrapper.HasProcessExited)
                                {
                                    // Closing the input lets the encoder finish the file. The loop
                                    // then polls every 100 ms, up to 300 times, so it waits at
                                    // most about 30 seconds for the process to exit.
                                    wrapper.CloseStream();

                                    for (int i = 0; !wrapper.HasProcessExited && i < 300; i++)//wait 30 secs
                                    {
                                        System.Threading.Thread.Sleep(100);
                                    }
                                }
                            }
                            catch (OperationCanceledException)
                            {
                                // Cancellation is rethrown so the caller can tell it apart from a
                                // failed export. That skips the final progress update.
                                throw;
                            }
                            catch (Exception ex)
                            {
                                ErrorLogService.Error(typeof(VideoControlExport), "Error exporting file to Mp4/Avi format", ex, nameof(ExportToVideoFormat));
                            }
                        }
                    }
                }
            }

            progressReporter.Progress = 100;
        }
         /// <summary>
         /// Makes a byte-for-byte copy of the open recording with an 81,920-byte buffer. On
         /// cancellation it deletes the partial destination, and it logs any other error. The
         /// progress view model is always set to determinate 100, even on failure.
         /// </summary>
         public static void ExportErfx(ProgressReportingWindowViewModel progressVm, string destinationFilePath, string currentOpenFilePath, CancellationToken cancellationToken)
        {
            try
            {
                using (FileStream sourceStream = File.OpenRead(currentOpenFilePath))
                using (FileStream destinationStream = File.Create(destinationFilePath))
                {
                    // Blocking on the task wraps any failure in AggregateException, which the
                    // first handler unpacks.
                    sourceStream.CopyToAsync(destinationStream, 81920, cancellationToken).Wait();
                }
            }
            catch (AggregateException exception)
            {
                // Only a cancelled copy removes the destination. Failures to delete it are
                // ignored.
                if (exception.InnerException is TaskCanceledException)
                {
                    try
                    {
                        if (File.Exists(destinationFilePath))
                        {
                            File.Delete(destinationFilePath);
                        }
                    }
                    catch (Exception){}
                }
                else
                {
                    ErrorLogService.Error(typeof(VideoControlExport), "Error exporting ERFX", exception, nameof(ExportErfx));
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(typeof(VideoControlExport), "Error exporting ERFX", ex, nameof(ExportErfx));
            }
            finally
            {
                progressVm.IsIndeterminate = false;
                progressVm.Progress = 100;
            }
        }
        /// <summary>
        /// Writes one CSV line per image row, each holding the frame's pixel temperatures in
        /// display units. The list separator comes from the current culture, for example "," or
        /// ";", so the file matches the user's regional settings.
        /// </summary>
        public static void SaveCSVFrame(string fileName, ImageFrame frame, CameraSettings cameraSettings, DeviceConfiguration deviceConfiguration, string calibrationLabel1, string calibrationLabel2, Cameras cameraType)
        {
            string separator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            using (StreamWriter newTask = new StreamWriter(fileName, false))
            {
                int height = frame.MetaData.FrameHeight;
                int width = frame.MetaData.FrameWidth;

                //Get frame LUT
                var frameProcessPipeline = new FrameProcessPipeline();
                // Builds the correction from the caller's camera type and calibration labels
                // rather than from a file header, so these must belong to the recording the frame
                // came from.
                TemperatureCorrection temperatureCorrect = TemperatureCorrectionFactory.GetTemperatureCorrectionInstance(cameraType,
                    calibrationLabel1, calibrationLabel2, width, height);
                var frameLut = new TemperatureLUT(temperatureCorrect, frame.MetaData.Emissivity, frame.MetaData.BgTempC, BackgroundMode.Ambient, frame.AmbientC);
                frameProcessPipeline.FrameLUT = frameLut;
                frameProcessPipeline.ProcessImage(frame, deviceConfiguration, cameraSettings, deviceConfiguration.RoiConfiguration);
                // Values are read after ProcessImage has run on the frame.
                ushort[] deciKvalues = frame.FrameData.DeciKValues;

                for (int j = 0; j < height; j++)
                {
                    var lineData = new StringBuilder();
                    // Pixels are stored row-major. With width 640, row 2 starts at index 1280.
                    var idx = (j * width);
                    for (int i = 0; i < width; i++)
                    {
                        // Each deci-kelvin value is converted to Celsius first, then to the unit
                        // the display uses.
                        var displayData = MetricToDisplayUnitConverter.ConvertMetric(TemperatureConverter.ConvertDeciKelvinToCelsius(deciKvalues[idx + i]));
                        lineData.Append(displayData);
                        lineData.Append(separator);
                    }
                    // Drops the separator added after the row's last value.
                    lineData.Remove(lineData.Length - 1, 1);//remove last char
                    newTask.WriteLine(lineData.ToString());//Write a line                                 
                }
            }
        }

        /// <summary>
        /// Saves either the raw pixel array at its true size or a rendering of the visual. The work
        /// is queued on the UI dispatcher, so the method returns before the file exists, and errors
        /// are only logged.
        /// </summary>
        public static void SaveImage(string fileName, FrameImageFormat frameImageFormat, int[] bitmapData, int videoWidth, int videoHeight, Visual visual, bool useRealImageSize = false)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        BitmapEncoder encoder = null;
                        string extension = string.Empty;
                        // Only JPEG, PNG and BMP map to an encoder. Any other format writes
                        // nothing.
                        if (frameImageFormat == FrameImageFormat.JPEG)
                        {
                            encoder = new JpegBitmapEncoder();
                            extension = ".jpg";
                        }
                        else if (frameImageFormat == FrameImageFormat.PNG)
                        {
                            encoder = new PngBitmapEncoder();
                            extension = ".png";
                        }
                        else if (frameImageFormat == FrameImageFormat.BMP)
                        {
                            encoder = new BmpBitmapEncoder();
                            extension = ".bmp";
                        }
                        if (encoder != null)
                        {
                            // The format's extension is added only when the name has none. A name
                            // with a different extension keeps it.
                            if (!Path.HasExtension(fileName))
                            {
                                fileName += extension;
                            }
                            using (var stream = new FileStream(fileName, FileMode.Create))
                            {
                                if (useRealImageSize)
                                {
                                    if (bitmapData == null)
                                    {
                                        return;//Image data not set
                                    }

                                    // The array must hold exactly one 32-bit value per pixel. For
                                    // example, 640x480 needs 307,200 entries.
                                    if (bitmapData.Length != videoHeight * videoWidth)
                                    {
                                        return;//Image dimension data mismatch
                                    }

                                    // Each pixel is read as Bgr32 at 96 dpi, so the stride is
                                    // width times 4 bytes.
                                    WriteableBitmap writeableBitmap = new WriteableBitmap(videoWidth, videoHeight, 96, 96, PixelFormats.Bgr32, null);
                                    writeableBitmap.Lock();
                                    Int32Rect rect = new Int32Rect(0, 0, writeableBitmap.PixelWidth, writeableBitmap.PixelHeight);
                                    writeableBitmap.WritePixels(rect, bitmapData, writeableBitmap.PixelWidth * 4, 0);
                                    writeableBitmap.AddDirtyRect(rect);
                                    writeableBitmap.Unlock();
                                    encoder.Frames.Add(BitmapFrame.Create(writeableBitmap));
                                }
                                else
                                {
                                    // This path captures the visual as currently rendered, at its
                                    // on-screen size rather than the sensor resolution.
                                    encoder.Frames.Add(BitmapFrame.Create(Helper.CreateBitmapFromVisual(visual)));
                                }

                                encoder.Save(stream);
                                stream.Close();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLogService.Error(typeof(VideoControlExport), "Error capturing image frame", ex, nameof(SaveImage));
                    }
                }), null);
        }
    }
}

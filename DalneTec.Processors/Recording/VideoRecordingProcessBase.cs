/*
 * Records frames from one named device's video stream to disk, either as continuous multi-frame
 * files or as one-off snapshots in image, CSV or screenshot form. OnVideoUpdate keeps the latest
 * frame under _frameLock, and StartRecording dispatches by RecordingFormat. Single-frame saves run
 * synchronously, while continuous recording runs on a thread-pool task. During continuous
 * recording DoRecording pushes frame copies onto a size-limited stack at the configured frame
 * rate, QueuedFrameWriter drains it into the open file writer, and CloseRecordingFile attaches
 * configuration metadata or deletes a file that received no frames. Settings, frame-size and
 * video-server changes stop, resubscribe or restart recording, and StatusChanged and
 * FileErrorOccurred report progress and path problems.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Recording;
using DalneTec.DALTATO.Common.Recording;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Api.Level2;
using DalneTec.Processors.Resources;
using DalneTec.Tags;
using CommonServiceLocator;

namespace DalneTec.Processors.Recording
{
    /// <summary>
    /// Base class for video recording processes.
    /// </summary>
    public class VideoRecordingProcessBase : IVideoObserver, IDisposable
    {
        private const string ImgxExtn = ".imgx";
        private const string ErfxExtn = ".erfx";
        private const string CsvExtn = ".csv";
        private const string PngExtn = ".png";
        private const string JpegExtn = ".jpg";
        private const string BmpExtn = ".bmp";

        private readonly object _recordingLock = new object();
        private readonly object _frameLock = new object();

        /// <summary>
        /// Static, so the one export service set through SetImageExportService is shared by every
        /// instance; SaveImageCamera logs and returns while it is null.
        /// </summary>
        private static IImageExportService _imageExportService;

        /// <summary>
        /// Sets the image export service to be used for recording.
        /// </summary>
        /// <param name="service">The image export service instance.</param>
        public static void SetImageExportService(IImageExportService service)
        {
            _imageExportService = service;
        }

        protected SettingsBase _settings;
        protected VideoRecordingSettings _recordingSettings;
        protected PaletteSettings _paletteSettings;
        private CameraBase _camera;
        /// <summary>
        /// Created by DoRecording for each continuous run. StopRecording cancels it to wake the
        /// per-frame wait early, and DoRecording disposes and clears it after the run.
        /// </summary>
        private CancellationTokenSource _recordingCts;
        private IImageFileWriter _rfWriter;
        /// <summary>
        /// Frames waiting to be written during continuous recording: QueueCurrentFrame pushes and
        /// QueuedFrameWriter pops. Being a ConcurrentStack, it hands back the most recently pushed
        /// frame first.
        /// </summary>
        protected ConcurrentStack<ImageFrame> _recordingFrames = new ConcurrentStack<ImageFrame>();
        /// <summary>
        /// Latest frame from the subscribed device, replaced by OnVideoUpdate and read under
        /// _frameLock by CaptureCurrentFrame.
        /// </summary>
        private ImageFrame _currentFrame;
        /// <summary>
        /// Thumbnail of the first queued frame of a run, filled on a thread-pool task by
        /// QueueCurrentFrame.
        /// </summary>
        private byte[] _recordingPreviewFrame;
        private double _frameRate;
        private System.IDisposable _videoReceiver;
        private readonly VideoService _videoService;
        private readonly DeviceService _deviceService;
        private readonly TagStore _tagStore;
        protected FileRecordingData _fileRecordingData;
        private bool _disposed;
        /// <summary>
        /// True from file creation until a frame is queued; CloseRecordingFile uses it to decide
        /// whether the file is deleted.
        /// </summary>
        private bool _isFirstFrame;
        private int _videoSize;
        /// <summary>
        /// Upper bound on the number of frames held in _recordingFrames, derived from _videoSize by
        /// CalculateFrameCacheLimit.
        /// </summary>
        private int _frameCacheLimit;
        /// <summary>
        /// Device whose configuration is written as metadata when a file is closed. It moves to
        /// DeviceName only after a file that received frames has been closed.
        /// </summary>
        private string _oldDeviceName;
        protected bool _isDirectoryExist;
        protected bool _hasWriteAccess;
        protected bool _isSpaceAvailable;
        protected string _driveName;
        /// <summary>
        /// Time of the last reported file error; ShowFileError uses it to report at most once per
        /// 30 seconds.
        /// </summary>
        private DateTime? _errorOccurredTime;
        protected string _openFilePath;
        public event EventHandler<EventArgs> StatusChanged;
        protected VideoRecordingService _videoRecordingService;
        public event EventHandler<string> FileErrorOccurred;
        public event EventHandler<string> TriggerScreenshotEvent;

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoRecordingProcessBase"/> class.
        /// </summary>
        /// <param name="videoRecordingSettings">The video recording settings.</param>
        public VideoRecordingProcessBase(VideoRecordingSettings videoRecordingSettings)
        {
            _recordingSettings = videoRecordingSettings;
            DeviceName = _recordingSettings.DeviceName;
            _oldDeviceName = DeviceName;
            _paletteSettings = new PaletteSettings();
            // DeviceName and the device service must be set before InitializeCamera, which reads
            // the camera resolution to size the frame cache.
            _deviceService = ServiceLocator.Current.GetInstance<DeviceService>();
            _tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            InitializeCamera();
            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
            _videoService = ServiceLocator.Current.GetInstance<VideoService>();
            _videoService.VideoServerChanged += OnVideoServerChanged;
            _frameRate = videoRecordingSettings.FrameRate;
            _fileRecordingData = new FileRecordingData();
            // Subscribes this instance to DeviceName's stream, which needs _videoService assigned
            // above; OnVideoServerChanged repeats this when that server changes.
            SetVideoReceiver();
        }

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether recording is active.
        /// </summary>
        public bool IsRecording { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether recording is paused.
        /// </summary>
        public bool IsPaused { get; set; }

        /// <summary>
        /// Gets the video recording settings.
        /// </summary>
        public VideoRecordingSettings VideoRecordingSettings => _recordingSettings;

        /// <summary>
        /// Starts the recording.
        /// </summary>
        public void StartRecording()
        {
            // Path validation runs before any format branch. A missing directory, missing write
            // access or low space therefore only raises a throttled file error, and nothing is
            // saved.
            if (ValidateRecordingPath(out string errorMessage))
            {
                // StopRecording and UpdateSettings take the same monitor. Because it is reentrant,
                // UpdateSettings can call both while holding it. Single-frame branches run on the
                // caller's thread inside this lock.
                lock (this)
                {
                    switch (_recordingSettings.RecordingFormat)
                    {
                        case RecordingFormat.Imgx:
                            SaveSingleFrame();
                            break;
                        case RecordingFormat.Csv:
                            SaveCsvFrame();
                            break;
                        case RecordingFormat.Png:
                            SaveImageFrame(RecordingFormat.Png);
                            break;
                        case RecordingFormat.CaptureFullScreen:
                            SaveScreenshotOnTrigger();
                            break;
                        case RecordingFormat.Jpeg:
                            SaveImageFrame(RecordingFormat.Jpeg);
                            break;
                        case RecordingFormat.Bmp:
                            SaveImageFrame(RecordingFormat.Bmp);
                            break;
                        default:
                            // Every other format is continuous recording. DoRecording sets
                            // IsRecording itself on the thread pool, so this check only skips the
                            // start once a run has already set the flag.
                            if (!IsRecording) Task.Run(DoRecording);
                            break;
                    }
                }
            }
            else
            {
                ShowFileError(errorMessage);
            }
        }

        /// <summary>
        /// Stops the recording.
        /// </summary>
        public void StopRecording()
        {
            lock (this)
            {
                // Cancelling wakes DoRecording from its per-frame wait, and clearing IsRecording
                // ends its loop. DoRecording closes the file afterwards; this method does not.
                _recordingCts?.Cancel();
                IsRecording = false;
            }
        }

        /// <summary>
        /// Updates the recording settings.
        /// </summary>
        public virtual void UpdateSettings()
        {
            lock (this)
            {
                // A restart is needed only while recording and only when the device or frame rate
                // differs from the settings. Otherwise the new values are copied in for the next
                // start.
                if (IsRecording && (DeviceName != _recordingSettings.DeviceName || _frameRate != _recordingSettings.FrameRate))
                {
                    StopRecording();
                    DeviceName = _recordingSettings.DeviceName;
                    _frameRate = _recordingSettings.FrameRate;
                    // Re-reads the new device's resolution and frame cache limit, then
                    // resubscribes to its stream before restarting.
                    InitializeCamera();
                    SetVideoReceiver();

                    if (ValidateRecordingPath(out var errorMessage))
                    {
                        // StopRecording has cleared IsRecording, so StartRecording queues a new
                        // DoRecording. That task waits on _recordingLock until the previous run
                        // has closed its file.
                        StartRecording();
                    }
                    else
                    {
                        ShowFileError(errorMessage);
                    }
                }

                else
                {
                    DeviceName = _recordingSettings.DeviceName;
                    _frameRate = _recordingSettings.FrameRate;
                }
            }
        }

        /// <summary>
        /// Called when a video update is received.
        /// </summary>
        /// <param name="serverName">The name of the video server.</param>
        /// <param name="imageFrame">The image frame containing the video data.</param>
        public virtual void OnVideoUpdate(string serverName, ImageFrame imageFrame)
        {
            // Only frames whose server name equals DeviceName are kept.
            if (DeviceName != serverName)
                return;
            // A change in frame data length while recording restarts the run, so a new file is
            // created and the cache limit is recalculated. _videoSize is stored before restarting
            // so the next frame of the same size does not trigger another restart.
            if (_videoSize != imageFrame.FrameData.Length && IsRecording)
            {
                StopRecording();
                _videoSize = imageFrame.FrameData.Length;
                CalculateFrameCacheLimit();

                if (ValidateRecordingPath(out var errorMessage))
                {
                    StartRecording();
                }
                else
                {
                    ShowFileError(errorMessage);
                }
            }
            // The reference is swapped under _frameLock so CaptureCurrentFrame never builds its
            // frame while it changes.
            lock (_frameLock)
            {
                _currentFrame = imageFrame;
            }

        }

        /// <summary>
        /// Handles the PNG / JPG / BMP single frame recording formats for a connected device.
        /// </summary>
        /// <param name="recordingFormat"></param>
        private void SaveImageFrame(RecordingFormat recordingFormat)
        {
            // Returns before the try, so a snapshot requested during a continuous run or while
            // paused leaves IsRecording and status untouched.
            if (IsRecording || IsPaused)
                return;

            try
            {
                Device device = _deviceService.GetDevice(DeviceName);

                if (device == null)
                {
                    ErrorLogService.Error(GetType(), "Camera not found, unable to start recording", nameof(SaveImageFrame));

                    return;
                }

                // A disconnected device returns quietly; the finally block still clears
                // IsRecording and fires StatusChanged.
                if (device.GetConnectionStatus() != DeviceLevel1Enumerations.ConnectionStatus.Connected)
                {
                    return;
                }

                FireStatusChanged();
                // IsRecording stays set for the whole save, so other snapshot requests return
                // early; ResetRecording clears it in finally.
                IsRecording = true;

                // Only the three image formats map to an extension; any other value throws and is
                // logged by the catch below.
                string extension = recordingFormat switch
                {
                    RecordingFormat.Png => PngExtn,
                    RecordingFormat.Jpeg => JpegExtn,
                    RecordingFormat.Bmp => BmpExtn,
                    _ => throw new ArgumentOutOfRangeException(nameof(recordingFormat), $"Unsupported recording format: {recordingFormat}")
                };

                string fileName = GetFilePath(extension);

                // Spot thermometers capture their own image and cameras export the last streamed
                // frame; any other device type saves nothing.
                if (device is SpotThermometerBase spotDevice)
                {
                    // Handle SpotPlus thermometers with their own logic
                    SavePngSpotPlus(fileName, spotDevice);
                }
                else if (device is CameraBase)
                {
                    if (_currentFrame == null)
                    {
                        return;
                    }

                    // All camera formats (JPG, BMP, PNG) can use ImageExportService
                    SaveImageCamera(fileName);
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Save file failed", ex, nameof(SaveImageFrame));
            }
            finally
            {
                ResetRecording();
            }
        }

        /// <summary>
        /// Saves a PNG image for SpotPlus thermometers with enhanced composite image including temperatures
        /// </summary>
        private void SavePngSpotPlus(string fileName, SpotThermometerBase spotDevice)
        {
            // Get current temperature
            var temperature = spotDevice.GetTemperature();
            // Temperature and units are read outside the try, so a failure here is caught by
            // SaveImageFrame rather than by this method.
            var tempUnits = spotDevice.GetTemperatureUnits();

            try
            {
                // Request image data from the SpotPlus thermometer
                // This will trigger the device to capture an image and return RGB565 data
                short signalPc = 0;
                double emissOut = 0;
                double backgroundTemp = 0;

                // The mode register decides which extra readings the device provides. Readings it
                // does not provide stay at zero and are passed with flags saying they are absent.
                var modeWord = (int)_tagStore.GetTag(spotDevice.TagIds[SpotThermometerEnumerations.SpotRegisterParam.Mode]).GetValue<short>();
                var features = SpotModeParser.Parse(modeWord);
                if (features.ProvidesSignalPc)
                    signalPc = _tagStore.GetTag(spotDevice.TagIds[SpotThermometerEnumerations.SpotRegisterParam.SignalPercentage]).GetValue<short>();
                if (features.ProvidesEmissOut)
                {
                    emissOut = _tagStore.GetTag(spotDevice.TagIds[SpotThermometerEnumerations.SpotRegisterParam.Emissivity1Out]).GetValue<TimedDouble>().Value;
                    backgroundTemp = _tagStore.GetTag(spotDevice.TagIds[SpotThermometerEnumerations.SpotRegisterParam.Emissivity2Out]).GetValue<TimedDouble>().Value;
                }
                byte[] imageDataBytes = null;
                var ev = new ManualResetEventSlim(false);
                bool ok = false;

                // The image is fetched asynchronously. The event blocks this thread, which holds
                // the lock taken in StartRecording, until the callback reports success or failure.
                spotDevice.PerformSpotPlusImageGet(ref imageDataBytes, (success, data) =>
                {
                    ok = success;
                    ev.Set();
                });
                ev.Wait();
                ev.Dispose();

                // A failed capture returns before any file is written.
                if (!ok)
                    return;

                // Generate composite image with temperatures included
                var spotPlusImageHelper = new SpotPlusImageHelper();
                // The reading is converted to Celsius before drawing: units reported as "C" are
                // taken as Celsius and any other string as Fahrenheit. A null composite skips the
                // save.
                using (var compositeImage = spotPlusImageHelper.GenerateSpotPlusCompositeImage(
                    imageDataBytes, DateTime.Now, TemperatureConverter.ConvertValue(
                        temperature, tempUnits == "C" ? TemperatureUnits.C : TemperatureUnits.F,
                        TemperatureUnits.C, false), (int)signalPc, emissOut, backgroundTemp,
                    features.ProvidesSignalPc, features.ProvidesEmissOut))
                {
                    // Save the composite image
                    compositeImage?.Save(fileName, ImageFormat.Png);
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Failed to save SpotPlus Image", ex, nameof(SavePngSpotPlus));
            }
        }

        /// <summary>
        /// Saves an image from camera data using the ImageExportService
        /// </summary>
        private void SaveImageCamera(string fileName)
        {
            if (_currentFrame == null)
            {
                ErrorLogService.Error(GetType(), "Cannot save image - no frame available", nameof(SaveImageCamera));
                return;
            }

            if (_imageExportService == null)
            {
                ErrorLogService.Error(GetType(), "Image export service not available", nameof(SaveImageCamera));
                return;
            }

            // _currentFrame is passed directly rather than through CaptureCurrentFrame. The
            // extension taken from fileName travels with the frame, the palette and this device's
            // configuration.
            var deviceConfig = _settings.DeviceSettings.GetDeviceConfiguration(DeviceName);
            _imageExportService.SaveThermalImage(fileName, Path.GetExtension(fileName), _currentFrame, _paletteSettings, deviceConfig);
        }

        /// <summary>
        /// Saves the current camera frame as a single frame recording file.
        /// </summary>
        internal void SaveSingleFrame()
        {
            if (!IsRecording)
            {
                try
                {
                    // Refreshes _camera from the device service. A missing or disconnected camera,
                    // a paused state or the lack of any frame returns without creating a file,
                    // though finally still resets state.
                    InitializeCameraBase();
                    if (_camera == null || _camera.GetConnectionStatus() != DeviceLevel1Enumerations.ConnectionStatus.Connected)
                        return;

                    if (IsPaused || _currentFrame == null)
                        return;

                    var resolution = _camera.GetCameraResolution();
                    _videoSize = resolution[0] * resolution[1];
                    ImageFrame currentRecordingFrame = CaptureCurrentFrame();
                    FireStatusChanged();
                    IsRecording = true;
                    var recordingPath = GetRecordingPath();
                    Helper.CreateDirectoryIfNotExist(recordingPath);
                    // CreateRecordingFile picks the .imgx extension here because the format is
                    // Imgx, and opens _rfWriter with a header built from the camera.
                    CreateRecordingFile(recordingPath);
                    _rfWriter.WriteFrame(currentRecordingFrame);
                    // Clearing the flag keeps CloseRecordingFile from deleting the one-frame file.
                    _isFirstFrame = false;
                    CloseRecordingFile();
                }
                catch (Exception ex)
                {
                    ErrorLogService.Error(GetType(), "Save file failed", ex, nameof(SaveSingleFrame));
                }
                finally
                {
                    ResetRecording();
                }
            }
        }

        /// <summary>
        /// Saves the temperatures of the current camera frame as a CSV file.
        /// </summary>
        internal void SaveCsvFrame()
        {
            if (!IsRecording)
            {
                try
                {
                    InitializeCameraBase();

                    if (_camera == null || _camera.GetConnectionStatus() != DeviceLevel1Enumerations.ConnectionStatus.Connected)
                        return;

                    if (IsPaused || _currentFrame == null)
                        return;

                    int[] resolution = _camera.GetCameraResolution();
                    _videoSize = resolution[0] * resolution[1];

                    // Values are written in the display temperature units, not in any unit taken
                    // from the recording settings.
                    TemperatureUnits tempUnits = _settings.DisplaySettings.TemperatureUnits;
                    ImageFrame currentRecordingFrame = CaptureCurrentFrame();
                    FireStatusChanged();
                    IsRecording = true;

                    string filePath = GetFilePath(CsvExtn);
                    // The current culture's list separator goes between values, so the delimiter
                    // follows the machine's regional settings.
                    string listSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
                    using (StreamWriter streamWriter = new StreamWriter(filePath, false))
                    {
                        FrameMetaData fileMetaData = currentRecordingFrame.MetaData;

                        ushort[] dataArray = currentRecordingFrame.FrameData.DeciKValues;

                        // Writes one line per image row. Pixels are stored row-major, so pixel
                        // (column, row) sits at row * width + column.
                        for (int row = 0; row < resolution[1]; row++)
                        {
                            StringBuilder line = new StringBuilder();

                            int rowIndex = row * resolution[0];
                            for (int column = 0; column < resolution[0]; column++)
                            {
                                // Stored values are tenths of a kelvin: 2981 becomes 298.1 K
                                // before conversion to the display unit. The result is formatted
                                // with one decimal in the current culture.
                                string value = TemperatureConverter.ConvertValue((double)dataArray[rowIndex + column] / 10, TemperatureUnits.K, tempUnits, false).ToString("F1");
                                line.Append(value);
                                line.Append(listSeparator);
                            }
                            // Drops the separator appended after the last value of the row.
                            line.Remove(line.Length - 1, 1);
                            streamWriter.WriteLine(line.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogService.Error(GetType(), "Save CSV file failed", ex, nameof(SaveCsvFrame));
                }
                finally
                {
                    ResetRecording();
                }
            }
        }

        /// <summary>
        /// Called from the finally blocks of the single-frame saves: it clears IsRecording so later
        /// requests are accepted, then notifies listeners.
        /// </summary>
        private void ResetRecording()
        {
            IsRecording = false;
            FireStatusChanged();
        }

        /// <summary>
        /// Captures the current frame in an atomic operation
        /// </summary>
        /// <returns>A copy of the current frame</returns>
        private ImageFrame CaptureCurrentFrame()
        {
            // Holding _frameLock while building the new ImageFrame keeps OnVideoUpdate from
            // replacing _currentFrame during construction. Callers check for null before calling.
            lock (_frameLock)
            {
                return new ImageFrame(_currentFrame);
            }
        }

        /// <summary>
        /// Gets the complete file path for saving a recording
        /// </summary>
        /// <param name="fileExtension">The file extension to use</param>
        /// <returns>The complete file path</returns>
        private string GetFilePath(string fileExtension)
        {
            // Creates the recording directory if needed, then lets the overridable naming method
            // build the filename.
            var recordingPath = GetRecordingPath();
            Helper.CreateDirectoryIfNotExist(recordingPath);
            return GetRecordingPathAndFilename(recordingPath, fileExtension);
        }

        private void InitializeCamera()
        {
            // Devices that are not cameras leave _videoSize and the frame cache limit at their
            // previous values.
            if (_deviceService.GetDevice(DeviceName) is CameraBase camera)
            {
                int[] resolution = camera.GetCameraResolution();
                _videoSize = resolution[0] * resolution[1];
                CalculateFrameCacheLimit();
            }
        }

        private void CreateRecordingFile(string recordingPath)
        {
            _camera = _deviceService.GetDevice(DeviceName) as CameraBase;
            // The transmission factor is stored in the header as thousandths: 0.9567 rounds to
            // 0.957 and is written as 957.
            double wtf = _camera.GetWindowTransmissionFactor();
            // BaseUtcOffset is the zone's standard offset and does not include daylight saving
            // time.
            var tzOffset = TimeZoneInfo.Local.BaseUtcOffset.ToTimeZoneOffSet();

            ImageFileHeader fileHeader = new ImageFileHeader(
                _settings.ProductCode,
                _camera.GetCameraType(),
                _camera.FrameDataType,
                (ushort)_camera.GetCameraResolution()[0],
                (ushort)_camera.GetCameraResolution()[1],
                (ushort)(Math.Round(wtf, 3) * 1000),
                _recordingSettings.FrameRate,
                _camera.GetCalibrationLabel(1),
                _camera.GetCalibrationLabel(2),
                DateTime.Now.Ticks,
                _camera.GetCameraBasedEmissivity(),
                _camera.GetCameraBasedBackgroundMode(),
                _camera.GetCameraBasedBackgroundTemperature(),
                tzOffset);

            // Imgx recordings get .imgx; every other format that reaches this method gets .erfx.
            _openFilePath = GetRecordingPathAndFilename(recordingPath, _recordingSettings.RecordingFormat == RecordingFormat.Imgx ? ImgxExtn : ErfxExtn);

            // Resets the min/max temperature tracking that QueueCurrentFrame feeds for this file.
            _fileRecordingData.ResetFrameData();
            _rfWriter = ImageFileFactory.OpenWrite(_openFilePath, fileHeader);
        }

        /// <summary>
        /// Generates the full file path for the recording using the given base path and file extension.
        /// Adds suffixes based on the recording context if needed.
        /// </summary>
        protected virtual string GetRecordingPathAndFilename(string basePath, string fileExtension)
        {
            // Derived classes override this to add context suffixes; the base passes the device
            // name to Helper for naming.
            return Helper.GenerateRecordingFilePath(basePath, fileExtension, DeviceName);
        }

        private void FireStatusChanged()
        {
            // Raised on every state transition, including both the start and the reset of
            // single-frame saves, so listeners may see it twice per snapshot.
            StatusChanged?.Invoke(this, new EventArgs());
        }

        private void FireErrorOccurred(string message)
        {
            FileErrorOccurred?.Invoke(this, message);
        }

        private void SaveScreenshotOnTrigger()
        {
            try
            {
                // Only the path is produced here. TriggerScreenshotEvent subscribers capture and
                // write the PNG, and IsRecording is cleared in finally as soon as their handlers
                // return.
                if (IsPaused)
                    return;

                FireStatusChanged();
                IsRecording = true;
                string fileName = GetFilePath(PngExtn);
                TriggerScreenshotEvent?.Invoke(this, fileName);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error at SaveScreenshotOnTrigger ", ex, nameof(SaveScreenshotOnTrigger));
            }
            finally
            {
                ResetRecording();
            }
        }

        private void QueueCurrentFrame()
        {
            try
            {
                // Nothing is queued until the first frame arrives, so early ticks of the recording
                // loop do nothing.
                if (_currentFrame == null)
                {
                    return;
                }

                var recordingFrame = CaptureCurrentFrame();

                // Pops entries until the stack holds fewer than _frameCacheLimit frames. Pops
                // remove the most recently pushed frames first.
                while (_recordingFrames.Count >= _frameCacheLimit)
                {
                    _recordingFrames.TryPop(out var oldFrame);
                }

                // Extends the file's min/max temperature range with this frame's values before
                // queueing it.
                _fileRecordingData.SetFrameData(recordingFrame.MetaData.MinTempC, recordingFrame.MetaData.MaxTempC);
                _recordingFrames.Push(recordingFrame);

                // Only the first queued frame of a run builds a thumbnail. It runs on the thread
                // pool so the recording loop keeps its timing.
                if (_isFirstFrame)
                {
                    _isFirstFrame = false;
                    Task.Run(() => _recordingPreviewFrame = DevicesHelper.BuildThumbnailImage(recordingFrame));
                }
            }
            catch (IOException ex)
            {
                ErrorLogService.Error(GetType(), "Error recording", ex, nameof(QueueCurrentFrame));

                // A full disk ends the run; other IO errors are only logged, and the loop carries
                // on.
                if (IsDiskFull(ex))
                {
                    StopRecording();
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error recording", ex, nameof(QueueCurrentFrame));
            }
        }

        private void DoRecording()
        {
            // Serializes runs: a run started while the previous one is still closing waits here.
            lock (_recordingLock)
            {
                try
                {
                    InitializeCameraBase();
                    // A missing or disconnected camera ends the task without ever setting
                    // IsRecording.
                    if (_camera == null || _camera.GetConnectionStatus() != DeviceLevel1Enumerations.ConnectionStatus.Connected)
                        return;

                    // IsRecording is set before the path check, so a StartRecording during this
                    // run no longer queues another task.
                    IsRecording = true;
                    _recordingCts = new CancellationTokenSource();
                    var cancellationToken = _recordingCts.Token;

                    int[] resolution = _camera.GetCameraResolution();
                    _videoSize = resolution[0] * resolution[1];
                    CalculateFrameCacheLimit();

                    if (ValidateRecordingPath(out var errorMessage))
                    {
                        CreateRecordingFile(GetRecordingPath());
                        // Marks the file as empty until QueueCurrentFrame queues a frame.
                        // RecordingFileCreated then lets derived classes react before any frame is
                        // queued.
                        _isFirstFrame = true;
                        RecordingFileCreated();
                        FireStatusChanged();

                        CancellationTokenSource recordingQueueCts = new CancellationTokenSource();
                        // Frame writer task
                        var saveQueueTask = new Task(() => QueuedFrameWriter(recordingQueueCts.Token));
                        saveQueueTask.Start();

                        // Main recording task
                        Stopwatch stopwatch = new Stopwatch();
                        // Milliseconds per frame: 30 fps gives 33.33 ms. If a tick spends 5 ms
                        // queueing, it sleeps (int)28.33 = 28 ms; a tick longer than the delay
                        // does not sleep.
                        double frameDelay = 1000 / _frameRate;

                        stopwatch.Start();
                        // The run also ends if the open file is removed from disk.
                        while (IsRecording && File.Exists(_openFilePath))
                        {
                            stopwatch.Restart();
                            if (!IsPaused) QueueCurrentFrame();
                            var sleepDuration = (int)(frameDelay - stopwatch.ElapsedMilliseconds);

                            if (sleepDuration > 0)
                            {
                                // Waiting on the token's handle lets StopRecording cut the sleep
                                // short. Paused ticks skip queueing but still wait.
                                cancellationToken.WaitHandle.WaitOne(sleepDuration);
                            }
                        }

                        // The writer is stopped and awaited before closing, so frames still on the
                        // stack are written before metadata is attached and the writer is
                        // disposed.
                        recordingQueueCts.Cancel();
                        saveQueueTask.Wait();

                        _recordingCts?.Dispose();
                        _recordingCts = null;

                        CloseRecordingFile();
                        FireStatusChanged();
                    }
                    else
                    {
                        // A path failure reports the error and leaves the process paused. Later
                        // snapshots then return early, and later runs queue no frames until
                        // PlayRecording is called.
                        ShowFileError(errorMessage);
                        IsRecording = false;
                        PauseRecording();
                    }
                }
                catch (Exception exc)
                {
                    // Any other failure, including one while creating the file, is shown and
                    // logged and leaves the process paused in the same way.
                    ShowFileError(exc.Message);
                    ErrorLogService.Error(GetType(), "Start recording failed", exc, nameof(DoRecording));
                    IsRecording = false;
                    PauseRecording();
                }
            }
        }

        private void InitializeCameraBase()
        {
            // Logs but leaves _camera null when the device is missing or is not a camera; callers
            // check for null.
            _camera = _deviceService.GetDevice(DeviceName) as CameraBase;
            if (_camera == null)
            {
                ErrorLogService.Error(GetType(), "Camera not found, unable to start recording", nameof(InitializeCameraBase));
            }
        }

        /// <summary>
        /// Validates whether the current recording path is valid for writing.
        /// </summary>
        /// <param name="errorMessage">Outputs a human-readable error message if validation fails.</param>
        protected bool ValidateRecordingPath(out string errorMessage)
        {
            errorMessage = string.Empty;
            string recordingPath = GetRecordingPath();

            // Helper fills the three status fields and the drive name, which stay readable by
            // derived classes after the call.
            bool isValid = Helper.ValidateRecording(
                recordingPath,
                GetRecordingReserveLevel(),
                out _isDirectoryExist,
                out _hasWriteAccess,
                out _isSpaceAvailable,
                out _driveName);

            if (!isValid)
            {
                // The message names the first failing check in the order directory, write access,
                // space. If Helper reports invalid while all three are true, the message stays
                // empty.
                errorMessage = !_isDirectoryExist
                    ? $"{recordingPath} {StringResources.BackgroundRecording_DriveIsNotFound}"
                    : !_hasWriteAccess
                        ? $"{StringResources.BackgroundRecording_CanNotWrite} {recordingPath}"
                        : !_isSpaceAvailable
                            ? $"{_driveName} {StringResources.BackgroundRecording_DriveIsFull}"
                            : string.Empty;
            }

            return isValid;
        }
        protected void ShowFileError(string message)
        {
            // Reports at most once per 30 seconds: a second error 10 seconds after the first is
            // dropped, and one 31 seconds later is shown. The message joins the formatted
            // recording-mode prefix, a period and the given text.
            if (_errorOccurredTime == null || (DateTime.Now - _errorOccurredTime) > TimeSpan.FromSeconds(30))
            {
                string errorMessage = string.Format(StringResources.BackgroundRecording_DriveError, _recordingSettings.RecordingMode.GetEnumDescription()) + "." + message;
                _errorOccurredTime = DateTime.Now;
                FireErrorOccurred(errorMessage);
            }
        }

        private void QueuedFrameWriter(CancellationToken cancellationToken)
        {
            while (true)
            {
                // _rfWriter is null between files, and the loop then only polls.
                if (_rfWriter != null)
                {
                    while (_recordingFrames.TryPop(out var frame))
                    {
                        // Stops draining once the file is gone, the same condition that ends
                        // DoRecording's loop.
                        if (!File.Exists(_openFilePath)) break;
                        _rfWriter.WriteFrame(frame);
                    }
                }

                // Exits only after cancellation and an empty stack, so frames pushed before
                // cancellation are written. With no writer it exits as soon as cancellation is
                // seen.
                if (cancellationToken.IsCancellationRequested && (_recordingFrames.IsEmpty || _rfWriter == null))
                {
                    break;
                }

                // Polls every 10 ms; cancellation wakes the wait at once.
                cancellationToken.WaitHandle.WaitOne(10);
            }

            // Discards frames left behind when the file disappeared, so the next run starts with
            // an empty stack.
            _recordingFrames.Clear();
        }

        /// <summary>
        /// Gets the recording path setting. Contains its default behavior but is virtual to allow for derivations
        /// who have their own way of getting the recording path.
        /// </summary>
        protected virtual string GetRecordingPath()
        {
            return _settings.DataManagementSettings.RecordingPath;
        }

        /// <summary>
        /// Gets the recording reserve level setting.
        /// </summary>
        /// <returns></returns>
        protected double GetRecordingReserveLevel()
        {
            return _settings.DataManagementSettings.ReserveLevel;
        }

        /// <summary>
        /// Hook called by DoRecording after the file is created and before the first frame is
        /// queued; the base does nothing.
        /// </summary>
        protected virtual void RecordingFileCreated() { }

        private static bool IsDiskFull(Exception ex)
        {
            return ex.HResult == unchecked((int)0x80070027) || ex.HResult == unchecked((int)0x80070070);
            // ERROR_HANDLE_DISK_FULL or ERROR_DISK_FULL
        }

        public virtual void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                // Unsubscribes from server changes and the video stream before stopping.
                // StopRecording only signals the run, which closes its file on its own task.
                _videoService.VideoServerChanged -= OnVideoServerChanged;
                _videoReceiver?.Dispose();
                StopRecording();
            }
        }

        /// <summary>
        /// This method resumes a paused recording operation.
        /// </summary>
        public void PlayRecording()
        {
            IsPaused = false;
            FireStatusChanged();
        }

        /// <summary>
        /// This method pauses the current recording operation.
        /// </summary>
        public void PauseRecording()
        {
            // Pausing keeps a continuous run and its file open but stops queueing frames, and
            // single-frame saves return early while it lasts.
            IsPaused = true;
            FireStatusChanged();
        }

        private void CloseRecordingFile()
        {
            if (_rfWriter != null)
            {
                // Metadata comes from the configuration of _oldDeviceName: the device at
                // construction, or at the last close of a file that received frames.
                var oldDeviceSetting = _settings.DeviceSettings.GetDeviceConfiguration(_oldDeviceName);
                var dynamicRoiID = oldDeviceSetting?.RoiConfiguration.Rois.FirstOrDefault(roi => roi.IsDynamicRoi)?.Id;

                // The XML round trip builds a separate configuration object, so removing the
                // dynamic ROI does not touch the live settings.
                var deviceConfigCopy = DeviceConfiguration.FromXml(oldDeviceSetting.AsXml());
                var dRoi = deviceConfigCopy.RoiConfiguration.Rois.FirstOrDefault(roi => roi.Id == dynamicRoiID);
                if (dRoi != null)
                {
                    deviceConfigCopy.RoiConfiguration.RemoveRoi(dRoi);
                }

                // Assigned before Dispose. The field is then cleared, so QueuedFrameWriter and
                // later closes see no writer.
                _rfWriter.MetaData = new ImageFileMetaData(deviceConfigCopy, _paletteSettings, new ApplicationMetaData());
                _rfWriter.Dispose();
                _rfWriter = null;
            }
            // _isFirstFrame still true means no frame was queued since the file was created, so
            // the empty file is deleted. Single-frame saves clear the flag once their frame is
            // written.
            if (_isFirstFrame) //if no frames have been written
            {
                //if the recording file exists, that means an exception occurred.
                //So, try to delete the file created.
                //Otherwise, there's no need to do anything.
                try
                {
                    File.Delete(_openFilePath);
                }
                catch (Exception exc)
                {
                    ErrorLogService.Error(GetType(), "Error deleting unused recording file", exc, nameof(CloseRecordingFile));
                }
            }
            else
            {
                // Only a file that received frames moves _oldDeviceName to the current device.
                _oldDeviceName = DeviceName;
            }
        }

        private void OnVideoServerChanged(object sender, VideoServerChangedEventArgs e)
        {
            // Only a change to this device's server leads to resubscription.
            if (e.Name == DeviceName)
            {
                SetVideoReceiver();
            }
        }

        private void SetVideoReceiver()
        {
            // Disposes the previous subscription before subscribing again. With no receiver for
            // DeviceName, _videoReceiver stays null.
            if (_videoReceiver != null)
            {
                _videoReceiver.Dispose();
                _videoReceiver = null;
            }

            var videoReceiver = _videoService.GetVideoReceiver(DeviceName);
            if (videoReceiver != null)
            {
                _videoReceiver = videoReceiver.SubscribeObserver(this);
            }
        }

        private void CalculateFrameCacheLimit()
        {
            // Scales the pixel count by four, divides by eight and then by 1,073,741,824; the
            // limit is the reciprocal. For 640x480, 307200 pixels give 1,228,800 / 8 = 153,600,
            // and 1,073,741,824 / 153,600 truncates to a limit of 6990 frames.
            double megabit = _videoSize * 2 * 2 / 8.0 / 1_073_741_824; //split into GBs
            _frameCacheLimit = (int)(1.0 / megabit);
        }
    }
}

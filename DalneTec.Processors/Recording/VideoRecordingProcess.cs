/*
 * Records frames from one camera into an image file, either as a single frame (.imgx) or as a
 * recording (.erfx) written at the configured frame rate, and adds each finished recording to a
 * recording database. The class subscribes as an IVideoObserver to the camera's video receiver;
 * OnVideoUpdate keeps only the newest frame under _frameLock, and the recording loop takes that
 * frame once per period. StartRecording either saves a single frame on the caller's thread or
 * queues DoRecording on a worker, which holds _recordingLock for the whole recording.
 * StopRecording ends the loop by clearing IsRecording and cancelling the wait between frames.
 * CloseRecordingFile writes metadata, deletes a file that received no frames and stores the
 * recording's details in the background.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using DalneTec.Common;
using DalneTec.Common.Imaging;
using DalneTec.Common.Recording;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Api.Level2;
using DalneTec.DALTATO.Common;
using DalneTec.DALTATO.Common.Recording;
using DalneTec.Tags;
using CommonServiceLocator;

namespace DalneTec.Processors.Recording
{
    /// <summary>
    /// This class is the main process for handling the video recording
    /// </summary>    
    public class VideoRecordingProcess : IVideoObserver, IDisposable
    {
        #region Members

        /// <summary>
        /// CreateRecordingFile picks one of these two extensions according to IsSingleFrame.
        /// </summary>
        private const string ImgxExtn = ".imgx";
        private const string ErfxExtn = ".erfx";
        protected SettingsBase _settings;
        protected VideoRecordingSettings _recordingSettings;
        protected PaletteSettings _paletteSettings;
        protected IImageFileWriter _rfWriter;
        protected FileRecordingData _fileRecordingData;
        protected string _openFilePath;
        private IDisposable _videoReceiver;
        private VideoService _videoService;
        private DeviceService _deviceService;
        private CameraBase _camera;
        private IRecordingDB _recordingDB;
        /// <summary>
        /// Cancelling this wakes the wait between frames, so StopRecording does not have to wait
        /// out the rest of a period.
        /// </summary>
        private CancellationTokenSource _recordingCts;
        private DateTime _recordingStartTime;
        /// <summary>
        /// Held by DoRecording for the entire recording, so a second worker blocks until the
        /// previous recording has closed its file.
        /// </summary>
        private object _recordingLock = new object();
        private ulong _currentRecordingFrame;
        private Stopwatch _recordStopWatch = new Stopwatch();
        /// <summary>
        /// Guards _currentFrame, which the video thread writes and the recording thread reads.
        /// </summary>
        private object _frameLock = new object();
        private ImageFrame _currentFrame;
        private byte[] _recordingPreviewFrame;
        private double _frameRate;
        private bool _disposed;
        /// <summary>
        /// True from the start of the loop until the first frame is written; CloseRecordingFile
        /// deletes the file while it is still true.
        /// </summary>
        private bool _isFirstFrame;
        /// <summary>
        /// Volatile because StartRecording and StopRecording set it on caller threads while the
        /// worker reads it.
        /// </summary>
        private volatile bool _startPending;
        /// <summary>
        /// Width times height, e.g. 640x480 gives 307200; OnVideoUpdate compares it with
        /// FrameData.Length.
        /// </summary>
        private int _videoSize;
        private string _deviceName; // the device (camera) to monitor


        #endregion

        #region Constructor
        
        // Construct the recording process    
        public VideoRecordingProcess(VideoRecordingSettings videoRecordingSettings)
        {
            _recordingSettings = videoRecordingSettings;
            _deviceName = _recordingSettings.DeviceName;

            _paletteSettings = new PaletteSettings();
            _deviceService = ServiceLocator.Current.GetInstance<DeviceService>();
            // If the device is missing or is not a camera, _videoSize stays 0 until a recording
            // reads the resolution.
            if (_deviceService.GetDevice(_deviceName) is CameraBase camera)
            {
                int[] resolution = camera.GetCameraResolution();
                _videoSize = resolution[0] * resolution[1];
            }

            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
            _videoService = ServiceLocator.Current.GetInstance<VideoService>();
            _videoService.VideoServerChanged += OnVideoServerChanged;
            DataBaseService dbs = ServiceLocator.Current.GetInstance<DataBaseService>();
            _recordingDB = dbs.GetRecordingInstance(_settings.DataManagementSettings.StorageType);

            _frameRate = videoRecordingSettings.FrameRate;
            _fileRecordingData = new FileRecordingData();

            // If no receiver exists yet, OnVideoServerChanged tries again when this device's video
            // server changes.
            SetVideoReceiver();
        }


        #endregion

        #region Properties

        public string DeviceName { get { return _deviceName; } set { _deviceName = value; } }

        public bool IsRecording { get; set; }
        public bool IsPaused { get; set; }
        public VideoRecordingSettings VideoRecordingSettings { get { return _recordingSettings; } }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// A single frame is saved on the caller's thread; a continuous recording returns at once
        /// and runs on a pool thread.
        /// </summary>
        public void StartRecording()
        {
            if (_recordingSettings.IsSingleFrame)
            {
                SaveSingleFrame();
                return;
            }

            // A request still waiting for its worker counts as started, so a second quick call
            // does not queue another recording.
            if (!IsRecording && !_startPending)
            {
                _startPending = true;
                Task.Run(DoRecording);
            }
        }


        /// <summary>
        /// Clearing the pending flag makes a queued DoRecording that has not yet taken the lock
        /// return without recording. The worker, not this method, closes the file once the loop
        /// sees IsRecording is false.
        /// </summary>
        public void StopRecording()
        {
            _startPending = false;
            _recordingCts?.Cancel();
            IsRecording = false;
            _recordStopWatch.Stop();
        }

        /// <summary>
        /// Restarts only when the device or the frame rate changed during a recording. The new
        /// worker waits on _recordingLock until the old loop has closed its file, and by then it
        /// sees the updated fields.
        /// </summary>
        public virtual void UpdateSettings()
        {
            if (IsRecording)
            {
                if (_deviceName != _recordingSettings.DeviceName ||
                    _frameRate != _recordingSettings.FrameRate)
                {
                    StopRecording();
                    _deviceName = _recordingSettings.DeviceName;
                    _frameRate = _recordingSettings.FrameRate;
                    StartRecording();
                }
            }
            else
            {

                _deviceName = _recordingSettings.DeviceName;
                _frameRate = _recordingSettings.FrameRate;
            }
        }

        /// <summary>
        /// Runs on the video thread. A change of frame size during a recording restarts it so the
        /// new file header matches, e.g. going from 640x480 (307200) to 320x240 (76800).
        /// </summary>
        public virtual void OnVideoUpdate(string serverName, ImageFrame imageFrame)
        {
            if (_deviceName == serverName)
            {
                if (_videoSize != imageFrame.FrameData.Length &&
                    IsRecording)
                {
                    StopRecording();
                    _videoSize = imageFrame.FrameData.Length;
                    StartRecording();
                }

                lock (_frameLock)
                {
                    _currentFrame = imageFrame;
                }
            }
        }

        /// <summary>
        /// Returns without saving while a continuous recording runs, and also when the camera is
        /// missing or not connected.
        /// </summary>
        internal void SaveSingleFrame()
        {
            if (IsRecording)
            {
                return;
            }

            try
            {
                _camera = _deviceService.GetDevice(_deviceName) as CameraBase;
                if (_camera == null)
                {
                    ErrorLogService.Error(GetType(), @"Camera not found, unable to start recording", nameof(SaveSingleFrame));
                    return;
                }

                // The status of a device can change from one moment to the next
                // if the connection status is not Connected when we are ready to 
                // record it means that frames will not be available
                if (_camera.GetConnectionStatus() != DeviceLevel1Enumerations.ConnectionStatus.Connected)
                {
                    return;
                }

                // Update the resolution in case a new calibration has been downloaded
                int[] resolution = _camera.GetCameraResolution();
                _videoSize = resolution[0] * resolution[1];


                FireStatusChanged();
                CreateRecordingFile();
                // IsRecording is held true around the write so an overlapping SaveSingleFrame call
                // sees it and returns early.
                IsRecording = true;
                SaveIMGXFrame();
                IsRecording = false;
                // The single-frame file is kept whatever the last video recording left in the flag.
                _isFirstFrame = false;
                CloseRecordingFile();
                FireStatusChanged();

            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Save file failed", ex, nameof(SaveSingleFrame));
            }
        }

        #endregion

        #region Private Methods

        private void CreateRecordingFile()
        {
            // Stored below as whole thousandths, e.g. 0.9567 rounds to 0.957 and is written as
            // 957.
            double transmission = _camera.GetCameraWindowTransmissionFactor();

            // Timezone offset
            TimeZoneInfo localZone = TimeZoneInfo.Local;
            // BaseUtcOffset is the zone's standard offset and does not include daylight saving
            // time.
            var timeZoneOffset = localZone.BaseUtcOffset.ToTimeZoneOffSet();

            ImageFileHeader engineeringHeader = new ImageFileHeader(
                _settings.ProductCode,
                _camera.GetCameraType(),
                _camera.FrameDataType,
                (ushort)_camera.GetCameraResolution()[0],
                (ushort)_camera.GetCameraResolution()[1],
                (ushort)(Math.Round(transmission, 3) * 1000),
                _recordingSettings.FrameRate,
                _camera.GetCalibrationLabel(1),
                _camera.GetCalibrationLabel(2),
                DateTime.Now.Ticks,
                timeZoneOffset);

            string directory = _settings.DataManagementSettings.RecordingPath;
            Helper.CreateDirectoryIfNotExist(directory);

            // The file name comes from the helper, built from the recording directory, the
            // extension and the device name.
            _openFilePath = Helper.GenerateRecordingFilePath(directory,
                _recordingSettings.IsSingleFrame ? ImgxExtn : ErfxExtn, _deviceName);

            // Clears the min/max frame statistics so a new file does not inherit the previous
            // one's values.
            _fileRecordingData.ResetFrameData();

            _rfWriter = ImageFileFactory.OpenWrite(_openFilePath, engineeringHeader);
        }

        private void FireStatusChanged()
        {
            StatusChanged?.Invoke(this, new EventArgs());
        }
        
        private void SaveIMGXFrame()
        {
            // When paused, or before the first frame has arrived, nothing is written, but
            // SaveSingleFrame still keeps the file.
            if (!IsPaused && _currentFrame != null)
            {
                ImageFrame recordingFrame;
                lock (_frameLock)
                {
                    // The new ImageFrame is built inside the lock, so the writer never reads
                    // _currentFrame while OnVideoUpdate replaces it.
                    recordingFrame = new ImageFrame(_currentFrame);
                }

                _rfWriter.WriteFrame(recordingFrame);
            }
        }

        /// <summary>
        /// Called once per period: it updates the min/max statistics, writes the frame, starts the
        /// thumbnail on the first frame and counts frames.
        /// </summary>
        private void RecordCurrentFrame()
        {
            ImageFrame recordingFrame;
            try
            {
                // Stays null until the first OnVideoUpdate; periods without a frame are skipped
                // and the file stays marked as empty.
                if (_currentFrame != null)
                {
                    lock (_frameLock)
                    {
                        recordingFrame = new ImageFrame(_currentFrame);
                    }

                    _fileRecordingData.SetFrameData(recordingFrame.MetaData.MinTemp,
                        recordingFrame.MetaData.MaxTemp);

                    _rfWriter.WriteFrame(recordingFrame);

                    if (_isFirstFrame)
                    {
                        _isFirstFrame = false;
                        // The thumbnail is built on another task so the loop's timing is not
                        // delayed.
                        Task.Run(() => _recordingPreviewFrame = DevicesHelper.BuildThumbnailImage(recordingFrame));
                    }

                    _currentRecordingFrame++;
                }
            }
            catch (System.IO.IOException ioe)
            {
                ErrorLogService.Error(GetType(), "Error recording", ioe, nameof(RecordCurrentFrame));

                // Only disk-full errors end the recording; other I/O errors are logged and the
                // next period tries again.
                if (IsDiskFull(ioe))
                {
                    // Disk full error
                    // Send error to application to stop recording
                    StopRecording();
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error recording", ex, nameof(RecordCurrentFrame));
            }
        }

        /// <summary>
        /// Runs on a pool thread for the length of a recording.
        /// </summary>
        private void DoRecording()
        {
            lock (_recordingLock)
            {
                // A request already served or stopped while waiting for the lock does not start.
                if (!_startPending)
                {
                    return;
                }

                try
                {
                    // Set before the camera checks; every early return still passes through
                    // finally, which clears it again.
                    IsRecording = true;
                    _startPending = false;
                    _recordStopWatch = new Stopwatch();
                    _recordStopWatch.Start();

                    // A new token source for each recording, so a cancel from an earlier stop does
                    // not affect this one.
                    _recordingCts = new CancellationTokenSource();
                    var ct = _recordingCts.Token;

                    _camera = _deviceService.GetDevice(_deviceName) as CameraBase;
                    if (_camera == null)
                    {
                        ErrorLogService.Error(GetType(), @"Camera not found, unable to start recording", nameof(DoRecording));
                        // This return happens before any file exists, so there is nothing to
                        // close.
                        return;
                    }

                    // The status of a device can change from one moment to the next
                    // if the connection status is not Connected when we are ready to 
                    // record it means that frames will not be available
                    if (_camera.GetConnectionStatus() != DeviceLevel1Enumerations.ConnectionStatus.Connected)
                    {
                        return;
                    }

                    // Update the resolution in case a new calibration has been downloaded
                    int[] resolution = _camera.GetCameraResolution();
                    _videoSize = resolution[0] * resolution[1];

                    // The start time set here later becomes the recording's DateTime in the
                    // database.
                    _currentRecordingFrame = 0;
                    _recordingStartTime = DateTime.Now;


                    CreateRecordingFile();
                    // Set after the file is created; the first frame written clears it.
                    _isFirstFrame = true;
                    // Hook for derived classes, called once the file is open and before any frame
                    // is written.
                    RecordingFileCreated();
                    FireStatusChanged();
                    Stopwatch watch = new Stopwatch();
                    // Milliseconds per frame, e.g. 25 fps gives 40 ms.
                    double period = 1000 / _frameRate;
                    watch.Start();
                    while (IsRecording)
                    {
                        watch.Restart();
                        if (!IsPaused)
                        {
                            RecordCurrentFrame();
                        }

                        // Waits out the rest of the period, e.g. 40 − 15 = 25 ms. If writing took
                        // longer than a period, there is no wait and the next frame follows at
                        // once.
                        int timeout = (int)(period - watch.ElapsedMilliseconds);
                        if (timeout > 0)
                        {
                            // Returns early when StopRecording cancels the token.
                            ct.WaitHandle.WaitOne(timeout);
                        }
                    }

                    _recordingCts?.Dispose();
                    _recordingCts = null;
                    CloseRecordingFile();
                    FireStatusChanged();
                }
                catch (Exception ex)
                {
                    FireStatusChanged();
                    ErrorLogService.Error(GetType(), "Start recording failed", ex, nameof(DoRecording));
                }
                finally
                {
                    // Every way out clears IsRecording, so a later StartRecording can try again.
                    IsRecording = false;
                }
            }
        }

        protected virtual void RecordingFileCreated()
        {
        }

        /// <summary>
        /// Only these two codes count as a full disk; any other IOException lets the recording
        /// continue.
        /// </summary>
        private static bool IsDiskFull(Exception ex)
        {
            // 0x80070027 The disk is full
            // 0x80070070 The Device does not have enough space
            return ex.HResult == -2147024857 ||
                   ex.HResult == -2147024784;
        }
        #endregion

        #region IDisposable members

        /// <summary>
        /// Runs once. It stops frames from arriving and ends the recording loop, but does not wait
        /// for the worker to close its file.
        /// </summary>
        public virtual void Dispose()
        {
            if (!_disposed)
            {
                {
                    _disposed = true;

                    _videoService.VideoServerChanged -= OnVideoServerChanged;
                    _videoReceiver?.Dispose();
                    StopRecording();
                }
            }
        }

        #endregion

        public event EventHandler<EventArgs> StatusChanged;

        /// <summary>
        /// Pause and play do not close the file; the loop keeps its timing and only skips writing
        /// frames.
        /// </summary>
        public void PlayRecording()
        {
            IsPaused = false;
            FireStatusChanged();
        }

        public void PauseRecording()
        {
            IsPaused = true;
            FireStatusChanged();
        }

        private void CloseRecordingFile()
        {
            // The metadata, built from the device settings and the palette, is set before the
            // writer is disposed.
            if (_rfWriter != null)
            {
                _rfWriter.MetaData = new ImageFileMetaData(_deviceService.GetDeviceSettings(_deviceName),
                    _paletteSettings, new ApplicationMetaData());
                _rfWriter.Dispose();
                _rfWriter = null;
            }

            // If the recording ended quickly then discard the file
            if (_isFirstFrame)
            {
                try
                {
                    System.IO.File.Delete(_openFilePath);
                }
                catch (Exception ex)
                {
                    ErrorLogService.Error(GetType(), "Error deleting unused recording file", ex, nameof(CloseRecordingFile));
                }
            }
            else if (!_recordingSettings.IsSingleFrame)
            {
                // Duration is the frame count held by _fileRecordingData divided by the frame
                // rate, truncated: 755 frames at 25 fps gives 30 seconds.
                var recording = new DALTATO.Common.EntityDataModel.Recording
                {
                    CameraType = (int)_camera.GetCameraType(),
                    DateTime = _recordingStartTime,
                    Path = _openFilePath,
                    PreviewImage = _recordingPreviewFrame,
                    MaxTemp = _fileRecordingData.Max,
                    MinTemp = _fileRecordingData.Min,
                    FrameRate = _frameRate,
                    Duration = _frameRate > 0 ? (long?)(_fileRecordingData.Count / _frameRate) : 0,
                    Label = "",
                    DeviceName = _deviceName,
                    IsTriggered = 0
                };

                // The database insert runs in the background so closing the file does not wait on
                // it.
                Task.Run(() =>
                {
                    _recordingDB.AddRecording(recording);
                });
            }
        }

        private void OnVideoServerChanged(object sender, VideoServerChangedEventArgs e)
        {
            if (e.Name == _deviceName)
            {
                SetVideoReceiver();
            }
        }

        /// <summary>
        /// The old subscription is dropped before subscribing again, so frames are never delivered
        /// twice; without a receiver it stays null until the next server change.
        /// </summary>
        private void SetVideoReceiver()
        {
            // the camera might come online later so if were subscribed look again
            if (_videoReceiver != null)
            {
                _videoReceiver.Dispose();
                _videoReceiver = null;
            }

            var vr = _videoService.GetReceiver(_deviceName);
            if (vr != null)
            {
                _videoReceiver = vr.Subscribe(this);
            }
        }
    }
}

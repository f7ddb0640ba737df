using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Recording;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;
using DalneTec.Devices.Api.Level1;

namespace DalneTec.Devices.Api.Level2;

/// <summary>
/// Plays a recorded image file (the frame files ImageFileFactory opens) as a camera. The playback
/// thread moves the frame position at the frame rate times the playback speed; the camera's live
/// stream takes each new position's frame through ReadFrame, so the frame is processed with the
/// playback emissivity, background and frame integration and reaches the video server like a live
/// camera's. A playback view registers one of these per player under the name "PlayerN".
/// </summary>
[Export(typeof(Device))]
[DeviceMetaData(DeviceType = PlaybackDeviceConstants.DeviceType, IsTransient = true)]
public class PlaybackDevice : CameraBase, IPlaybackDevice
{
    /// <summary>
    /// Guards the reader and the frame at the current position, which the playback thread, the
    /// callers' seeks and the live stream use.
    /// </summary>
    private readonly object _fileLock = new object();
    private readonly object _stateLock = new object();
    private readonly ManualResetEventSlim _stopPlayback = new ManualResetEventSlim();

    private IImageFileReader _reader;
    private string _filePath;
    private ImageFrame _positionFrame;
    private int _positionCount;
    private int _lastFrame;
    private int _currentFrameIndex;
    private bool _isPaused = true;
    private Thread _playbackThread;

    public event EventHandler<FramePositionChangedEventArgs> FramePositionChanged;
    public event EventHandler<PlaybackStateChangedEventArgs> PlaybackStateChanged;
    public event EventHandler<FileLoadedChangedEventArgs> FileLoadedChanged;

    /// <summary>
    /// None: playback devices are made by the playback views, not added by the user.
    /// </summary>
    public override IEnumerable<SupportedDevice> SupportedDevices => new List<SupportedDevice>();

    public override string TagIdPrefix => _tagIdPrefix;

    public string CurrentFilePath => _filePath;

    public ImageFileMetaData CurrentMetaData => _reader?.MetaData;

    public int TotalFrameCount => _reader?.FrameCount ?? 0;

    public int ImageWidth => (int)_imageWidth;

    public int ImageHeight => (int)_imageHeight;

    public double FileFrameRate => _reader?.Header.FrameRate ?? 0;

    public double PlaybackSpeed { get; set; } = 1.0;

    public bool IsLooping { get; set; }

    public bool IsPaused => _isPaused;

    public bool IsFileLoaded => _reader != null;

    public int CurrentFrameIndex
    {
        get => _currentFrameIndex;
        set => SeekToFrame(value);
    }

    #region Playback

    /// <summary>
    /// Opens the file and shows its first frame, paused. A file that cannot be read, or has no
    /// frames or no frame rate, is not loaded and the previous file stays.
    /// </summary>
    public bool LoadFile(string filePath)
    {
        IImageFileReader reader = null;
        TemperatureCorrection correction;
        ImageFrame firstFrame = null;
        TemperatureLUT frameLUT;

        try
        {
            reader = ImageFileFactory.OpenRead(filePath);

            // The frame rate divides the playback times, so a file without one cannot be played.
            if (reader.FrameCount == 0 || reader.Header.FrameRate == 0)
            {
                ErrorLogService.Error(GetType(), $"Playback file '{filePath}' has no frames or no frame rate", nameof(LoadFile));
                reader.Dispose();
                return false;
            }

            // The correction undoes only the window transmission the file records; the first
            // frame gives the emissivity, background and ambient the frames are shown with.
            correction = TemperatureCorrectionFactory.GetTemperatureCorrectionInstance(reader.Header.CameraType,
                reader.Header.CalLabel1, reader.Header.CalLabel2, reader.Header.ImageWidth, reader.Header.ImageHeight);
            correction.SetRawInputModifiers(1, reader.Header.WindowTransmission / 1000.0, false, 0);
            reader.ReadFrame(0, ref firstFrame);
            frameLUT = new TemperatureLUT(correction, firstFrame.MetaData.Emissivity, firstFrame.MetaData.BgTempC,
                BackgroundMode.Manual, firstFrame.AmbientC);
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), $"Cannot load playback file '{filePath}'", ex, nameof(LoadFile));
            reader?.Dispose();
            return false;
        }

        Pause();

        lock (_fileLock)
        {
            _reader?.Dispose();
            _reader = reader;
            _filePath = filePath;
            _imageWidth = reader.Header.ImageWidth;
            _imageHeight = reader.Header.ImageHeight;
            _cameraMinTempRangeC = reader.Header.CameraMinTempC;
            _cameraMaxTempRangeC = reader.Header.CameraMaxTempC;
            _temperatureCorrection = correction;
            _emissivity = firstFrame.MetaData.Emissivity;
            _backgroundTemperatureC = firstFrame.MetaData.BgTempC;
            _backgroundMode = BackgroundMode.Manual;
            _cameraTemperatureC = firstFrame.AmbientC;
            _frameLUT = frameLUT;
        }

        SeekToFrame(0);
        FileLoadedChanged?.Invoke(this, new FileLoadedChangedEventArgs(true));
        return true;
    }

    public void Play()
    {
        lock (_stateLock)
        {
            if (!IsFileLoaded || !_isPaused)
                return;

            _isPaused = false;
            _stopPlayback.Reset();
            _playbackThread = new Thread(RunPlayback) { IsBackground = true, Name = $"Playback ({TagIdPrefix})" };
            _playbackThread.Start();
        }

        PlaybackStateChanged?.Invoke(this, new PlaybackStateChangedEventArgs(true));
    }

    /// <summary>
    /// Returns once the playback thread has stopped, so no position follows it.
    /// </summary>
    public void Pause()
    {
        Thread playbackThread;
        lock (_stateLock)
        {
            if (_isPaused)
                return;

            _isPaused = true;
            playbackThread = _playbackThread;
        }

        _stopPlayback.Set();
        playbackThread.Join();
        PlaybackStateChanged?.Invoke(this, new PlaybackStateChangedEventArgs(false));
    }

    /// <summary>
    /// Positions outside the file are ignored, so stepping past either end does nothing.
    /// </summary>
    public void SeekToFrame(int frameIndex)
    {
        lock (_fileLock)
        {
            if (_reader == null || frameIndex < 0 || frameIndex >= _reader.FrameCount)
                return;

            ImageFrame frame = null;
            _reader.ReadFrame(frameIndex, ref frame);
            // The reader fills the same buffers on every read, so the frame is kept as a copy.
            _positionFrame = new ImageFrame(frame);
            _positionCount++;
            _currentFrameIndex = frameIndex;
        }

        FramePositionChanged?.Invoke(this, new FramePositionChangedEventArgs(frameIndex));
    }

    public void StepForward() => SeekToFrame(_currentFrameIndex + 1);

    public void StepBackward() => SeekToFrame(_currentFrameIndex - 1);

    public void GoToStart() => SeekToFrame(0);

    public void GoToEnd() => SeekToFrame(TotalFrameCount - 1);

    public TimeSpan GetEstimatedDuration() => TimeSpan.FromSeconds(TotalFrameCount / GetFrameRate());

    public TimeSpan GetCurrentPlaybackTime() => TimeSpan.FromSeconds(_currentFrameIndex / GetFrameRate());

    /// <summary>
    /// A copy of the frame last shown, with the temperatures the live stream worked out; null
    /// before the stream has run.
    /// </summary>
    public ImageFrame GetCurrentFrame()
    {
        ImageFrame frame = GetImageFrame();
        if (frame == null)
            return null;

        int lockId = frame.LockBuffers();
        try
        {
            return new ImageFrame(frame);
        }
        finally
        {
            frame.ReleaseLock(lockId);
        }
    }

    /// <summary>
    /// A file that recorded no start time gives its creation time.
    /// </summary>
    public DateTime GetRecordingStartTime()
    {
        long ticks = _reader.Header.DateTimeTicks;
        return ticks == 0 ? File.GetCreationTime(_filePath) : new DateTime(ticks);
    }

    /// <summary>
    /// Frames are timed from the start of the run, so late wake-ups do not add up; the rate and
    /// speed are read for every frame, so a change takes effect at once.
    /// </summary>
    private void RunPlayback()
    {
        Stopwatch stopwatch = Stopwatch.StartNew();
        double dueMs = 0;

        try
        {
            while (true)
            {
                dueMs += 1000 / (GetFrameRate() * PlaybackSpeed);
                double waitMs = Math.Max(0, dueMs - stopwatch.Elapsed.TotalMilliseconds);
                if (_stopPlayback.Wait(TimeSpan.FromMilliseconds(waitMs)))
                    return;

                int nextFrame = _currentFrameIndex + 1;
                if (nextFrame >= TotalFrameCount)
                {
                    if (!IsLooping)
                    {
                        // Playback stops at the last frame.
                        EndPlayback();
                        return;
                    }

                    nextFrame = 0;
                }

                SeekToFrame(nextFrame);
            }
        }
        catch (Exception ex)
        {
            // A frame that cannot be read, as in a file cut short, ends playback where it is.
            ErrorLogService.Error(GetType(), "Error playing back file", ex, nameof(RunPlayback));
            EndPlayback();
        }
    }

    /// <summary>
    /// The playback thread stopping by itself, unless a pause already stops it.
    /// </summary>
    private void EndPlayback()
    {
        lock (_stateLock)
        {
            if (_isPaused)
                return;

            _isPaused = true;
        }

        PlaybackStateChanged?.Invoke(this, new PlaybackStateChangedEventArgs(false));
    }

    #endregion

    #region Camera

    /// <summary>
    /// Hands the frame at the current position to the live stream once after each change of
    /// position or of emissivity or background, as a camera hands a new frame.
    /// </summary>
    protected override bool ReadFrame(ImageFrame frame)
    {
        lock (_fileLock)
        {
            if (_positionFrame == null || _lastFrame == _positionCount)
                return false;

            // A pool frame of an earlier file's size: the stream resizes it before the next read.
            if (frame.BufferSize != _positionFrame.BufferSize)
                return false;

            _lastFrame = _positionCount;
            Array.Copy(_positionFrame.FrameData.RawValues, frame.FrameData.RawValues, frame.BufferSize);
            _cameraTemperatureC = _positionFrame.AmbientC;
            _thermocoupleTemperatureC = _positionFrame.ThermocoupleTempC;
            _thermocoupleStatus = (ThermocoupleStatus)_positionFrame.ThermocoupleStatus;
            return true;
        }
    }

    /// <summary>
    /// The stream reads at least as often as playback moves.
    /// </summary>
    protected override int GetStreamingFrameRate() => (int)Math.Ceiling(GetFrameRate() * PlaybackSpeed);

    /// <summary>
    /// A file player has no link to lose: it is connected as soon as it is asked to be.
    /// </summary>
    protected override void ConnectToCamera()
    {
        _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Connected;
    }

    /// <summary>
    /// Stops playback and closes the file.
    /// </summary>
    protected override void DisconnectFromCamera()
    {
        Pause();

        if (!IsFileLoaded)
            return;

        lock (_fileLock)
        {
            _reader.Dispose();
            _reader = null;
            _filePath = null;
            _positionFrame = null;
        }

        FileLoadedChanged?.Invoke(this, new FileLoadedChangedEventArgs(false));
    }

    protected override CameraFeatureFlags GetCameraFeatures() => CameraFeatureFlags.None;

    protected override IEnumerable<CommsSettings> Discovery() => new List<CommsSettings>();

    public override string GetDeviceType() => PlaybackDeviceConstants.DeviceType;

    public override Cameras GetCameraType() => Cameras.PlaybackDevice;

    public override string GetFirmwareVersion() => string.Empty;

    public override Type GetCommsType() => typeof(TCPCommsSettings);

    public override void SetCommsSettings(CommsSettings commsSettings)
    {
        _tcpCommsSettings = commsSettings as TCPCommsSettings;
        _tagIdPrefix = commsSettings.UserDeviceName;
    }

    public override string Tunnel(string password, string command) => string.Empty;

    public override void SaveSettings()
    {
    }

    /// <summary>
    /// The playback frame rate: the one set, or the file's while none is (0).
    /// </summary>
    public override double GetFrameRate() => _frameRate > 0 ? _frameRate : FileFrameRate;

    public override void SetFrameRate(double frameRate)
    {
        _frameRate = frameRate;
    }

    /// <summary>
    /// The ambient temperature recorded with the frame last shown.
    /// </summary>
    public override double GetCameraTemperature() => _cameraTemperatureC;

    public override DateTime GetCameraCalibrationDate() => DateTime.MinValue;

    public override double GetEmissivity() => _emissivity;

    /// <summary>
    /// The emissivity, background and background mode go into the temperature table from the
    /// next frame the stream processes. The frame at the current position is handed on again, so
    /// a paused player shows it with the new values.
    /// </summary>
    public override void SetEmissivity(double emissivity)
    {
        _emissivity = emissivity;
        _lastFrame = -1;
    }

    public override double GetBackgroundTemperature() => _backgroundTemperatureC;

    public override void SetBackgroundTemperature(double temperature)
    {
        _backgroundTemperatureC = temperature;
        _lastFrame = -1;
    }

    public override BackgroundMode GetBackgroundTemperatureMode() => _backgroundMode;

    public override void SetBackgroundTemperatureMode(BackgroundMode temperatureMode)
    {
        _backgroundMode = temperatureMode;
        _lastFrame = -1;
    }

    public override int[] GetCameraResolution() => new[] { ImageWidth, ImageHeight };

    public override string GetCalibrationLabel(int calibrationLabelNum)
    {
        if (_reader == null)
            return string.Empty;

        return calibrationLabelNum == 2 ? _reader.Header.CalLabel2 : _reader.Header.CalLabel1;
    }

    /// <summary>
    /// The window transmission the file recorded; it is the file's and is not set.
    /// </summary>
    public override double GetWindowTransmissionFactor() => (_reader?.Header.WindowTransmission ?? 1000) / 1000.0;

    public override void SetWindowTransmissionFactor(double transmissionFactor)
    {
    }

    public override string GetCameraMacAddress() => string.Empty;

    public override void SetIPAddress(bool isDhcp, IPAddress iPAddress, IPAddress subnetMask)
    {
    }

    #endregion
}

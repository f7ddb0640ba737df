/*
 * Turns live thermal frames from one device into 32-bit color images and sends them at a fixed
 * rate to an ffmpeg-backed stream. Frames arrive through OnVideoUpdate on the video receiver
 * subscription. ApplyColorPalette maps each deci-Kelvin value through a 65536-entry lookup table
 * into the back buffer. A separate thread in StreamServerLoop sizes that buffer, creates the
 * FfmpegWrapper and writes the buffer once per frame interval, and it rebuilds the wrapper when
 * the process exits, a write fails or a restart is flagged. Changes to settings, view panes and
 * video servers re-read the device, the palette source and the subscription.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Controls;
using DalneTec.Common;
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
namespace DalneTec.Processors
{
    public class MediaStreamProcessor : IVideoObserver, IDisposable
    {

        private CameraBase _camera = null;
        private SettingsBase _settings;
        private MediaStreamSettings _streamSettings;
        private DeviceService _deviceService;
        private string _deviceName;
        private VideoService _videoService;
        /// <summary>
        /// Holds the subscription token returned by SubscribeObserver; disposing it ends frame
        /// delivery to this object.
        /// </summary>
        private IDisposable _videoReceiver;
        private readonly IViewService _viewService;

        private bool _disposed;
        private bool _streamEnabled;
        /// <summary>
        /// Set by the stream thread when it leaves its loop, so that StreamEnabled knows a new
        /// thread must be started.
        /// </summary>
        private bool _streamThreadExited;
        private bool _newFrame = false;
        /// <summary>
        /// Default frame size, kept until CreateStreamResources reads a camera resolution whose two
        /// entries are both positive.
        /// </summary>
        int[] _frameDims = new int[] { 640, 480 };

        private Thread _streamInputThread;
        private int _streamFramerate = 20;
        /// <summary>
        /// When true, the inner write loop breaks, and the outer loop clears the flag, disposes the
        /// wrapper and builds a new one after its one-second wait. It starts true, and the
        /// StreamFramerate setter and settings changes set it again.
        /// </summary>
        private bool _streamRestart = true;
        /// <summary>
        /// Holds one frame at four bytes per pixel. _streamBackbufferIntSize is the pixel count and
        /// _streamBackbufferSize the byte count, so 640 x 480 gives 307200 pixels and 1228800
        /// bytes.
        /// </summary>
        private byte[] _streamBackBuffer;
        private byte[] _streamBuffer;
        private int _streamBackbufferSize;
        private int _streamBackbufferIntSize;
        private FfmpegWrapper _ffmpegWrapper;

        /// <summary>
        /// Turning streaming on starts a thread only if none exists or the previous one has
        /// finished. Turning it off lets the loop exit at its next check of the flag and disposes
        /// the current ffmpeg wrapper.
        /// </summary>
        public bool StreamEnabled
        {
            get { return _streamEnabled; }
            set
            {
                // Once disposed the value is frozen, so no new stream thread can be started.
                if (_disposed)
                    return;

                if(_streamEnabled == value)
                {
                    return;
                }
                _streamEnabled = value;
                if(_streamEnabled)
                {
                    if(_streamInputThread == null || _streamThreadExited)
                    {
                        _streamInputThread = new Thread(StreamServerLoop);
                        _streamInputThread.Start();
                        _streamThreadExited = false;
                    }
                }
                else
                {
                    _ffmpegWrapper?.Dispose();
                }
            }
        }
        private readonly PaletteSettings _paletteSettings = new PaletteSettings();
        private readonly ImageHelper _imageHelper = new ImageHelper();
        /// <summary>
        /// _calcPalMin and _calcPalMax hold the deci-Kelvin range the current lookup table was
        /// built for, so the table is rebuilt only when that range changes.
        /// </summary>
        private int[] _streamBasePal;
        private ushort _calcPalMin;
        private ushort _calcPalMax;
        /// <summary>
        /// Indexed by any ushort deci-Kelvin value, so every possible reading maps to a color with
        /// no bounds check.
        /// </summary>
        private int[] _fullPalette = new int[65536];
        private IPaletteConfiguration _paletteConfiguration;
        /// <summary>
        /// Accepts 1 to 30 frames per second; other values are logged and ignored. Any valid value,
        /// even an unchanged one, flags a restart and disposes the wrapper, so the stream is
        /// recreated at that rate.
        /// </summary>
        public int StreamFramerate
        {
            get { return _streamFramerate; }
            set
            {
                if (value < 1 || value > 30)
                {
                    ErrorLogService.Error(typeof(MediaStreamProcessor), "Stream framerate is invalid", nameof(StreamFramerate));
                    return;
                }
                _streamFramerate = value;
                _streamRestart = true;
                _ffmpegWrapper?.Dispose();
            }
        }

        /// <summary>
        /// StreamEnabled may start the stream thread before the palette source and video
        /// subscription are set. Until frames arrive, that thread sends the back buffer as it was
        /// filled.
        /// </summary>
        public MediaStreamProcessor(SettingsBase settings, DeviceService deviceService, VideoService videoService, IViewService viewService)
        {
            _settings = settings;
            _videoService = videoService;
            _deviceService = deviceService;
            _viewService = viewService;

            _viewService.AddViewsToPane += ViewService_AddViewsToPane;
            _viewService.RemoveViewFromPane += ViewService_RemoveViewFromPane;

            _streamSettings = _settings.MediaStreamSettings;
            _settings.SettingChanged += Settings_SettingChanged;
            _videoService.VideoServerChanged += VideoService_VideoServerChanged;
          
            StreamFramerate = _streamSettings.StreamFramerate;
            _deviceName = _streamSettings.DeviceName;
            StreamEnabled = _streamSettings.IsEnabled;
            // This is null when the device has no live imager view or the view is not an
            // IPaletteConfiguration; GetPaletteSettings then supplies default settings.
            _paletteConfiguration = _viewService.GetImagerLiveView(_deviceName) as IPaletteConfiguration;
            SetVideoReceiver();
        }
        private void ViewService_AddViewsToPane(ContentControl contentControl, ViewConfiguration viewConfiguration)
        {
            SetPaletteConfiguration(viewConfiguration);
        }

        private void ViewService_RemoveViewFromPane(ViewConfiguration viewConfiguration)
        {
            SetPaletteConfiguration(viewConfiguration);
        }

        /// <summary>
        /// Reacts only to live imager views of the streamed device. Both adding and removing a view
        /// query the view service again, so after a removal the result can be null and default
        /// settings are used.
        /// </summary>
        private void SetPaletteConfiguration(ViewConfiguration viewConfiguration)
        {
            if (viewConfiguration.ViewType == Common.Enumerations.DisplayView.ImagerLive && viewConfiguration.DeviceName == _deviceName)
            {
                _paletteConfiguration = _viewService.GetImagerLiveView(_deviceName) as IPaletteConfiguration;
            }
        }

        private PaletteSettings GetPaletteSettings()
        {
            return _paletteConfiguration?.GetPaletteSettings() ?? new PaletteSettings();
        }

        /// <summary>
        /// Only a MediaStreamSettings change is handled. _streamRestart is set so a running loop
        /// picks up new options such as listen mode or the RTMP client, even when the enabled state
        /// and framerate are unchanged. The receiver is resubscribed every time.
        /// </summary>
        private void Settings_SettingChanged(object sender, SettingChangedEventArgs e)
        {
            if(e.SettingName == nameof(SettingsBase.MediaStreamSettings))
            {
                _streamSettings = _settings.MediaStreamSettings;
                _streamRestart = true;
                StreamEnabled = _streamSettings.IsEnabled;
                StreamFramerate = _streamSettings.StreamFramerate;
                if (_streamSettings.DeviceName != _deviceName)
                {
                    _deviceName = _streamSettings.DeviceName;
                    _paletteConfiguration = _viewService.GetImagerLiveView(_deviceName) as IPaletteConfiguration;
                }
                SetVideoReceiver();
            }
        }
        private void StreamServerLoop()
        {
            _streamThreadExited = false;
            Stopwatch frameStopwatch = new();
            while (_streamEnabled)
            {
                // Each attempt waits one second. If the camera or settings are unavailable it
                // waits three more, so a missing camera is polled about every four seconds.
                Thread.Sleep(1000);
                if(!CreateStreamResources())
                {
                    Thread.Sleep(3000);
                    continue;
                }
                // The dimensions are read after CreateStreamResources, so the encoder gets the
                // same frame size as the buffer.
                _ffmpegWrapper = FfmpegWrapper.CreateStream(_streamFramerate, _frameDims[0], _frameDims[1], _streamSettings.IsListenMode, _streamSettings.RtmpClient);
                _ffmpegWrapper.StartProcess();
                frameStopwatch.Restart();
                // The interval is in whole milliseconds after truncation: 20 fps gives 50 ms, and
                // 30 fps gives 33 ms.
                int currentInterval = (int)((1000.0 / (double)StreamFramerate) * 1.0);
                var framecounter = 0;
                while (_streamEnabled)
                {
                    if (_ffmpegWrapper.HasProcessExited || _streamRestart)
                    {
                        break;
                    }
                    // This is the count of whole intervals since the stopwatch started. At 50 ms,
                    // a reading of 160 ms gives 3; with framecounter at 2, one frame is sent and
                    // the counter becomes 3.
                    Int64 elapsedMs = frameStopwatch.ElapsedMilliseconds / currentInterval;
                    if (elapsedMs > framecounter)
                    {
                        framecounter++;
                        //Restart timer if it has missed 2 frames
                        if (elapsedMs - framecounter > 2)
                        {
                            // If a stall lets the quotient reach 6 while the counter is 2, the
                            // counter becomes 3 and the gap of 3 exceeds 2. Timing then restarts
                            // from zero rather than sending the missed frames one per 5 ms pass.
                            frameStopwatch.Restart();
                            framecounter = 0;
                        }
                        // Sends the whole buffer as it stands, repeating the last frame if none
                        // arrived. Any exception ends this wrapper's pass, and the outer loop then
                        // disposes it and creates another.
                        try
                        {
                            _ffmpegWrapper.WriteToStream(_streamBackBuffer, 0, _streamBackbufferSize);
                        }
                        catch (System.IO.IOException)
                        {
                            break;
                        }
                        catch
                        {
                            //Expecting exception when a process terminates abruptly 
                            break;
                        }
                    }
                    // The polling step means a frame can be written up to about 5 ms after its
                    // interval is due.
                    Thread.Sleep(5);
                }
                // Clears the restart request this pass consumed and releases the wrapper before
                // the next one is created.
                _streamRestart = false;
                _ffmpegWrapper?.Dispose();
            }
            _streamThreadExited = true;
        }

        /// <summary>
        /// Returns false without touching the buffers when the settings, the device service or a
        /// CameraBase with the configured name is missing, or when streaming was turned off
        /// meanwhile. Buffers are reallocated only when the byte size changes; for example, 320 x
        /// 240 gives 307200 bytes instead of 1228800.
        /// </summary>
        private unsafe bool CreateStreamResources()
        {
            if (_streamSettings == null)
            {
                return false;
            }
            if (_deviceService == null)
            {
                return false;
            }
            CameraBase camera;
            camera = _deviceService.GetDevice(_deviceName) as CameraBase; 
            if (camera == null)
            {
                return false;
            }
            if (!_streamEnabled)
            {
                return false;
            }
            _camera = camera;
            var cameraDims = _camera.GetCameraResolution();
            // A resolution with fewer than two entries or a non-positive dimension keeps the
            // previous size.
            if (cameraDims.Length > 1)
            {
                if (cameraDims[0] > 0 && cameraDims[1] > 0)
                {
                    _frameDims = cameraDims;
                }
            }
            _streamBackbufferIntSize = _frameDims[0] * _frameDims[1];
            _streamBackbufferSize = _streamBackbufferIntSize * 4;
            if (_streamBackBuffer == null || _streamBackBuffer.Length != _streamBackbufferSize)
            {
                _streamBackBuffer = new byte[_streamBackbufferSize];
                _streamBuffer = new byte[_streamBackbufferSize];
                // New buffers are filled with the first color of the base palette, or zero before
                // any palette exists, so the stream shows a uniform image until frames arrive.
                fixed (void* p = &_streamBackBuffer[0])
                {
                    int* ip = (int*)p;
                    int basePalValue = _streamBasePal == null ? 0 : _streamBasePal[0];
                    for (int i = 0; i < _streamBackbufferIntSize; i++)
                    {
                        ip[i] = basePalValue;
                    }
                }
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveOptimization)]
        private unsafe void ApplyColorPalette(PaletteSettings paletteSettings, ImageFrame imageFrame)
        {
            _paletteSettings.PaletteRangeMinC = paletteSettings.PaletteRangeMinC;
            _paletteSettings.PaletteRangeMaxC = paletteSettings.PaletteRangeMaxC;
            // In continuous auto mode the range comes from the frame's own metadata, converted to
            // whole degrees by an int cast.
            if (paletteSettings.PaletteState == Common.Enumerations.PaletteState.ContinousAuto)
            {
                _paletteSettings.PaletteRangeMinC = (int)imageFrame.MetaData.AutoPaletteMinC;
                _paletteSettings.PaletteRangeMaxC = (int)imageFrame.MetaData.AutoPaletteMaxC;
            }
            ushort minTk = TemperatureConverter.ConvertCelsiusToDeciKelvin(_paletteSettings.PaletteRangeMinC);
            ushort maxTk = TemperatureConverter.ConvertCelsiusToDeciKelvin(_paletteSettings.PaletteRangeMaxC);

            // A null base palette means none has been built yet, so the first call always builds
            // it.
            var paletteChanged = _streamBasePal == null;
            if (_paletteSettings.IsPaletteInverted != paletteSettings.IsPaletteInverted)
            {
                _paletteSettings.IsPaletteInverted = paletteSettings.IsPaletteInverted;
                paletteChanged = true;
            }
            if (_paletteSettings.SelectedPalette != paletteSettings.SelectedPalette)
            {
                _paletteSettings.SelectedPalette = paletteSettings.SelectedPalette;
                paletteChanged = true;
            }
            if (_paletteSettings.SplitMidLevel != paletteSettings.SplitMidLevel)
            {
                _paletteSettings.SplitMidLevel = paletteSettings.SplitMidLevel;
                paletteChanged = true;
            }
            if (_paletteSettings.SplitTopLevel != paletteSettings.SplitTopLevel)
            {
                _paletteSettings.SplitTopLevel = paletteSettings.SplitTopLevel;
                paletteChanged = true;
            }
            if (paletteChanged)
            {
                _streamBasePal = ColorTable.CreatePalette(_paletteSettings.SelectedPalette, _paletteSettings.IsPaletteInverted, _paletteSettings.SplitTopLevel, _paletteSettings.SplitMidLevel);
            }

            if (minTk != _calcPalMin || maxTk != _calcPalMax || paletteChanged)
            {
                _imageHelper.GeneratePaletteLUT(ref _fullPalette, _paletteSettings, _streamBasePal);
                _calcPalMin = minTk;
                _calcPalMax = maxTk;
            }

            // The loop trusts that width times height does not exceed the deci-Kelvin array;
            // OnVideoUpdate checks the frame length first. The back buffer is checked here, since
            // the stream thread can replace it after that check.
            int frameArea = imageFrame.MetaData.FrameHeight * imageFrame.MetaData.FrameWidth;
            var dest = _streamBackBuffer;
            if (dest == null || frameArea * 4 > dest.Length)
            {
                return;
            }

            fixed (void* destRGBPtr = dest)
            fixed (ushort* deciKPtr = imageFrame.FrameData.DeciKValues)
            fixed (int* paletteColorOut = _fullPalette)
            {
                int* destIntPtr = (int*)destRGBPtr;
                ushort* deciKValues = deciKPtr;

                // Each pixel's deci-Kelvin value indexes the lookup table directly, and the packed
                // 32-bit color is stored at the same pixel position.
                for (int i = 0; i < frameArea; i++)
                {
                    destIntPtr[i] = paletteColorOut[deciKValues[i]];
                }
            }
        }

        /// <summary>
        /// The previous subscription is always dropped first, so a null name or an unknown receiver
        /// leaves no feed. A new subscription also disposes the current ffmpeg wrapper.
        /// </summary>
        private void SetVideoReceiver()
        {
            if(_videoReceiver != null)
            {
                _videoReceiver.Dispose();
                _videoReceiver = null;
            }
            if (_deviceName == null)
                return;
            var receiver = _videoService.GetVideoReceiver(_deviceName);
            if (receiver != null)
            {
                _videoReceiver = receiver.SubscribeObserver(this);
                _ffmpegWrapper?.Dispose();
            }
        }

        /// <summary>
        /// The _disposed flag makes repeated calls do nothing. Clearing _streamEnabled makes the
        /// stream thread leave both loops at its next check; the thread is not joined, so it can
        /// still finish its current pass after this returns.
        /// </summary>
        public void Dispose()
        {
            if(_disposed == false)
            {
                _disposed = true;
                _streamEnabled = false; //To stop thread
                _ffmpegWrapper?.Dispose();
                if(_videoReceiver != null)
                {
                    _videoReceiver.Dispose();
                    _videoReceiver = null;
                }
                _settings.SettingChanged -= new EventHandler<SettingChangedEventArgs>(Settings_SettingChanged);
                _videoService.VideoServerChanged -= VideoService_VideoServerChanged;
                _viewService.AddViewsToPane -= ViewService_AddViewsToPane;
                _viewService.RemoveViewFromPane -= ViewService_RemoveViewFromPane;
            }
        }

        /// <summary>
        /// Runs for each frame from the subscribed receiver. Frames are dropped until a palette
        /// source or base palette exists, and whenever the pixel count differs from the buffer's.
        /// Before the stream thread has sized the buffer the expected count is zero, so those
        /// frames are dropped too.
        /// </summary>
        public void OnVideoUpdate(string serverName, ImageFrame imageFrame)
        {
            if(_streamBasePal == null && _paletteConfiguration == null)
            {
                return;
            }
            if(_streamSettings == null)
            {
                return;
            }
            if(imageFrame.FrameData.Length != _streamBackbufferIntSize)
            {
                return;
            }
            ApplyColorPalette(GetPaletteSettings(), imageFrame);
            _newFrame = true;
        }

        /// <summary>
        /// Resubscribes only when the changed server carries the streamed device's name.
        /// </summary>
        private void VideoService_VideoServerChanged(object sender, VideoServerChangedEventArgs e)
        {
            if(e.Name == _deviceName)
            {
                SetVideoReceiver();
            }
        }
    }
}

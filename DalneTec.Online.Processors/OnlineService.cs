/*
 * Serves camera data over gRPC by observing each video server except the two named glass
 * processors, and keeping, per server, the latest frame, a JPEG encoder and a pixel buffer in a
 * concurrent cache. Video callbacks replace the cached frame under a lock and signal a per-cache
 * task. GetFrame streams wait on that task, colour the frame with the viewer's palette and
 * compress it to JPEG with temperature and ROI statistics attached. The unary calls read the
 * device, view and settings services for camera lists, pixel temperatures, palette, rotation, ROI
 * layout and a guest password check.
 */
using Google.Protobuf;
using Grpc.Core;
using DalneTec.Common;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Communication.Grpc;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.UI.Wpf;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TurboJpegWrapper;
using Enumerations = DalneTec.Common.Enumerations;

namespace DalneTec.Online.Processors;

public partial class OnlineService : GrpcOnlineService.GrpcOnlineServiceBase, IVideoObserver, IDisposable
{
    private readonly ImageHelper _imageHelper = new ImageHelper();
    private readonly DeviceService _deviceService;

    private readonly VideoService _videoService;

    private readonly SettingsBase _settings;

    /// <summary>
    /// Keyed by video server name; each entry owns its video subscription, which must be disposed
    /// whenever the entry is removed or replaced.
    /// </summary>
    private readonly ConcurrentDictionary<string, VideoProcessingCache> _cameraCache;

    private readonly ViewService _viewService;

    private bool _disposed = false;

    /// <summary>
    /// Per-server state shared by the video callback and any number of GetFrame streams; the frame
    /// and pixel buffer are changed and read under a lock on the instance.
    /// </summary>
    private class VideoProcessingCache
    {
        private ImageFrame? _currentFrame;

        /// <summary>
        /// RunContinuationsAsynchronously keeps awaiting streams from resuming on the video thread
        /// that calls SignalFrame.
        /// </summary>
        private TaskCompletionSource<bool> _nextFrame = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        // Completed when the next frame arrives; every waiting stream sees the same signal.
        public Task NextFrame => Volatile.Read(ref _nextFrame).Task;

        public void SignalFrame()
        {
            // Swaps in a fresh source first and then completes the old one, so streams that took
            // NextFrame before the swap wake up while later readers wait for the following frame.
            Interlocked.Exchange(ref _nextFrame, new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously)).TrySetResult(true);
        }

        public VideoProcessingCache(IDisposable receiver, CameraBase cameraBase)
        {
            Receiver = receiver;
            CameraBase = cameraBase;
            Encoder = new TJCompressor();
            BmpData = Array.Empty<byte>();
        }

        public IDisposable Receiver { get; }

        public CameraBase CameraBase { get; }

        public ImageFrame? CurrentFrame
        {
            get => _currentFrame;
            set
            {
                _currentFrame = value;                
                // BmpData holds four bytes per pixel for 32-bit ARGB, so 640 x 480 gives 1,228,800
                // bytes; it is reallocated only when that size changes, so same-sized frames reuse
                // one buffer.
                var size = _currentFrame.MetaData.FrameWidth * _currentFrame.MetaData.FrameHeight * 4;
                if (BmpData.Length != size)
                    BmpData = new byte[size];
            }
        }

        public byte[] BmpData { get; private set; }

        public ushort CalcPalMin { get; set; }

        public ushort CalcPalMax { get; set; }

        public int[] BasePalette { get; set; }

        public int[] FullPalette { get; private set; } = new int[65536];

        public PaletteSettings PaletteSettings { get; private set; } = new PaletteSettings();

        public TJCompressor Encoder { get; }
    }

    public OnlineService(VideoService videoService, DeviceService deviceService, SettingsBase settings, ViewService viewService)
    {
        _videoService = videoService;
        _deviceService = deviceService;
        _settings = settings;
        _cameraCache = new ConcurrentDictionary<string, VideoProcessingCache>();
        // Subscribing before the snapshot below means a server added meanwhile is still picked up
        // by the handler; SetVideoReceiver tolerates a server seen twice by replacing its entry.
        _videoService.VideoServerChanged += OnVideoServerChanged;
        _viewService = viewService;

        foreach (var videoServer in _videoService.VideoServers.ToList())
        {
            // These two servers are skipped here and in OnVideoServerChanged, so they never get a
            // cache entry and cannot be streamed.
            if ((videoServer.Name == "GlassFlameProcessor") || (videoServer.Name == "GlassFurnaceBatch"))
                continue;
            SetVideoReceiver(videoServer.Name);
        }
    }

    private void OnVideoServerChanged(object? sender, VideoServerChangedEventArgs e)
    {
        try
        {
            if ((e.Name == "GlassFlameProcessor") || (e.Name == "GlassFurnaceBatch"))
                return;
            // Exceptions are logged rather than allowed to escape into the video service that
            // raised the event.
            SetVideoReceiver(e.Name);
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Error in videoServerChangedEvent Handler", ex, nameof(OnVideoServerChanged));
        }        
    }

    /// <summary>
    /// Replaces the entry for one server: the old subscription is removed and disposed first so no
    /// stale observer keeps delivering frames, and if the server no longer yields a receiver the
    /// entry simply stays removed.
    /// </summary>
    private void SetVideoReceiver(string serverName)
    {
        if (_cameraCache.TryRemove(serverName, out var vProcessingCache))
        {
            vProcessingCache.Receiver.Dispose();
        }

        var videoReceiver = _videoService.GetVideoReceiver(serverName);
        if (videoReceiver != null)
        {
            // cameraBase is null when the device is not a CameraBase; the entry is still added,
            // and BuildFrameResponse then returns a reply without image or statistics.
            var cameraBase = _deviceService.GetDevice(serverName) as CameraBase;
            var observer = videoReceiver.SubscribeObserver(this);
            // If another call added the same key in between, the new subscription is disposed so
            // only the stored one stays alive.
            if (!_cameraCache.TryAdd(serverName, new VideoProcessingCache(observer, cameraBase)))
            {
                observer.Dispose();
            }
        }
    }

    public void OnVideoUpdate(string serverName, ImageFrame imageFrame)
    {
        if (_cameraCache.TryGetValue(serverName, out var vProcessingCache))
        {
            // The lock pairs with BuildFrameResponse so a frame, and the BmpData sized for it, is
            // not swapped while it is being coloured and compressed.
            lock (vProcessingCache)
            {
                vProcessingCache.CurrentFrame = imageFrame;
            }
            // Signalled outside the lock so woken streams can take the lock at once.
            vProcessingCache.SignalFrame();
        }
    }

    #region gRpcOverride

    public override Task<HelloReply> SayHello(HelloRequest request, ServerCallContext context)
    {
        return Task.FromResult(new HelloReply
        {
            Message = "Hello " + request.Name
        });
    }

    public override Task<ClientIdReply> GetClientId(ClientIdRequest request, ServerCallContext context)
    {
        return Task.FromResult(new ClientIdReply
        {
            Message = _settings.ClientInformation.ToString()
        });
    }

    public override Task<ListCameraReply> ListCameras(ListCameraRequest request, ServerCallContext context)
    {
        var deviceInformation = _deviceService.GetDevicesInformation();
        List<DeviceInformationResponse> deviceInformationResponsesList = new();


        foreach (var info in deviceInformation)
        {
            var cameraBase = _deviceService.GetDevice(info.Name) as CameraBase;
            if (cameraBase is not null)
            {
                // SafetyCam devices and devices that are not a CameraBase are left out; the
                // temperature unit comes from the global display settings and is the same for
                // every camera.
                if (info.SubType != Enumerations.Cameras.SafetyCam.ToString())
                {
                    var deviceInformationResponses = new DeviceInformationResponse
                    {
                        Name = info.Name,
                        IpAddress = info.IpAddress,
                        ConnectionStatus = info.ConnectionStatus,
                        TemperatureUnit = _settings.DisplaySettings.TemperatureUnits.ToString(),
                        FrameRate = cameraBase.GetFrameRate()
                    };
                    deviceInformationResponsesList.Add(deviceInformationResponses);
                }
            }
        }

        var reply = new ListCameraReply();
        reply.ListDeviceInfoResponse.Add(deviceInformationResponsesList);

        return Task.FromResult(reply);
    }

    public override async Task GetFrame(CameraNameRequest request, IServerStreamWriter<FrameInformationReply> responseStream, ServerCallContext context)
    {
        // Runs until the client cancels; nothing is written until the server has a cache entry and
        // at least one frame.
        while (!context.CancellationToken.IsCancellationRequested)
        {
            if (_cameraCache.TryGetValue(request.Name, out var vProcessingCache) && vProcessingCache.CurrentFrame != null)
            {
                // NextFrame is captured before building and writing, so a frame that arrives
                // meanwhile completes this task and the loop sends it at once instead of waiting
                // for the one after.
                var nextFrame = vProcessingCache.NextFrame;
                var replyMessage = BuildFrameResponse(request.Name, vProcessingCache);

                if (replyMessage != null)
                    await responseStream.WriteAsync(replyMessage).ConfigureAwait(false);

                await nextFrame;
            }
        }
    }

    public override Task<TemperaturePositionReply> GetTemperatureAt(TemperaturePositionRequest request, ServerCallContext context)
    {
        var temp = 0.0F;

        if (_cameraCache.TryGetValue(request.Name, out var vProcessingCache))
        {
            var currentFrame = vProcessingCache.CurrentFrame;
            if (currentFrame != null)
            {
                if (currentFrame.MetaData != null)
                {
                    // Row-major index: with width 640, X = 10 and Y = 2 gives 2 * 640 + 10 = 1290.
                    var position = (request.Y * currentFrame.MetaData.FrameWidth) + request.X;
                    // Out-of-range positions, an unknown camera, or a missing frame or metadata
                    // all return 0.
                    if ((position >= 0) && (position < currentFrame.FrameData.Length))
                    {
                        temp = TemperatureConverter.ConvertDeciKelvinToCelsius(currentFrame.FrameData.DeciKValues[position], false);
                    }
                }
            }
        }

        return Task.FromResult(new TemperaturePositionReply
        {
            Temp = temp
        });
    }

    public override Task<PaletteSettingsResponse> GetPaletteSettings(CameraNameRequest request, ServerCallContext context)
    {
        var paletteSettingsResponse = new PaletteSettingsResponse();

        var downStreamPaletteSettings = GetPaletteSettings(request.Name);

        paletteSettingsResponse.Name = request.Name;
        paletteSettingsResponse.SelectedPalette = downStreamPaletteSettings.SelectedPalette;
        // Palette limits are held in Celsius and converted to the display unit; Convert.ToInt32
        // then rounds to the nearest whole number, halves to even.
        paletteSettingsResponse.PaletteRangeMin = Convert.ToInt32(TemperatureConverter.ConvertValue(downStreamPaletteSettings.PaletteRangeMinC, Enumerations.TemperatureUnits.C, _settings.DisplaySettings.TemperatureUnits, false));
        paletteSettingsResponse.PaletteRangeMax = Convert.ToInt32(TemperatureConverter.ConvertValue(downStreamPaletteSettings.PaletteRangeMaxC, Enumerations.TemperatureUnits.C, _settings.DisplaySettings.TemperatureUnits, false));
        paletteSettingsResponse.IsPaletteInverted = downStreamPaletteSettings.IsPaletteInverted;

        return Task.FromResult(paletteSettingsResponse);
    }

    public override Task<RotationAndFlipInformationResponse> GetRotationAndFlipInformation(CameraNameRequest request, ServerCallContext context)
    {
        var rotationAndFlipInformationResponse = new RotationAndFlipInformationResponse();

        var rotationAndFlipInfo = GetRotationAndFlipInformation(request.Name);

        // Rotation angle and both flip axes are copied from the view, or from a default
        // RotationAndFlipInfo when the device has no palette-capable view.
        rotationAndFlipInformationResponse.RotationAngle = rotationAndFlipInfo.RotationAngle;
        rotationAndFlipInformationResponse.ImageTransformY = rotationAndFlipInfo.ImageTransformY;
        rotationAndFlipInformationResponse.ImageTransformX = rotationAndFlipInfo.ImageTransformX;

        return Task.FromResult(rotationAndFlipInformationResponse);
    }

    public override Task<RoiConfigurationReply> GetRoiConfiguration(CameraNameRequest request, ServerCallContext context)
    {
        if (_cameraCache.TryGetValue(request.Name, out var vProcessingCache))
        {
            // Returns the ROI list and ShowRois flag from the camera's configuration, converting
            // positions and connection endpoints to protocol points.
            var roiConfiguration = vProcessingCache.CameraBase.RoiConfiguration;
            var showRois = roiConfiguration.ShowRois;
            var regionOfInterests = roiConfiguration.Rois.ToArray();

            List<RoiConfigurationResponse> roiConfigurationResponsesList = new();

            foreach (var roi in regionOfInterests)
            {
                var roiConfigurationResponse = new RoiConfigurationResponse
                {
                    Id = roi.Id,
                    Name = roi.Name,
                    DeviceName = roi.DeviceName,
                    DisplayName = roi.DisplayName,
                    RoiType = roi.RoiType.ToString(),
                    Position = new Communication.Grpc.Point
                    {
                        X = roi.Position.X,
                        Y = roi.Position.Y
                    },
                    Height = roi.Height,
                    Width = roi.Width,
                    RotationAngle = roi.RotationAngle,
                    IsRoiTemperatureSelected = roi.IsRoiTemperatureSelected,
                    RoiTempParameter = roi.RoiTemperatureParameter.ToString(),
                    RoiTempAlarm = (AlarmStatus)roi.MetaData.Alarm.Status,
                    ConnectionStartPoint = new Communication.Grpc.Point
                    {
                        X = roi.ConnectionStartPoint.X,
                        Y = roi.ConnectionStartPoint.Y
                    },
                    ConnectionEndPoint = new Communication.Grpc.Point
                    {
                        X = roi.ConnectionEndPoint.X,
                        Y = roi.ConnectionEndPoint.Y
                    }
                };

                // ConnectionPoints is filled only when the ROI has any; otherwise the repeated
                // field stays empty.
                if(roi.ConnectionPoints.Count > 0)
                {
                    List<Communication.Grpc.Point> pointsList = new();
                    foreach (var connectionPoint in roi.ConnectionPoints)
                    {
                        Communication.Grpc.Point point = new()
                        {
                            X = connectionPoint.X,
                            Y = connectionPoint.Y
                        };
                        pointsList.Add(point);
                    }
                    roiConfigurationResponse.ConnectionPoints.Add(pointsList);
                }
                
                roiConfigurationResponsesList.Add(roiConfigurationResponse);
            }

            var reply = new RoiConfigurationReply { ShowRois = showRois };
            reply.ListRoiConfigResponse.Add(roiConfigurationResponsesList);

            return Task.FromResult(reply);

        }
        return null;
    }

    public override Task<UserSettingsResponse> GetUserSettings(UserSettingsRequest request, ServerCallContext context)
    {
        var userSettings = _settings.UserSettings;
        var valid = false;
        try
        {
            // The user name must convert to a UserRole; only Guest is checked, so every other role
            // returns false without a password check.
            var userRole = Helper.ConverterToEnumFromObject<Enumerations.UserRole>(request.UserName);
            if (userRole == Enumerations.UserRole.Guest)
            {
                // Validation signals a wrong password by throwing; any exception, including a
                // failed role conversion, leaves Success false.
                userSettings.ValidatePassword(userRole, request.Password, false);
                valid = true;
            }
        }
        catch (InvalidPasswordException)
        {
             valid = false;
        }
        catch (Exception)
        {
            valid = false;
        }
       
        return Task.FromResult(new UserSettingsResponse
        {
           Success = valid
        });
    }
    #endregion

    public void Dispose()
    {
        // Guarded so a second Dispose does nothing; the event is detached first so no new
        // receivers are created while the existing ones are disposed.
        if ( _disposed)
            return;
        _disposed = true;

        _videoService.VideoServerChanged -= OnVideoServerChanged;
        foreach (var vProcessingCache in _cameraCache.Values)
        {
            vProcessingCache?.Receiver.Dispose();
        }
        _cameraCache.Clear();
    }

    /// <summary>
    /// The palette is fetched outside the lock, while the frame, its size, palette colouring and
    /// JPEG compression happen under the cache lock so all come from the same frame.
    /// </summary>
    private FrameInformationReply? BuildFrameResponse(string deviceName, VideoProcessingCache videoProcessingCache)
    {
        ImageFrame? frame;
        int frameWidth, frameHeight;

        var paletteSettings = GetPaletteSettings(deviceName);

        ByteString imageAsByteString;
        lock (videoProcessingCache)
        {
            frame = videoProcessingCache.CurrentFrame;
            frameWidth = frame.MetaData.FrameWidth;
            frameHeight = frame.MetaData.FrameHeight;

            ApplyColorPalette(videoProcessingCache, paletteSettings);

            // Compresses the 32-bit ARGB buffer with a stride of width * 4 bytes, 4:2:2 chroma
            // subsampling and quality 60; CopyFrom copies the result into an immutable ByteString.
            imageAsByteString = ByteString.CopyFrom(videoProcessingCache.Encoder.Compress(videoProcessingCache.BmpData, frameWidth * 4, frameWidth, frameHeight, PixelFormat.Format32bppArgb, TJSubsamplingOption.Chrominance422, 60, TJFlags.None));
        }

        var replyMessage = new FrameInformationReply();
        
        var cameraBase = videoProcessingCache.CameraBase;
        if (cameraBase is not null)
        {
            replyMessage.Image = imageAsByteString;
            replyMessage.Width = frameWidth;
            replyMessage.Height = frameHeight;
            // Statistics are read after the lock from the captured frame reference, so a newer
            // frame arriving meanwhile does not mix into this message.
            replyMessage.CameraMinTemp = frame.MetaData.CameraMinTempC;
            replyMessage.CameraMaxTemp = frame.MetaData.CameraMaxTempC;

            replyMessage.Ambient = frame.AmbientC;
            replyMessage.AmbientAlarm = (AlarmStatus)frame.AmbientAlarm.Status;
            replyMessage.Max = frame.MetaData.MaxTempC;
            replyMessage.Mean = frame.MetaData.MeanTempC;
            replyMessage.Min = frame.MetaData.MinTempC;
            replyMessage.Emissivity = frame.MetaData.Emissivity;
            replyMessage.BgTemp = frame.MetaData.BgTempC;
            replyMessage.TempAlarm = (AlarmStatus)frame.MetaData.Alarm.Status;
            replyMessage.ShowRois = cameraBase.IsRoiVisible;
            replyMessage.ShowBgTemp = cameraBase.GetBackgroundTemperatureMode() != Enumerations.BackgroundMode.Off;

            // ToList snapshots the ROI collection before iterating.
            var streamingRois = cameraBase.RoiConfiguration.Rois.ToList();

            // Level temperature reports the Above or Below percentage according to each ROI's
            // LevelTemperatureType; the two ReferenceRoi modes map to the correction flags.
            foreach (var roi in streamingRois)
            {
                var roiInformationResponse = new RoiInformationResponse
                {
                    Index = roi.Number,
                    Name = roi.Name,
                    Max = roi.MetaData.MaxTempC,
                    Mean = roi.MetaData.MeanTempC,
                    Min = roi.MetaData.MinTempC,
                    Emissivity = roi.MetaData.Emissivity,
                    BgTemp = roi.MetaData.BgTempC,
                    TempAlarm = (AlarmStatus)roi.MetaData.Alarm.Status,
                    IsBackgroundCorrected = roi.RoiBackgroundMode == Enumerations.RoiBackgroundMode.Background,
                    IsRoiCorrectionApplied = roi.RoiBackgroundMode == Enumerations.RoiBackgroundMode.ReferenceRoi,
                    IsEmissivitySet = roi.RoiEmissivityMode == Enumerations.RoiEmissivityMode.Emissivity,
                    IsLevelTemperatureEnabled = roi.IsLevelTemperatureEnabled,
                    RoiLevelTemperaturePercentage = roi.LevelTemperatureType == Enumerations.ROILevelTemperatureType.Above ? roi.MetaData.ROILevelTemperatureAbove : roi.MetaData.ROILevelTemperatureBelow,
                    IsRoiEmissivityCorrectionApplied = roi.RoiEmissivityMode == Enumerations.RoiEmissivityMode.ReferenceRoi
                };
                replyMessage.ListRoiInfoResponse.Add(roiInformationResponse);
            }
        }
        return replyMessage;
    }

    /// <summary>
    /// Returns the live view's palette settings when the view for this device implements
    /// IPaletteConfiguration, otherwise a default instance; GetRotationAndFlipInformation below
    /// uses the same fallback.
    /// </summary>
    private PaletteSettings GetPaletteSettings(string deviceName)
    {
        if (_viewService.GetImagerLiveView(deviceName) is IPaletteConfiguration paletteConfiguration)
        {
            return paletteConfiguration.GetPaletteSettings();
        }
        return new PaletteSettings();
    }

    private RotationAndFlipInfo GetRotationAndFlipInformation(string deviceName)
    {
        if (_viewService.GetImagerLiveView(deviceName) is IPaletteConfiguration paletteConfiguration)
        {
            return paletteConfiguration.GetRotationAndFlipInformation();
        }
        return new RotationAndFlipInfo();
    }

    /// <summary>
    /// Fills the palette entries covering the isotherm's temperature band with its colour: both
    /// limits go to deci-Kelvin, are swapped if reversed and clamped to the array bounds, and
    /// entries from min up to but not including max are overwritten.
    /// </summary>
    private unsafe void ApplyIsothermRange(IsothermColorSettings settings, int[] fullPalette)
    {
        var max = TemperatureConverter.ConvertCelsiusToDeciKelvin(settings.Max);
        var min = TemperatureConverter.ConvertCelsiusToDeciKelvin(settings.Min);
        if (max < min)
        {
            var temp = max;
            max = min;
            min = temp;
        }
        if (min < 0)
            min = 0;
        // Clamping keeps the pointer writes below inside the array, since the fixed pointer has no
        // bounds checks.
        if (max >= fullPalette.Length)
            max = (ushort)(fullPalette.Length - 1);

        try
        {
            var colorBgra = settings.Color.ToArgb();
            fixed (int* pixelPtr = &fullPalette[0])
            {
                for(var i = min; i < max; i++)
                { 
                    pixelPtr[i] = colorBgra;  
                }
            }
        }
        catch (Exception ex)
        {
            // A failure is logged, not rethrown, so the caller continues.
            ErrorLogService.Error(GetType(), "Error applying isotherm", ex, nameof(ApplyIsothermRange));
        }
    }
}

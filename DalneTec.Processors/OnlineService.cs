/*
 * Hosts a gRPC service on localhost that streams palette-coloured, JPEG-compressed thermal frames
 * with ROI outlines and temperature statistics, and answers requests for the camera list, the
 * temperature at a pixel and per-camera palette settings. GrpcService builds and starts the server
 * around one OnlineService. OnlineService registers itself as video observer on each video
 * server's receiver and keeps one VideoProcessingCache per server name, holding the subscription,
 * latest frame, pixel buffer, JPEG compressor and a next-frame signal. OnVideoUpdate stores each
 * frame and completes that signal. Every GetFrame stream renders under a lock on the cache, sends
 * the result, then awaits the signal again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using DalneTec.Common;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Communication.Grpc;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using Google.Protobuf;
using TurboJpegWrapper;

namespace DalneTec.Processors
{
    public class GrpcService : IDisposable
    {
        /// <summary>
        /// The server binds only to the loopback host name on a fixed port, and the port uses
        /// ServerCredentials.Insecure, meaning no TLS.
        /// </summary>
        const string Host = "localhost";
        const int Port = 50051;

        Server _server;

        public GrpcService(VideoService videoService, DeviceService deviceService, SettingsBase settings)
        {
            _server = new Server
            {
                Services = { GrpcOnlineService.BindService(new OnlineService(videoService, deviceService, settings)) },

                Ports = { new ServerPort(Host, Port, ServerCredentials.Insecure) }
            };
            // Starting in the constructor means constructing a GrpcService is enough to begin
            // serving; no separate start call exists.
            _server.Start();
        }

        public void Dispose()
        {
            // Blocks the caller until the gRPC server has finished shutting down.
            _server.ShutdownAsync().Wait();
        }
    }

    public partial class OnlineService : GrpcOnlineService.GrpcOnlineServiceBase, IVideoObserver, IDisposable
    {
        readonly DeviceService _deviceService;
        readonly VideoService _videoService;
        readonly SettingsBase _settings;
        readonly OnlineServiceConfiguration _onlineConfig;
        /// <summary>
        /// Keyed by video server name. It is read by OnVideoUpdate on the video side and by gRPC
        /// handlers on request threads at the same time, hence the concurrent dictionary.
        /// </summary>
        readonly ConcurrentDictionary<string, VideoProcessingCache> _cameraCache;
        bool _disposed;
        /// <summary>
        /// Chroma subsampling passed to every JPEG compression in BuildFrameResponse.
        /// </summary>
        private TJSubsamplingOption _ssopt = TJSubsamplingOption.Chrominance422;

        public OnlineService(VideoService videoService, DeviceService deviceService, SettingsBase settings)
        {
            _videoService = videoService;
            _deviceService = deviceService;
            _settings = settings;
            _onlineConfig = settings.OnlineServiceConfiguration;
            _cameraCache = new ConcurrentDictionary<string, VideoProcessingCache>();

            // The change handler is attached first; then every server already known gets its
            // receiver.
            _videoService.VideoServerChanged += OnVideoServerChanged;
            foreach (var server in _videoService.Servers)
            {
                SetVideoReceiver(server.Name);
            }
        }

        private void OnVideoServerChanged(object sender, VideoServerChangedEventArgs e)
        {
            SetVideoReceiver(e.Name);
        }

        /// <summary>
        /// Replaces a server's cache entry: the old subscription is disposed and a new one is
        /// created only if the video service still returns a receiver. With no receiver the server
        /// has no entry, so its frames are dropped and GetFrame finds nothing for it. If TryAdd
        /// loses to another caller, the new subscription is disposed so only one stays registered.
        /// </summary>
        void SetVideoReceiver(string serverName)
        {
            if (_cameraCache.TryRemove(serverName, out var previousQueue))
            {
                previousQueue.Receiver.Dispose();
            }

            var videoReceiver = _videoService.GetReceiver(serverName);
            if (videoReceiver != null)
            {
                var newQueue = videoReceiver.Subscribe(this);
                // Camera settings are fetched once, when the entry is created.
                if (!_cameraCache.TryAdd(serverName, new VideoProcessingCache(newQueue, _onlineConfig.GetCameraSettings(serverName))))
                {
                    newQueue.Dispose();
                }
            }
        }

        /// <summary>
        /// Frames for servers with no cache entry are dropped. SignalFrame wakes every GetFrame
        /// stream waiting on this camera.
        /// </summary>
        public void OnVideoUpdate(string serverName, ImageFrame imageFrame)
        {
            if (_cameraCache.TryGetValue(serverName, out var cache))
            {
                // Only the reference is swapped, without a lock; BuildFrameResponse reads
                // CurrentFrame once, so one render never mixes two frames.
                cache.CurrentFrame = imageFrame;
                cache.SignalFrame();
            }
        }


        public override Task<HelloReply> SayHello(HelloRequest request, ServerCallContext context)
        {
            return Task.FromResult(new HelloReply { Message = "Hello " + request.Name });
        }

        public override Task<ListCameraReply> ListCameras(ListCameraRequest request, ServerCallContext context)
        {
            // Maps each device record field by field into the protobuf DeviceInformation message.
            var devList = _deviceService.GetDevicesInformation();
            List< Communication.Grpc.DeviceInformation> ret = new List<Communication.Grpc.DeviceInformation>();
            foreach (var item in devList)
            {
                Communication.Grpc.DeviceInformation devInfo = new Communication.Grpc.DeviceInformation();
                devInfo.Name =  item.Name;
                devInfo.Type =  item.Type;
                devInfo.MacAddress =  item.MacAddress;
                devInfo.IpAddress =  item.IpAddress;
                devInfo.OperationalMode =  item.OperationalMode;
                devInfo.ConnectionStatus = item.ConnectionStatus;
                devInfo.IsEnabled =  item.IsEnable;
                devInfo.SubType = item.SubType;
                int val = 0;
                // The port arrives as a string; empty or non-numeric text leaves 0, because
                // TryParse sets its out value to 0 on failure.
                int.TryParse(item.Port, out val);
                devInfo.Port = val;
                ret.Add(devInfo);
            }
            var cameralist = new ListCameraReply();
            cameralist.DevInfo.Add(ret);
            return Task.FromResult(cameralist);
        }

        /// <summary>
        /// Each pass sends the current frame, then waits for OnVideoUpdate to signal the next
        /// one. The stream ends only when the client cancels.
        /// </summary>
        public override async Task GetFrame(CameraNameRequest request, IServerStreamWriter<FrameInformation> responseStream, ServerCallContext context)
        {
            while (!context.CancellationToken.IsCancellationRequested)
            {
                if (_cameraCache.TryGetValue(request.Name, out var responder))
                {
                    FrameInformation ret;
                    // The next-frame task is captured before rendering, so a frame that arrives
                    // during build or write completes this task and the next pass runs at once
                    // instead of missing it.
                    var nextFrame = responder.NextFrame;
                    // The lock serialises rendering for one camera across all streams, because
                    // BmpData and Encoder are shared per cache.
                    lock (responder) ret = BuildFrameResponse(request.Name, responder);
                    // Null means no frame has arrived yet, so nothing is written for this pass.
                    if (ret != null) await responseStream.WriteAsync(ret).ConfigureAwait(false);
                    try
                    {
                        // Cancellation of the call throws OperationCanceledException here, which
                        // ends the stream.
                        await nextFrame.WaitAsync(context.CancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                }
            }
        }
        public override Task<TemperaturePositionReply> GetTemperatureAt(TemperaturePositionRequest request, ServerCallContext context)
        {
            // Stays 0 when the camera is unknown, has no frame yet, or the point lies outside the
            // frame.
            float temp = 0.0f;

            if (_cameraCache.TryGetValue(request.Name, out var responder))
            {
                var currentFrame = responder.CurrentFrame;
                if (currentFrame != null)
                {
                    var frameWidth = currentFrame.MetaData.FrameWidth;
                    var frameHeight = currentFrame.MetaData.FrameHeight;
                    if (request.X >= 0 && request.Y >= 0 && request.X < frameWidth && request.Y < frameHeight)
                    {
                        // Row-major pixel index: with width 320, X 10 and Y 2 the index is
                        // 2*320+10 = 650.
                        int pos = request.Y * frameWidth + request.X;
                        // Values are stored in decikelvin and converted to Celsius; the length
                        // check also covers data shorter than width times height.
                        if (pos >= 0 && pos < currentFrame.FrameData.Length) temp = DalneTec.DALTATO.Common.TemperatureConverter.ConvertDeciKelvinToCelsius(currentFrame.FrameData.DeciKValues[pos]);
                    }
                }
            }

            return Task.FromResult(new TemperaturePositionReply { Temp = temp });
        }

        public override Task<CameraSettingsReply> SetCameraDisplaySettings(CameraDisplaySettings request, ServerCallContext context)
        {
            // Writes into the PaletteSettings object returned for this camera name; the call
            // itself only sets fields and returns an empty reply.
            var cameraSettings = _onlineConfig.GetCameraSettings(request.Name).PaletteSettings;
            cameraSettings.SelectedPalette = request.Palette;
            cameraSettings.PaletteRangeMin = request.PaletteMin;
            cameraSettings.PaletteRangeMax = request.PaletteMax;
            cameraSettings.IsPaletteInverted = request.IsPaletteInverted;
            // Auto palette maps to MaxAutomatic, otherwise FixedTemperature;
            // GetCameraDisplaySettings maps back, treating only MaxAutomatic as auto.
            cameraSettings.PaletteState = request.IsAutoPalette ? DALTATO.Common.PaletteState.MaxAutomatic : DALTATO.Common.PaletteState.FixedTemperature;

            return Task.FromResult(new CameraSettingsReply());
        }

        public override Task<CameraDisplaySettings> GetCameraDisplaySettings(CameraNameRequest request, ServerCallContext context)
        {
            var displaySettings = new CameraDisplaySettings();
            var cameraSettings = _onlineConfig.GetCameraSettings(request.Name).PaletteSettings;
            displaySettings.Name = request.Name;
            displaySettings.Palette = cameraSettings.SelectedPalette;
            displaySettings.PaletteMin = cameraSettings.PaletteRangeMin;
            displaySettings.PaletteMax = cameraSettings.PaletteRangeMax;
            displaySettings.IsPaletteInverted = cameraSettings.IsPaletteInverted;
            displaySettings.IsAutoPalette = cameraSettings.PaletteState == DALTATO.Common.PaletteState.MaxAutomatic;
            return Task.FromResult(displaySettings);
        }

        public void Dispose()
        {
            // The flag makes repeated calls do nothing.
            if (!_disposed)
            {
                _disposed = true;
                _videoService.VideoServerChanged -= OnVideoServerChanged;
                foreach (var cache in _cameraCache.Values)
                {
                    // Disposing each subscription stops callbacks to OnVideoUpdate from those
                    // receivers.
                    cache?.Receiver.Dispose();
                }
                _cameraCache.Clear();
            }
        }
        /// <summary>
        /// Copies a 32-bit-per-pixel buffer into a new Bitmap, expecting width*height*4 bytes; for
        /// 32bpp the stride is width*4, so a straight copy fills rows in order. Returns null for a
        /// null buffer; the caller owns the bitmap.
        /// </summary>
        public Bitmap GetBitmapFromBytes(byte[] imageBuffer, int width, int height)
        {
            if (imageBuffer == null)
            {
                return null;
            }
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppRgb);
            BitmapData bmpData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format32bppRgb);

            Marshal.Copy(imageBuffer, 0, bmpData.Scan0, imageBuffer.Length);
            bitmap.UnlockBits(bmpData);
            return bitmap;
        }

        /// <summary>
        /// Renders one frame for a stream: colours the raw values into the reused BmpData buffer,
        /// draws each ROI outline and label, JPEG-compresses the result and packs it with frame and
        /// ROI statistics. Returns null when no frame is present. Callers hold the lock on the
        /// cache, since the buffer and encoder are shared.
        /// </summary>
        FrameInformation BuildFrameResponse(string deviceName, VideoProcessingCache cache)
        {
            System.Windows.Media.Geometry Geom = null;
            double x = 0;
            double y = 0;
            ImageFrame image = cache.CurrentFrame;
            if (image == null) return null;
            var w = image.MetaData.FrameWidth;
            var h = image.MetaData.FrameHeight;

            // The buffer is reallocated only when the frame size changes: 320 by 240 gives 307,200
            // bytes, kept across frames of that size.
            if (cache.BmpData.Length != w * h * 4) cache.BmpData = new byte[w * h * 4];
            ApplyColorPalette(cache.BmpData, image, _onlineConfig.GetCameraSettings(deviceName).PaletteSettings);
            Bitmap img = GetBitmapFromBytes(cache.BmpData, w, h);
            
            Graphics grap = Graphics.FromImage(img);
            grap.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            grap.DrawImage(img, 0, 0, w, h);

            //add ROI
            var cam = _deviceService.GetDevice(deviceName) as CameraBase;
            // ToArray takes a snapshot, so drawing iterates a copy of the ROI list.
            var roiCollection = cam != null ? cam.RoiConfiguration.Rois.ToArray() : new RegionOfInterest[0];

            // Any exception while drawing ROIs is logged and the frame is still encoded, with
            // whatever ROIs were drawn before it.
            try
            {
                foreach (var roi in roiCollection)
                {
                    Geom = roi.Geometry;
                    x = roi.Position.X;
                    y = roi.Position.Y;

                    if (Geom != null)
                    {
                        // Flattens the geometry's outline into its segments, read as polyline
                        // segments whose points give the shape.
                        var segments = Geom.GetOutlinedPathGeometry().Figures.Cast<System.Windows.Media.PathFigure>().SelectMany(figure => figure.Segments.Cast<System.Windows.Media.PathSegment>(), (figure, segment) => segment as System.Windows.Media.PolyLineSegment);

                        using (var Path = new System.Drawing.Drawing2D.GraphicsPath())
                        {
                            Path.StartFigure();
                            foreach (var segment in segments)
                            {
                                var points = segment.Points.Select(point => new PointF((float)point.X, (float)point.Y)).ToArray();
                                // Each polyline becomes a polygon in the ROI's own coordinates.
                                Path.AddPolygon(points);
                            }
                            Path.CloseFigure();

                            var mx = new System.Drawing.Drawing2D.Matrix();
                            mx.Reset();
                            // Translating by the ROI position moves both outline and label into
                            // frame pixel coordinates.
                            mx.Translate((float)x, (float)y);
                            Path.Transform(mx);

                            var path = new System.Drawing.Drawing2D.GraphicsPath();
                            // The label is placed 10 units above the ROI origin in a 9-unit
                            // monospace font.
                            path.AddString(roi.DisplayName, FontFamily.GenericMonospace, (int)FontStyle.Regular, 9f, new System.Drawing.PointF(0.0f, -10.0f), new StringFormat());
                            path.Transform(mx);

                            grap.DrawPath(new Pen(Brushes.White, 0.5f), Path);
                            grap.FillPath(Brushes.White, path);
                            grap.DrawPath(new Pen(Brushes.White, 0.5f), path);
                            path.Dispose();
                        }
                    }
                    else
                    {
                        ErrorLogService.Error(GetType(), "OnlineService: Geometry is null", "BuildFrameResponse");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error adding ROI to frame", ex, "BuildFrameResponse");
            }
            finally
            {
                grap.Dispose();
            }

            //end of ROI addition

            Bitmap RoiBitmap = new Bitmap(img);
            img.Dispose();

            PixelFormat Format = RoiBitmap.PixelFormat;
            BitmapData ROIData = RoiBitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, Format);
            int ROIstride = ROIData.Stride;
            IntPtr ROIBytes = ROIData.Scan0;
            byte[] ImageBytes;
            try
            {
                // Compresses at quality 60 with the configured subsampling; the per-camera encoder
                // is reused across frames.
                ImageBytes = cache.Encoder.Compress(ROIBytes, ROIstride, w, h, Format, _ssopt, 60, TJFlags.None);
            }
            finally
            {
                RoiBitmap.UnlockBits(ROIData);
                RoiBitmap.Dispose();
            }


            ByteString frame;
            // Copies the JPEG bytes into the protobuf ByteString.
            using (MemoryStream ms = new MemoryStream(ImageBytes))
            {
                frame = ByteString.FromStream(ms);
            }

            FrameInformation frameInfo = new FrameInformation();
            frameInfo.Image = frame;
            frameInfo.Width = w;
            frameInfo.Height = h;
            frameInfo.CameraMinTemp = image.MetaData.CameraMinTemp;
            frameInfo.CameraMaxTemp = image.MetaData.CameraMaxTemp;
            frameInfo.Ambient = image.Ambient;
            frameInfo.Max = image.CorrectedMax;
            frameInfo.Mean = image.CorrectedMean;
            frameInfo.Min = image.CorrectedMin;
            frameInfo.MaxIndex = image.CorrectedMaxIndex;
            frameInfo.MinIndex = image.CorrectedMinIndex;
            frameInfo.Emissivity = image.MetaData.Emissivity;
            frameInfo.BgTemp = image.MetaData.BgTemp;
            frameInfo.ThermocoupleTemp = image.ThermocoupleTemp;
            frameInfo.ThermocoupleStatus = image.ThermocoupleStatus;
            frameInfo.TempAlarm = image.MetaData.AlarmStatus;
            frameInfo.AmbientAlarm = image.AmbientAlarmStatus;
            // ROI statistics come from the camera's current ROI list, read again here rather than
            // from the snapshot used for drawing.
            if (cam != null)
            {
                foreach (var roi in cam.RoiConfiguration.Rois)
                {
                    var roiInfo = new RoiInformation
                    {
                        Index = roi.Number,
                        Name = roi.Name,
                        Max = roi.MetaData.MaxTemp,
                        Mean = roi.MetaData.MeanTemp,
                        Min = roi.MetaData.MinTemp,
                        MaxIndex = roi.MetaData.MaxIndex,
                        MinIndex = roi.MetaData.MinIndex,
                        Emissivity = roi.MetaData.Emissivity,
                        BgTemp = roi.MetaData.BgTemp,
                        TempAlarm = roi.MetaData.AlarmStatus,
                    };
                    frameInfo.RoiInfo.Add(roiInfo);
                }
            }
            return frameInfo;
        }

        /// <summary>
        /// Builds a 65536-entry lookup from a 16-bit value to a packed colour: values below min
        /// take the first table colour, values from max upward the last, and values between are
        /// stretched linearly over the table. Example with a 256-colour table, min 1000 and max
        /// 2000: step is 0.256 and value 1500 gets table index (int)(500*0.256) = 128. Any
        /// exception is caught and the array is returned as filled so far.
        /// </summary>
        internal unsafe int[] GetImagePalette(int min, int max, PaletteSettings paletteSettings)
        {
            var imgPalette = new int[65536];
            try
            {
                // The palette is picked by SelectedPalette minus one.
                var colorTable = ColorTable.CreatePalette((paletteSettings.SelectedPalette) - 1, paletteSettings.IsPaletteInverted, -20, 5000).ColorArray;
                if (min < 0)
                {
                    min = 0;
                }

                if (max >= imgPalette.Length)
                {
                    max = ushort.MaxValue;
                }

                var colorMin = colorTable[0];
                var colorMax = colorTable[colorTable.Length - 1];
                fixed (int* pPalette = &imgPalette[0])
                {
                    for (int i = 0; i < min; i++)
                    {
                        pPalette[i] = colorMin;
                    }
                    for (int i = max; i < 65535; i++)
                    {
                        pPalette[i] = colorMax;
                    }
                    fixed (int* pTable = &colorTable[0])
                    {
                        var step = colorTable.Length * 1.0 / (max - min);
                        var pos = 0.0;
                        for (int i = min; i < max; i++)
                        {
                            pPalette[i] = pTable[(int)pos];
                            pos += step;
                        }
                    }
                }
            }
            catch (Exception) { }
            return imgPalette;
        }

        class VideoProcessingCache
        {
            /// <summary>
            /// RunContinuationsAsynchronously keeps waiting streams from resuming inline on the
            /// thread that calls SignalFrame.
            /// </summary>
            private TaskCompletionSource<bool> _nextFrame = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            public VideoProcessingCache(IDisposable receiver, OnlineServiceCameraSettings cameraSettings)
            {
                Receiver = receiver;
                CameraSettings = cameraSettings;
                Encoder = new TJCompressor();
                // An empty buffer makes the first BuildFrameResponse allocate one sized to the
                // frame.
                BmpData = new byte[0];
            }

            public IDisposable Receiver { get; }
            public OnlineServiceCameraSettings CameraSettings { get; set; }

            public ImageFrame CurrentFrame { get; set; }

            // Resized by BuildFrameResponse, under the lock on this cache.
            public byte[] BmpData { get; set; }
            public TJCompressor Encoder { get; }

            // Completed when the next frame arrives; every waiting stream sees the same signal.
            public Task NextFrame => Volatile.Read(ref _nextFrame).Task;

            public void SignalFrame()
            {
                // Swaps in a fresh source, then completes the old one, so current waiters are
                // released once and later reads of NextFrame get a new, uncompleted task.
                Interlocked.Exchange(ref _nextFrame, new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously)).TrySetResult(true);
            }
        }
    }
}

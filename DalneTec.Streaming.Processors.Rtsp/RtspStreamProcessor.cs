/*
 * Turns one camera's live frames into an RTP video stream that is shared by the connected client
 * sessions. The class subscribes as a video observer for the camera named by the URI, and colours
 * each incoming frame through a 65536-entry lookup table into a pinned 32-bit back buffer. A
 * long-running server loop writes that buffer into an ffmpeg encoder at the stream frame rate. It
 * uses a "disconnected" picture when frames stop or the camera is offline, and rebuilds the
 * encoder and buffers when the resolution changes. The encoder sends RTP to a local UDP port,
 * where a receive task queues the packets and a distribute task forwards each one to every client
 * that has a sender and an endpoint.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using DalneTec.Common;
using DalneTec.Common.DeviceInformation;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;

namespace DalneTec.Streaming.Processors.Rtsp
{
    public class RtspStreamProcessor : IVideoObserver, IDisposable
    {
        private readonly DeviceService _deviceService;
        private readonly VideoService _videoService;
        private IDisposable _videoReceiver;
        private bool _disposed;

        /// <summary>
        /// Base colour palette from ColorTable; rebuilt only when the palette choice, inversion or
        /// split levels change, then expanded into _fullPalette.
        /// </summary>
        private int[] _streamBasePal;
        private FfmpegCompressor _ffmpegCompressor;
        /// <summary>
        /// Back buffer of width*height*4 bytes, one 32-bit colour per pixel; this is what is fed to
        /// the encoder each frame slot.
        /// </summary>
        private byte[] _streamBackBuffer;
        /// <summary>
        /// Raw address of _streamBackBuffer; this stays valid because the array is allocated pinned
        /// in CreateStreamResources.
        /// </summary>
        private IntPtr _streamBackBufferPtr;
        private int _streamBackbufferSize;
        /// <summary>
        /// Width and height the encoder and back buffer were built for, as [width, height]; null
        /// until the first rebuild, and frames arriving while it is null only request a rebuild.
        /// </summary>
        private int[] _frameDims;

        #region broadcasting

        /// <summary>
        /// Sessions keyed by SessionId, so a second session with the same id is ignored.
        /// </summary>
        private readonly ConcurrentDictionary<string, ClientSession> _clients = new ConcurrentDictionary<string, ClientSession>();
        /// <summary>
        /// Replaced on every start because StopStreaming disposes it; the receive task produces
        /// into it and the distribute task consumes from it.
        /// </summary>
        private BlockingCollection<byte[]> _packetQueue;

        /// <summary>
        /// Set by StartStreamingIfNeeded and cleared by StopStreaming, so only one server loop is
        /// started per run.
        /// </summary>
        private bool _isStreaming;
        // Cancellation token for stop streaming so it stops all running tasks
        private CancellationTokenSource _broadcastCts = new CancellationTokenSource();
        // make sure it's always initialized
        private DateTime _lastRtpPacketTime = DateTime.UtcNow;
        private Task _receiveTask;
        private Task _distributeTask;

        private readonly ManualResetEventSlim _watchdogSignal = new ManualResetEventSlim(false);
        private byte[] _cachedDisconnectedImage;

        #endregion

        private readonly ImageHelper _imageHelper = new ImageHelper();
        /// <summary>
        /// If this is more than 2 seconds old, the server loop sends the disconnected picture
        /// instead of camera frames.
        /// </summary>
        private DateTime _lastFrameUpdateTime = DateTime.UtcNow;
        /// <summary>
        /// Palette settings last applied to the LUT; each frame compares the view's settings
        /// against this copy to decide what to rebuild.
        /// </summary>
        private readonly PaletteSettings _paletteSettings = new PaletteSettings();
        /// <summary>
        /// Indexed directly by each pixel's raw ushort value, so 65536 entries cover every possible
        /// input and the per-pixel lookup needs no bounds check.
        /// </summary>
        private int[] _fullPalette = new int[65536];
        private Task _streamServerTask;
        private IPaletteConfiguration _paletteConfiguration;
        private readonly IViewService _viewService;
        /// <summary>
        /// Range the LUT was last generated for; a change in either bound regenerates it.
        /// </summary>
        private ushort _calcPalMin;
        private ushort _calcPalMax;
        private CameraBase _camera;
        private readonly bool _isHardwareAccelerationDisabled;
        private double _streamFramerate;
        private readonly double _defaultStreamFrameRate = 15;
        /// <summary>
        /// Once set, CreateStreamResources stops replacing _streamFramerate with the camera's own
        /// rate.
        /// </summary>
        private bool _hasCustomStreamFramerate;
        /// <summary>
        /// Keeps the back buffer from being replaced in CreateStreamResources while
        /// ApplyColorPalette is filling it.
        /// </summary>
        private readonly object _backbufferLock = new object();
        /// <summary>
        /// Starts true so that the first server loop iteration builds the buffers and the encoder
        /// before writing anything.
        /// </summary>
        private bool _needNewCompressor = true;

        /// <summary>
        /// Event handlers are hooked before SetVideoReceiver, which may subscribe to frames and
        /// start streaming right away.
        /// </summary>
        public RtspStreamProcessor(DeviceService deviceService, VideoService videoService, string uri, bool isHardwareAccelerationDisabled)
        {
            _isHardwareAccelerationDisabled = isHardwareAccelerationDisabled;
            if (_viewService == null)
            {
                _viewService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewService>();
            }

            _paletteConfiguration = _viewService.GetImagerLiveView(uri) as IPaletteConfiguration;
            _deviceService = deviceService;
            _videoService = videoService;
            CameraName = uri;
            _videoService.VideoServerChanged += VideoService_VideoServerChanged;
            _viewService.AddViewsToPane += ViewService_AddViewsToPane;
            _viewService.RemoveViewFromPane += ViewService_RemoveViewFromPane;
            SetVideoReceiver();
        }

        /// <summary>
        /// Removing and adding a pane both re-fetch the palette source; if the lookup no longer
        /// yields an IPaletteConfiguration, the field becomes null and GetPaletteSettings falls
        /// back to defaults.
        /// </summary>
        private void ViewService_RemoveViewFromPane(ViewConfiguration viewConfiguration)
        {
            SetPaletteConfiguration(viewConfiguration);
        }

        private void ViewService_AddViewsToPane(ContentControl contentControl, ViewConfiguration viewConfiguration)
        {
            SetPaletteConfiguration(viewConfiguration);
        }

        private void SetPaletteConfiguration(ViewConfiguration viewConfiguration)
        {
            // Only the imager live view of this same camera changes the palette source.
            if (viewConfiguration.ViewType == DisplayView.ImagerLive && viewConfiguration.DeviceName == CameraName)
            {
                _paletteConfiguration = _viewService.GetImagerLiveView(CameraName) as IPaletteConfiguration;
            }
        }

        public string CameraName { get; }

        private void VideoService_VideoServerChanged(object sender, VideoServerChangedEventArgs e)
        {
            // The event is raised for every camera, so changes for other names are ignored.
            if (e.Name != CameraName)
            {
                return;
            }

            SetVideoReceiver();
        }

        private void SetVideoReceiver()
        {
            // The old subscription is dropped first so this observer is never registered twice
            // with a receiver.
            _videoReceiver?.Dispose();
            _videoReceiver = null;

            if (string.IsNullOrEmpty(CameraName))
            {
                return;
            }

            // With no name or no receiver, the method returns without starting streaming, leaving
            // the processor idle until a later server change.
            var server = _videoService.GetVideoReceiver(CameraName);

            if (server == null)
            {
                return;
            }

            _videoReceiver = server?.SubscribeObserver(this);

            ReinitializeCamera(CameraName);

            // Does nothing if a run is already active, so repeated server changes reuse the same
            // encoder loop.
            StartStreamingIfNeeded();
        }

        #region Broadcasting

        public void AddClient(ClientSession client)
        {
            _clients.TryAdd(client.SessionId, client);
        }

        public void RemoveClient(ClientSession client)
        {
            // Streaming stops only when this call removed the last remaining session; removing an
            // unknown session changes nothing.
            if (_clients.TryRemove(client.SessionId, out _) && _clients.IsEmpty)
            {
                StopStreaming();
            }
        }

        public void StartStreamingIfNeeded()
        {
            if (_isStreaming || _disposed)
            {
                return;
            }

            // A fresh token source and queue are made for each run, because the previous run
            // cancelled its token and disposed its queue.
            _broadcastCts?.Cancel();
            _broadcastCts = new CancellationTokenSource();
            _packetQueue = new BlockingCollection<byte[]>();
            _isStreaming = true;

            _streamServerTask = Task.Factory.StartNew(
                     () =>
                     {
                         StreamServerLoop(_broadcastCts.Token);
                     },
                     _broadcastCts.Token,
                     TaskCreationOptions.LongRunning,
                     TaskScheduler.Default);
        }

        public double StreamFramerate
        {
            get => _streamFramerate;
            // Values below 1 are logged and ignored; a valid value disposes the current encoder,
            // and the new interval takes effect when the loop next rebuilds, e.g. 25 fps gives
            // 1000/25 = 40 ms per slot.
            set
            {
                if (value < 1)
                {
                    ErrorLogService.Error(typeof(RtspStreamProcessor), "Stream framerate is invalid", nameof(StreamFramerate));
                    return;
                }

                _streamFramerate = value;
                _hasCustomStreamFramerate = true;
                _ffmpegCompressor?.Dispose();
            }
        }

        /// <summary>
        /// Runs on its own long-running thread and owns the encoder; it starts the receive and
        /// distribute tasks on one UDP port shared with the encoder it builds.
        /// </summary>
        private void StreamServerLoop(CancellationToken token)
        {
            Thread.CurrentThread.Name = $"RTSP {CameraName} - FFMPEG Feed Thread";

            try
            {
                // The encoder sends RTP to this port and ReceiveRtpPackets listens on it, so both
                // sides must use the same value, including after rebuilds.
                int port = GetAvailableUdpPort();

                _receiveTask = Task.Factory.StartNew(
                    () => ReceiveRtpPackets(port, token),
                    token,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Default);

                _distributeTask = Task.Factory.StartNew(
                    () => DistributePacketsToClientsAsync(token),
                    token,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Default);

                int intervalMs = (int)(1000.0 / _streamFramerate);
                long frameCount = 0;
                var sw = Stopwatch.StartNew();

                while (!token.IsCancellationRequested)
                {
                    // Frame slots elapsed since the clock was last restarted, e.g. 200 ms at a 66
                    // ms interval gives 3.
                    long expectedFrames = sw.ElapsedMilliseconds / intervalMs;

                    if (_needNewCompressor)
                    {
                        _ffmpegCompressor?.Dispose();
                        CreateStreamResources(CameraName);
                        // The new encoder reuses the same port, so the receive task keeps working
                        // across rebuilds.
                        _ffmpegCompressor = FfmpegCompressor.CreateRtpStream(_streamFramerate, _frameDims[0], _frameDims[1], port,_isHardwareAccelerationDisabled);
                        _ffmpegCompressor.StartProcess();
                        _needNewCompressor = false;
                        // Restarting the clock and recomputing the interval makes timing start
                        // fresh at the new frame rate, for example 15 fps gives (int)(1000/15) =
                        // 66 ms.
                        sw.Restart();
                        intervalMs = (int)(1000.0 / _streamFramerate);
                        continue;
                    }

                    var camera = _camera;

                    // An exited encoder, a missing camera or a resolution change all lead to a
                    // full rebuild on the next pass.
                    if (!CheckStreamResources() || camera == null)
                    {
                        _needNewCompressor = true;
                        continue;
                    }

                    // At most one frame is written per pass; the 5 ms sleep below sets how often
                    // the due check runs.
                    if (expectedFrames > frameCount)
                    {
                        frameCount++;

                        // The camera is treated as absent if no frame has arrived for over 2
                        // seconds, or if it is disconnected or disabled.
                        bool ignoreFrameFromCamera = (DateTime.UtcNow - _lastFrameUpdateTime).TotalSeconds > 2 || !camera.IsConnected || !camera.DeviceConfiguration.IsEnabled;

                        // We are behind → reset timing but DO NOT drop
                        if (expectedFrames - frameCount > 2)
                        {
                            sw.Restart();
                            frameCount = 0;
                        }

                        try
                        {
                            if (ignoreFrameFromCamera)
                            {
                                // This overwrites the back buffer with the cached picture; if that
                                // picture's size no longer matches, it only flags a rebuild and
                                // the buffer is sent as it is.
                                ShowDisconnectedImage();
                            }

                            _ffmpegCompressor?.WriteToStream(_streamBackBuffer, 0, _streamBackbufferSize);
                        }
                        catch (Exception)
                        {
                            // A failed write ends the loop, and the finally block then tears the
                            // whole run down.
                            break;
                        }
                    }

                    Thread.Sleep(5);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Every exit path, including cancellation and exceptions, runs StopStreaming,
                // which also disposes all client sessions.
                StopStreaming();
            }

        }



        private void ReceiveRtpPackets(int port, CancellationToken token)
        {
            Thread.CurrentThread.Name = $"RTSP {CameraName} - RTP RX Thread";

            var endpoint = new IPEndPoint(IPAddress.Loopback, port);

            // Bound to loopback only, so the encoder's packets arrive locally and cannot reach
            // this socket from the network.
            using var udpClient = new UdpClient(endpoint);

            while (!token.IsCancellationRequested)
            {
                try
                {
                    var clientIpEndpoint = new IPEndPoint(IPAddress.Any, 0);


                    // Poll takes microseconds, so this waits at most 400 µs and lets the loop
                    // notice cancellation quickly when no packets come.
                    if (!udpClient.Client.Poll(400 , SelectMode.SelectRead))
                    {
                        continue;
                    }


                    var data = udpClient.Receive(ref clientIpEndpoint);

                    // Datagrams from non-loopback addresses are dropped.
                    if (!IPAddress.IsLoopback(clientIpEndpoint.Address))
                    {
                        continue;
                    }

                    _lastRtpPacketTime = DateTime.UtcNow;
                    // Adding with the token throws OperationCanceledException on stop, which ends
                    // the loop; other errors are swallowed so a single bad receive does not stop
                    // the feed.
                    _packetQueue.Add(data, token);
                }
                catch (OperationCanceledException) { break; }
                catch (Exception)
                {
                    
                } 
            }

            // Completing the queue ends the consumer's enumeration in
            // DistributePacketsToClientsAsync.
            _packetQueue.CompleteAdding();
        }

        /// <summary>
        /// Forwards each queued packet to every ready client, one after another; a client's failed
        /// send is skipped so others still receive the packet.
        /// </summary>
        private async Task DistributePacketsToClientsAsync(CancellationToken token)
        {
            Thread.CurrentThread.Name = $"RTSP {CameraName} - RTP TX Thread";

            try
            {
                foreach (var packet in _packetQueue.GetConsumingEnumerable(token))
                {
                    // A snapshot is taken for each packet, so sessions added or removed during
                    // sending neither break the loop nor get half-served.
                    var clientsCopy = _clients.Values.ToList();

                    foreach (var client in clientsCopy)
                    {
                        try
                        {
                            if (client.RtpSender == null || client.RtpEndpoint == null)
                            {
                                continue;
                            }

                            await client.RtpSender.SendAsync(packet, packet.Length, client.RtpEndpoint);
                            // The session's timestamp moves only after a successful send.
                            client.UpdateFrameTimeStamp();
                        }
                        catch (Exception)
                        { 

                        }
                    }
                }
            }
            catch (OperationCanceledException) { }
        }

        private PaletteSettings GetPaletteSettings()
        {
            // With no palette source, a new default PaletteSettings is used.
            return _paletteConfiguration?.GetPaletteSettings() ?? new PaletteSettings();
        }

        private void MonitorEncoderHealth(CancellationToken token)
        {
            Thread.CurrentThread.Name = $"RTSP {CameraName} - RTP Monitor Thread";

            while (!token.IsCancellationRequested)
            {
                try
                {
                    _watchdogSignal.Wait(2000, token);
                    _watchdogSignal.Reset();

                    if (_ffmpegCompressor == null  || _ffmpegCompressor.HasProcessExited)
                    {
                        RestartEncoder();
                    }
                    else if ((DateTime.UtcNow - _lastRtpPacketTime).TotalSeconds > 10)
                    {
                        RestartEncoder();
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }

        public static int GetAvailableUdpPort()
        {
            // Binding to port 0 lets the OS choose a free UDP port; the socket is released on
            // return so the caller can bind that port again.
            using var testClient = new UdpClient(0);
            return ((IPEndPoint)testClient.Client.LocalEndPoint).Port;
        }

        private void RestartEncoder()
        {
            lock (_clients)
            {
                try
                {
                    _ffmpegCompressor?.Dispose();
                    int port = GetAvailableUdpPort();
                    _ffmpegCompressor = FfmpegCompressor.CreateRtpStream(_streamFramerate, _frameDims[0], _frameDims[1], port ,_isHardwareAccelerationDisabled);
                    _ffmpegCompressor.StartProcess();
                    _lastRtpPacketTime = DateTime.UtcNow;
                }
                catch (Exception)
                {

                }
            }
        }

        public int ClientCount => _clients.Count;

        public void StopStreaming()
        {
            // The flag is cleared first so StartStreamingIfNeeded can begin a new run afterwards.
            _isStreaming = false;
            try
            {
                _broadcastCts?.Cancel();

                Task[] tasks = { _streamServerTask, _receiveTask, _distributeTask };
                foreach (var t in tasks)
                {
                    // Each task gets up to 3 seconds to end after cancellation before cleanup goes
                    // on.
                    t?.Wait(TimeSpan.FromSeconds(3));
                }

                // Completing adding here also ends the consumer if the receive task did not get to
                // do it.
                if (_packetQueue != null && !_packetQueue.IsAddingCompleted)
                {
                    _packetQueue.CompleteAdding();
                }

                _ffmpegCompressor?.Dispose();
                // The packet queue is disposed here and recreated when streaming starts again;
                // the watchdog signal is disposed here.
                _packetQueue?.Dispose();
                _watchdogSignal?.Dispose();

                // Every session is disposed and the dictionary emptied, so clients must be added
                // again for the next run.
                foreach (var client in _clients.Values.ToList())
                {
                    client.Dispose();
                }

                _clients.Clear();
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region video receiver
        /// <summary>
        /// Runs for every frame from the video receiver; it holds the frame's buffer lock while
        /// reading and releases it on both return paths.
        /// </summary>
        public void OnVideoUpdate(string serverName, ImageFrame imageFrame)
        {
            if (imageFrame == null)
            {
                return;
            }

            int frameIndex = imageFrame.LockBuffers();
            // Updated even for frames that are skipped below, so a resolution change does not
            // count as a lost camera.
            _lastFrameUpdateTime = DateTime.UtcNow;

            // A frame whose size differs from the encoder's, or one that arrives before any
            // encoder exists, only requests a rebuild and is not drawn.
            if (_frameDims == null || imageFrame.MetaData.FrameWidth != _frameDims[0] || imageFrame.MetaData.FrameHeight != _frameDims[1])
            {
                _needNewCompressor = true;
                imageFrame.ReleaseLock(frameIndex);
                return;
            }

            ApplyColorPalette(GetPaletteSettings(), imageFrame);
            imageFrame.ReleaseLock(frameIndex);
        }

        /// <summary>
        /// Colours one frame into the back buffer in two cached stages: the base palette is rebuilt
        /// only on style changes, and the full LUT only on style or range changes.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveOptimization)]
        private unsafe void ApplyColorPalette(PaletteSettings paletteSettings, ImageFrame imageFrame)
        {
            _paletteSettings.PaletteRangeMinC = paletteSettings.PaletteRangeMinC;
            _paletteSettings.PaletteRangeMaxC = paletteSettings.PaletteRangeMaxC;
            // In continuous auto mode the frame's own auto range replaces the view's range,
            // truncated to whole degrees by the int cast.
            if (paletteSettings.PaletteState == PaletteState.ContinousAuto)
            {
                _paletteSettings.PaletteRangeMinC = (int)imageFrame.MetaData.AutoPaletteMinC;
                _paletteSettings.PaletteRangeMaxC = (int)imageFrame.MetaData.AutoPaletteMaxC;
            }

            // These converted bounds are used only to detect a range change against _calcPalMin
            // and _calcPalMax.
            ushort palMin = TemperatureConverter.ConvertCelsiusToDeciKelvin(_paletteSettings.PaletteRangeMinC);
            ushort palMax = TemperatureConverter.ConvertCelsiusToDeciKelvin(_paletteSettings.PaletteRangeMaxC);

            bool recalculationNeeded = false;

            if (_paletteSettings.IsPaletteInverted != paletteSettings.IsPaletteInverted)
            {
                _paletteSettings.IsPaletteInverted = paletteSettings.IsPaletteInverted;
                recalculationNeeded = true;
            }

            if (_paletteSettings.SelectedPalette != paletteSettings.SelectedPalette)
            {
                _paletteSettings.SelectedPalette = paletteSettings.SelectedPalette;
                recalculationNeeded = true;
            }

            if (_paletteSettings.SplitMidLevel != paletteSettings.SplitMidLevel)
            {
                _paletteSettings.SplitMidLevel = paletteSettings.SplitMidLevel;
                recalculationNeeded = true;
            }

            if (_paletteSettings.SplitTopLevel != paletteSettings.SplitTopLevel)
            {
                _paletteSettings.SplitTopLevel = paletteSettings.SplitTopLevel;
                recalculationNeeded = true;
            }

            if (recalculationNeeded || _streamBasePal == null)
            {
                _streamBasePal = ColorTable.CreatePalette(
                    _paletteSettings.SelectedPalette,
                    _paletteSettings.IsPaletteInverted,
                    _paletteSettings.SplitTopLevel,
                    _paletteSettings.SplitMidLevel);
            }

            if (palMin != _calcPalMin || palMax != _calcPalMax || recalculationNeeded)
            {
                // The LUT is built from _paletteSettings, which by now holds the current range and
                // style.
                _imageHelper.GeneratePaletteLUT(ref _fullPalette, _paletteSettings, _streamBasePal);
                _calcPalMin = palMin;
                _calcPalMax = palMax;
            }


            int imageSize = imageFrame.MetaData.FrameHeight * imageFrame.MetaData.FrameWidth;
            lock (_backbufferLock)
            {
                // The frame is skipped if the buffer does not exist yet or is too small, e.g.
                // 640x480 needs 1,228,800 bytes.
                if (_streamBackBufferPtr == IntPtr.Zero || imageSize * 4 > _streamBackbufferSize)
                {
                    return;
                }

                fixed (ushort* pImageData = imageFrame.FrameData.DeciKValues)
                {
                    fixed (int* palPtr = _fullPalette)
                    {
                        int* destPtr = (int*)_streamBackBufferPtr;

                        for (int i = 0; i < imageSize; i++)
                        {
                            // Each raw pixel value selects one 32-bit colour from the LUT.
                            destPtr[i] = palPtr[pImageData[i]];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the back buffer with the cached disconnected picture; errors are swallowed so the
        /// server loop keeps running.
        /// </summary>
        private void ShowDisconnectedImage()
        {
            try
            {
                // A missing or differently sized cached picture means the buffers are out of date,
                // so a rebuild is requested and no copy is made.
                if (_cachedDisconnectedImage == null || _cachedDisconnectedImage.Length != _streamBackbufferSize)
                {
                    _needNewCompressor = true;
                    return;
                }

                Buffer.BlockCopy(_cachedDisconnectedImage, 0, _streamBackBuffer, 0, Math.Min(_cachedDisconnectedImage.Length, _streamBackBuffer.Length));
            }
            catch (Exception)
            {

            }
        }

        #endregion

        /// <summary>
        /// Returns false when the encoder is missing or has exited, no camera is known, or a
        /// connected camera's resolution differs from _frameDims.
        /// </summary>
        private bool CheckStreamResources()
        {
            if (_ffmpegCompressor == null || _ffmpegCompressor.HasProcessExited)
            {
                return false;
            }

            var camera = _camera;

            if (camera == null)
            {
                return false;
            }

            // The resolution of an offline camera is not compared, because offline streaming uses
            // fixed dimensions.
            if (camera.IsConnected)
            {
                var currentFrameDims = camera.GetCameraResolution();
                if (currentFrameDims[0] != _frameDims[0] || currentFrameDims[1] != _frameDims[1])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the disconnected picture at the stream size: the bitmap beside the executable is
        /// scaled to 75% of the width, or 75% of the height if it would be too tall, and centred on
        /// black. For example, a 400x300 image on 640x480 gives ratio 0.75, size 480x360 and origin
        /// (80, 60).
        /// </summary>
        private void GenerateDisconnectedImageResources()
        {
            try
            {
                using var disconnectedImage = new Bitmap(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DisconnectedImage.bmp"));

                using Bitmap outputImage = new Bitmap(_frameDims[0], _frameDims[1], PixelFormat.Format32bppRgb);
                using Graphics graphic = Graphics.FromImage(outputImage);

                float ratio = (float)disconnectedImage.Height / disconnectedImage.Width;
                float imageWidth = outputImage.Width * 0.75f;
                float imageHeight = imageWidth * ratio;

                if (imageHeight > outputImage.Height)
                {
                    imageHeight = outputImage.Height * 0.75f;
                    imageWidth = imageHeight / ratio;
                }

                var imageRectangle = new RectangleF(
                    outputImage.Width / 2 - imageWidth / 2,
                    outputImage.Height / 2 - imageHeight / 2,
                    imageWidth,
                    imageHeight);

                graphic.Clear(Color.Black);
                graphic.DrawImage(disconnectedImage, imageRectangle);
                graphic.Flush();

                var imagePtr = outputImage.LockBits(new Rectangle(0, 0, outputImage.Width, outputImage.Height), ImageLockMode.ReadOnly, outputImage.PixelFormat);

                int imgByteSize = _streamBackbufferSize;
                _cachedDisconnectedImage = new byte[imgByteSize];

                // Copies exactly _streamBackbufferSize bytes, which matches the 32bpp bitmap of
                // the same width and height, so the result can be block-copied into the back
                // buffer.
                Marshal.Copy(imagePtr.Scan0, _cachedDisconnectedImage, 0, imgByteSize);

                outputImage.UnlockBits(imagePtr);
            }
            catch (Exception)
            {
                // On any failure a zero-filled buffer of the right size is used, i.e. a black
                // frame, so ShowDisconnectedImage's size check still passes.
                int byteSize = _streamBackbufferSize;
                _cachedDisconnectedImage = new byte[byteSize];
            }
        }

        /// <summary>
        /// Refreshes the camera, picks the frame rate and dimensions, reallocates the back buffer
        /// under its lock, and regenerates the disconnected picture at the new size.
        /// </summary>
        private void CreateStreamResources(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
            {
                return;
            }

            ReinitializeCamera(uri);

            // Unless a stream frame rate was set, an offline camera streams at 15 fps; it streams
            // at 640x480 so the encoder can still run and show the disconnected picture.
            if (!_hasCustomStreamFramerate)
            {
                _streamFramerate = _camera.IsConnected ? _camera.GetFrameRate() : _defaultStreamFrameRate;
            }
            _frameDims = _camera.GetCameraResolution();

            if (!_camera.IsConnected)
            {
                _frameDims[0] = 640;
                _frameDims[1] = 480;
            }

            int bufferSize = _frameDims[0] * _frameDims[1];

            lock (_backbufferLock)
            {
                _streamBackbufferSize = bufferSize * 4;
                // Allocated pinned, so the address taken in the fixed block below stays valid
                // after the block ends.
                _streamBackBuffer = GC.AllocateArray<byte>(_streamBackbufferSize, true);

                unsafe
                {
                    fixed (byte* pData = _streamBackBuffer)
                    {
                        _streamBackBufferPtr = (IntPtr)pData;
                    }
                }
            }

            GenerateDisconnectedImageResources();
        }

        private void ReinitializeCamera(string deviceName)
        {
            // If the device is missing or is not a CameraBase, the previous camera is kept.
            if (_deviceService.GetDevice(deviceName) is not CameraBase camera)
            {
                return;
            }

            _camera = camera;
        }

        public void Dispose()
        {
            // Repeated calls do nothing.
            if (_disposed)
            {
                return;
            }

            // Set before StopStreaming so that StartStreamingIfNeeded refuses to start a new run
            // during or after disposal.
            _disposed = true;
            StopStreaming();

            _broadcastCts?.Dispose();

            _videoReceiver?.Dispose();
            _videoService.VideoServerChanged -= VideoService_VideoServerChanged;
            _viewService.AddViewsToPane -= ViewService_AddViewsToPane;
            _viewService.RemoveViewFromPane -= ViewService_RemoveViewFromPane;
        }
    }
}

/*
 * Streams JPEG frames from a SPOT+ thermal device into a WPF WriteableBitmap. A background thread
 * fetches a frame about every 100 ms, decodes it with TurboJPEG into one of three reusable slots
 * and queues it; the WPF rendering handler dequeues at most one frame per render pass, copies its
 * pixels into StreamImage and makes it the active frame. The Used flag hands slots between the
 * threads: set when queued, cleared when a newer frame replaces it as active. StartStream and
 * StopStream drive the loop through a shared flag, and Dispose unhooks the rendering handler
 * before stopping.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DalneTec.Devices.Api.Level2;
using TurboJpegWrapper;
// ReSharper disable CheckNamespace

namespace DalneTec.UI.Wpf.SpotImageStreaming
{
    internal class SpotPlusCameraStream : IDisposable
    {
        public delegate void NewImageReceivedDelegate();
        public delegate void StreamImageChangedDelegate();

        /// <summary>
        /// Event that will be raised when a thread has gotten a new image from the camera ready to display.
        /// </summary>
        public event StreamImageChangedDelegate StreamImageChanged;

        /// <summary>
        /// Event that will be raised whenever a new image has been received, but it's dimensions are the same as the existing image.
        /// </summary>
        public event NewImageReceivedDelegate NewImageReceived;

        /// <summary>
        /// The latest stream image, can be bound directly to.
        /// </summary>
        public WriteableBitmap StreamImage { get; private set; }

        private string _deviceIP = string.Empty; // The IP address of the thermal camera.      
        private Uri _requestUri;                 // The URL to the SPOT+ Stream.
        private Thread _streamThread;            // The thread for the stream background thread.
        private bool _runThread = false;         // Flag to indicate when the thread should be running.
        private SpotThermometerBase _device;     // The device pointer.

        private const string ImageFileName = "newjpeg";
        private ConcurrentQueue<ImageData> _readyImages = new ConcurrentQueue<ImageData>();
        private ImageData _activeData;
        /// <summary>
        /// Shared across instances and starting at 1, so the first instance gets InstanceCount 2,
        /// the second 3, and so on.
        /// </summary>
        public static int instancecount = 1;
        public int InstanceCount = 0;

        public SpotPlusCameraStream(SpotThermometerBase device)
        {
            _deviceIP = device.DeviceConfiguration.IPAddress.ToString();
            _device = device;

            // The request URI has the device IP as host, port 80 and the ImageFileName path;
            // UriBuilder defaults the scheme to http.
            var bld = new UriBuilder();
            bld.Port = 80;
            bld.Host = _deviceIP.ToString();
            bld.Path = ImageFileName; 
            _requestUri = bld.Uri;
            InstanceCount = Interlocked.Increment(ref instancecount);

            // The subscription goes through the application dispatcher, and the handler then runs
            // on the UI thread once per frame WPF renders.
            Application.Current.Dispatcher.Invoke(() => {
                CompositionTarget.Rendering += CompositionTarget_Rendering;
            });
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // An empty queue means no new frame since the last pass; only one frame is consumed
            // per pass, so faster fetching leaves frames waiting.
            if (!_readyImages.TryDequeue(out var id))
            {
                return;
            }

            // The lock keeps the active-frame swap and GetLatestJpg's copy from interleaving.
            lock(this)
            {
                if (_activeData != null)
                {
                    // Clearing Used on the previous active frame releases its slot to the fetch
                    // thread; the new frame keeps Used true while it is shown.
                    _activeData.Used = false;
                }
                _activeData = id;

                // A new bitmap is made only when the frame size differs from the previous frame;
                // otherwise pixels go into the existing bitmap. The stride is 4 bytes per pixel
                // because decoding uses BGRX, matching Bgr32.
                if (id.Regen)
                {
                    var streamImage = new WriteableBitmap(id.Width, id.Height, 96, 96, PixelFormats.Bgr32, null);
                    StreamImage = streamImage;
                }

                StreamImage.Lock();
                StreamImage.WritePixels(new Int32Rect(0, 0, id.Width, id.Height), id.Buffer, 4 * id.Width, 0);
                StreamImage.Unlock();
            }

            // Raised after the lock is released for every displayed frame; StreamImageChanged also
            // fires when StreamImage is a new object, so bindings can pick it up.
            NewImageReceived?.Invoke();
            if(id.Regen)
            {
                StreamImageChanged?.Invoke();
            }
        }

        public void Dispose()
        {
            // Unhooking comes first so no render pass touches the stream afterwards; StopStream
            // does not wait, so the thread may still finish its current iteration.
            Application.Current.Dispatcher.Invoke(() => {
                CompositionTarget.Rendering -= CompositionTarget_Rendering;
            });

            StopStream();
        }

        /// <summary>
        /// Gets the latest jpg byte array or null if there have been none streamed from the camera.
        /// </summary>
        /// <returns></returns>
        public byte[] GetLatestJpg()
        {
            lock(this)
            {
                if(_activeData == null)
                {
                    return null;
                }
                // Copies only the JpegDataLength valid bytes of the active frame, giving the
                // caller an array that later frames cannot overwrite.
                byte[] bytes = new byte[_activeData.JpegDataLength];
                Buffer.BlockCopy(_activeData.JpegData, 0, bytes, 0, _activeData.JpegDataLength);
                return bytes;
            }
        }

        /// <summary>
        /// Starts the stream from the camera.
        /// </summary>
        public void StartStream()
        {
            // A running thread not asked to stop makes this a no-op; one asked to stop but still
            // finishing is waited for before a new one starts, so only one loop runs at a time.
            if (_streamThread != null && _streamThread.IsAlive)
            {
                if (_runThread)
                {
                    return;
                }
                else
                {
                    StopStream(true);
                }
            }
            _runThread = true;

            _streamThread = new Thread(StreamLoop);
            _streamThread.Name = "SpotPlusImageStream";
            _streamThread.Start();
        }

        /// <summary>
        /// Stops the stream from the camera.
        /// </summary>
        public void StopStream(bool waitForClose = false)
        {
            // The loop checks the flag once per iteration, so it ends after the current fetch
            // completes; with waitForClose the caller polls every 10 ms until the thread exits.
            _runThread = false;
            if(waitForClose &  _streamThread != null)
            {
                while (_streamThread.IsAlive)
                {
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// One reusable frame slot: pinned compressed JPEG bytes plus the decoded BGRX pixels and
        /// their dimensions.
        /// </summary>
        private class ImageData
        {
            public int Width { get; set; }
            public int Height { get; set; }
            public int Stride { get; set; }
            public byte[] Buffer { get; set; }
            public bool Used { get; set; }
            public bool Regen { get; set; }
            public byte[] JpegData { get; private set; }
            public IntPtr JpegDataPtr { get; private set; }
            public int JpegDataLength { get; set; }

            public unsafe ImageData()
            {
                // Allocated on the pinned object heap, so the address taken in the fixed block
                // stays valid after the block ends.
                JpegData = GC.AllocateArray<byte>(196605, true);
                fixed (byte* ptr = JpegData)
                {
                    JpegDataPtr = (IntPtr)ptr;
                }
            }
        }

        /// <summary>
        /// The function that runs when the camera stream thread is active.
        /// </summary>
        private void StreamLoop()
        {
            var tjd = new TJDecompressor();
            var w = 0;
            var sw = Stopwatch.StartNew();
            var frameWaitEvent = new ManualResetEventSlim();

            // Only SPOT+ hardware is streamed; other revisions make the thread exit at once
            // without queueing anything.
            if (_device?.GetSpotHardwareRevision() != SpotThermometerBase.SpotHardwareRevisions.SpotPlus)
            {
                return;
            }

            var buffers = new List<ImageData>();
            // Three slots let one be shown, one wait in the queue and one be filled at the same
            // time.
            for (int i = 0; i < 3; i++) { buffers.Add(new ImageData()); }

            while (_runThread)
            {
                // Paces fetching to about one per 100 ms: sw measures the previous iteration's
                // work, so 30 ms of work gives a 70 ms sleep and 120 ms gives the 5 ms minimum.
                Thread.Sleep(Math.Max(5, 100 - (int)sw.ElapsedMilliseconds));
                sw.Restart();

                try
                {
                    ImageData imageData = null;
                    if (buffers.Count != 3) {
                        imageData = new ImageData();
                    } else {
                        for (int i = 0; i < 3; ++i)
                        {
                            if(!buffers[i].Used)
                            {
                                imageData = buffers[i];
                                break;
                            }
                        }
                    }

                    // All slots are shown or queued, so the loop backs off for 500 ms before
                    // trying again.
                    if(imageData == null)
                    {
                        Thread.Sleep(500);
                        continue;
                    }

                    var imgArray = imageData.JpegData;
                    var handle = GCHandle.Alloc(imgArray, GCHandleType.Pinned);
                    var span = imgArray.AsSpan();
                    var ptr = handle.AddrOfPinnedObject();
                    bool ok = false;
                    Int32 len = 0;
                    // The fetch completes through a callback; the event is reset here and waited
                    // on below, so the loop blocks until the callback has stored the result and
                    // length.
                    frameWaitEvent.Reset();

                    // Get a JPG via HTTP.
                    _device?.PerformSpotPlusImageGet(ref imgArray, (bool ok0, Span<Byte> data) =>
                    {
                        ok = ok0;
                        len = data.Length;
                        frameWaitEvent.Set();
                    });
                    frameWaitEvent.Wait();
                    if (!ok)
                    {
                        handle.Free();
                        continue;
                    }

                    // Get the JPG info to see if dimensions have changed.
                    int width = 0;
                    int height = 0;
                    int stride = 0;
                    int len2 = 0;
                    imageData.JpegDataLength = len;
                    // Reads width, height, stride and decoded byte size from the JPEG header so
                    // the pixel buffer can be sized before decoding.
                    tjd.GetImageInfo(ptr, (ulong)len, TJPixelFormat.BGRX, out width, out height, out stride, out len2);

                    // Packs both dimensions into one int for comparison: 640×480 becomes 640 |
                    // (480 << 16) = 31,457,920.
                    var nw = width | (height << 16);
                    var nwtest = imageData.Width | (imageData.Height << 16);
                    // New size and the size is not equal - resize.
                    if (nw != nwtest)
                    {
                        // The slot's pixel buffer is reallocated only when this slot last held a
                        // different size; NOREALLOC makes the decoder write into this buffer as
                        // sized.
                        imageData.Buffer = new byte[len2];

                        imageData.Stride = stride;
                        imageData.Height = height;
                        imageData.Width = width;
                    }
                    imageData.Regen = false;
                    // w holds the size of the previous frame from any slot, so Regen marks a size
                    // change between consecutive frames and tells the render handler to build a
                    // new bitmap.
                    if(w != nw)
                    {
                        imageData.Regen = true;
                    }

                    tjd.Decompress(
                        span,
                        imageData.Buffer,
                        TJPixelFormat.BGRX,
                        TJFlags.NOREALLOC | TJFlags.FASTDCT,
                        out width,
                        out height,
                        out stride);
                    w = nw;

                    handle.Free();

                    // Marked Used before queueing so the slot is not picked again until the render
                    // handler replaces it as active.
                    imageData.Used = true;
                    _readyImages.Enqueue(imageData);
                }
                catch
                {
                    // ignored
                }
            }

            // Reached only after the run flag has been cleared.
            frameWaitEvent.Dispose();
            tjd.Dispose();
            return;
        }
    }
}

/*
 * Polls the camera's image over HTTP on a background thread and decodes each JPEG into Bgr32
 * pixels there. The pixels are then copied into a WriteableBitmap on the application's dispatcher.
 * StopStream only clears the flag the loop checks, so the loop ends after its current fetch and
 * pause. StreamingStarted fires on the stream thread for the first frame and again whenever the
 * frame size changes. StreamingStopped fires only when the loop ends by an exception.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DalneTec.UI.Wpf.SpotImageStreaming
{
    /// <summary>
    /// Streams the JPEG frames of a SPOT System 5 imager, fetched from the camera's image file over
    /// HTTP on a background thread, into one bitmap that StreamingStarted hands out. A failed fetch
    /// ends the stream and raises StreamingStopped.
    /// </summary>
    public class SpotCameraStream : IDisposable
    {
        private const string ImageFileName = "newjpeg";

        private readonly Uri _requestUri;
        /// <summary>
        /// A request that takes longer than 5 s throws, which ends the stream through the catch in
        /// StreamLoop.
        /// </summary>
        private readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        private Thread _streamThread;
        /// <summary>
        /// Volatile so the stream thread sees StopStream's write without locking.
        /// </summary>
        private volatile bool _runThread;
        private byte[] _activeJpeg;
        private WriteableBitmap _image;

        public event Action<ImageSource> StreamingStarted;
        public event Action StreamingStopped;

        public SpotCameraStream(IPAddress ipAddress)
        {
            _requestUri = new UriBuilder("http", ipAddress.ToString(), 80, ImageFileName).Uri;
        }

        /// <summary>
        /// False once the loop has returned, so StartStream can launch a fresh thread after a stop
        /// or a failure.
        /// </summary>
        public bool StreamThreadRunning => _streamThread != null && _streamThread.IsAlive;

        public void StartStream()
        {
            if (StreamThreadRunning)
                return;
            _runThread = true;
            _streamThread = new Thread(StreamLoop) { Name = "SpotImageStream", IsBackground = true };
            _streamThread.Start();
        }

        public void StopStream()
        {
            _runThread = false;
        }

        /// <summary>
        /// The last received frame as a bitmap, or null before the first frame.
        /// </summary>
        public System.Drawing.Bitmap GetActiveBitmap()
        {
            var jpeg = _activeJpeg;
            return jpeg == null ? null : new System.Drawing.Bitmap(new MemoryStream(jpeg));
        }

        public void Dispose()
        {
            StopStream();
            _client.Dispose();
        }

        private void StreamLoop()
        {
            var started = false;
            try
            {
                while (_runThread)
                {
                    var jpeg = _client.GetByteArrayAsync(_requestUri).GetAwaiter().GetResult();
                    var frame = new FormatConvertedBitmap(BitmapFrame.Create(new MemoryStream(jpeg)), PixelFormats.Bgr32, null, 0);
                    // Bgr32 is four bytes a pixel, so a 640 x 480 frame has a stride of 2560 and a
                    // buffer of 1,228,800 bytes.
                    int width = frame.PixelWidth, height = frame.PixelHeight, stride = width * 4;
                    var pixels = new byte[stride * height];
                    frame.CopyPixels(pixels, stride, 0);
                    // Set only after the JPEG decoded, so GetActiveBitmap never sees a frame that
                    // failed here.
                    _activeJpeg = jpeg;

                    // The bitmap is created and written on the UI thread; Invoke blocks this
                    // thread until the copy is done.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (_image == null || _image.PixelWidth != width || _image.PixelHeight != height)
                        {
                            _image = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr32, null);
                            // A new size makes a new bitmap, so started is reset and subscribers
                            // receive the new one below.
                            started = false;
                        }
                        _image.WritePixels(new Int32Rect(0, 0, width, height), pixels, stride, 0);
                    });

                    if (!started)
                    {
                        started = true;
                        StreamingStarted?.Invoke(_image);
                    }
                    // The pause caps polling at about ten fetches a second, fewer as fetch time
                    // adds to it.
                    Thread.Sleep(100);
                }
            }
            catch (Exception)
            {
                StreamingStopped?.Invoke();
            }
        }
    }
}

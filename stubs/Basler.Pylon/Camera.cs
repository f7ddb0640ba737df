// Stand-in for Basler's pylon .NET SDK (Basler.Pylon); not the vendor's code.
// A camera whose parameters live in memory and whose stream grabber makes Mono16 or Mono12Packed
// gradient frames of the configured width and height at the configured frame rate.
namespace Basler.Pylon
{
    public enum TimeoutHandling { Return }

    public enum GrabStrategy { LatestImages }

    public enum GrabLoop { ProvidedByUser }

    public enum PixelType { Mono16, Mono12packed }

    public class Camera : IDisposable
    {
        private readonly ICameraInfo _info;
        private readonly Dictionary<string, object> _values = new();

        public Camera(ICameraInfo info)
        {
            _info = info;
            Parameters = new ParameterCollection(_values, this);
            StreamGrabber = new StreamGrabber(this);
        }

        /// <summary>
        /// Nothing in this stub raises ConnectionLost, whereas a real pylon camera raises it when
        /// the device is lost.
        /// </summary>
        public event EventHandler<EventArgs> ConnectionLost;

        public bool IsOpen { get; private set; }

        public bool IsConnected => IsOpen;

        public ParameterCollection Parameters { get; }

        public StreamGrabber StreamGrabber { get; }

        internal byte[] UserData => (_info as CameraInfo)?.UserData ?? [];

        /// <summary>
        /// Opens the camera if it is still present; false when it is not.
        /// </summary>
        public bool Open(int timeoutMs, TimeoutHandling timeoutHandling)
        {
            if (!CameraFinder.Enumerate().Contains(_info))
                return false;
            // Each Open resets every parameter to these fixed values and drops anything set
            // before, unlike a real camera, whose values come from the device.
            _values["Width"] = 656L;
            _values["Height"] = 494L;
            _values["PixelFormat"] = "Mono16";
            _values["ExposureTimeRaw"] = 1000L;
            _values["AcquisitionFrameRateAbs"] = 30.0;
            _values["TemperatureAbs"] = 30.0;
            _values["LineStatusAll"] = 0L;
            _values["DeviceFirmwareVersion"] = "Stand-in";
            _values["FileSize"] = (long)UserData.Length;
            _values["FileAccessLengthMax"] = 1024L;
            IsOpen = true;
            return true;
        }

        public void Close()
        {
            StreamGrabber.Stop();
            IsOpen = false;
        }

        public void Dispose() => Close();
    }

    public class StreamGrabber
    {
        private readonly Camera _camera;
        private DateTime _nextFrame;

        internal StreamGrabber(Camera camera) => _camera = camera;

        public bool IsGrabbing { get; private set; }

        /// <summary>
        /// Both arguments are ignored here; in pylon they choose the grab strategy and whether
        /// pylon or the caller runs the grab loop.
        /// </summary>
        public void Start(GrabStrategy strategy, GrabLoop grabLoop)
        {
            _nextFrame = DateTime.UtcNow;
            IsGrabbing = true;
        }

        public void Stop() => IsGrabbing = false;

        /// <summary>
        /// Waits for the next frame time; null when that is later than the timeout.
        /// </summary>
        public IGrabResult RetrieveResult(int timeoutMs, TimeoutHandling timeoutHandling)
        {
            if (!IsGrabbing)
                throw new InvalidOperationException("The stream grabber is not grabbing.");
            var wait = _nextFrame - DateTime.UtcNow;
            if (wait.TotalMilliseconds > timeoutMs)
            {
                Thread.Sleep(timeoutMs);
                return null;
            }
            if (wait > TimeSpan.Zero)
                Thread.Sleep(wait);
            var p = _camera.Parameters;
            _nextFrame = DateTime.UtcNow.AddSeconds(1 / p[PLCamera.AcquisitionFrameRateAbs].GetValue());

            var width = (int)p[PLCamera.Width].GetValue();
            var height = (int)p[PLCamera.Height].GetValue();
            var packed = p[PLCamera.PixelFormat].GetValue() == PLCamera.PixelFormat.Mono12Packed;
            var data = new byte[packed ? (width * height + 1) / 2 * 3 : width * height * 2];
            for (var i = 0; i < width * height; i++)
            {
                // A diagonal ramp over the 12-bit range.
                var v = ((i % width) + (i / width)) * 4095 / Math.Max(1, width + height - 2);
                if (!packed)
                {
                    data[2 * i] = (byte)v;
                    data[2 * i + 1] = (byte)(v >> 8);
                }
                else if (i % 2 == 0)
                {
                    data[i / 2 * 3] = (byte)(v >> 4);
                    data[i / 2 * 3 + 1] |= (byte)(v & 0xF);
                }
                else
                {
                    data[i / 2 * 3 + 1] |= (byte)((v & 0xF) << 4);
                    data[i / 2 * 3 + 2] = (byte)(v >> 4);
                }
            }

            var chunks = new Dictionary<string, object>();
            if (p[PLCamera.ChunkModeActive].IsReadable && p[PLCamera.ChunkModeActive].GetValue()
                && p[PLCamera.ChunkEnable].IsReadable && p[PLCamera.ChunkEnable].GetValue())
                chunks["ChunkExposureTime"] = (double)p[PLCamera.ExposureTimeRaw].GetValue();
            return new GrabResult
            {
                PixelData = data,
                PixelTypeValue = packed ? PixelType.Mono12packed : PixelType.Mono16,
                ChunkData = new ParameterCollection(chunks, _camera),
            };
        }
    }

    public interface IGrabResult : IDisposable
    {
        bool GrabSucceeded { get; }
        object PixelData { get; }
        PixelType PixelTypeValue { get; }
        ParameterCollection ChunkData { get; }
        string ErrorDescription { get; }
        int ErrorCode { get; }
    }

    internal sealed class GrabResult : IGrabResult
    {
        /// <summary>
        /// Every result here reports success with no error, while a real grab result can report a
        /// failed grab with its code and description.
        /// </summary>
        public bool GrabSucceeded => true;
        public object PixelData { get; init; }
        public PixelType PixelTypeValue { get; init; }
        public ParameterCollection ChunkData { get; init; }
        public string ErrorDescription => "";
        public int ErrorCode => 0;

        public void Dispose() { }
    }
}

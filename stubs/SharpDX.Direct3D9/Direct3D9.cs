// Stand-in for SharpDX.Direct3D9: a Direct3D 9 Ex renderer device with one adapter. Its textures and
// surfaces hold no native memory (NativePointer is zero), so a D3DImage given one shows nothing.
using System;

namespace SharpDX.Direct3D9
{
    public enum DeviceType { Hardware = 1 }

    [Flags]
    public enum CreateFlags
    {
        FpuPreserve = 0x2,
        Multithreaded = 0x4,
        SoftwareVertexProcessing = 0x20,
        HardwareVertexProcessing = 0x40
    }

    [Flags]
    public enum DeviceCaps { None = 0, HWTransformAndLight = 0x10000 }

    public enum SwapEffect { Discard = 1 }

    public enum PresentInterval { Default = 0 }

    [Flags]
    public enum Usage { RenderTarget = 1 }

    public enum Format { A8R8G8B8 = 21 }

    public enum Pool { Default = 0 }

    public struct Capabilities
    {
        public DeviceCaps DeviceCaps;
    }

    public class PresentParameters
    {
        public bool Windowed { get; set; }
        public SwapEffect SwapEffect { get; set; }
        public IntPtr DeviceWindowHandle { get; set; }
        public PresentInterval PresentationInterval { get; set; }
    }

    public class Direct3D : ComObject
    {
        /// <summary>
        /// Fixed at one here; SharpDX reports the adapters the system has.
        /// </summary>
        public int AdapterCount => 1;

        /// <summary>
        /// Gives adapter + 1 (adapter 0 gives 1) and zero out of range, where SharpDX returns the
        /// adapter's real monitor handle.
        /// </summary>
        public IntPtr GetAdapterMonitor(int adapter) => adapter >= 0 && adapter < AdapterCount ? new IntPtr(adapter + 1) : IntPtr.Zero;

        /// <summary>
        /// Fixed caps here: hardware gives only HWTransformAndLight, while SharpDX reads the
        /// adapter's real capabilities.
        /// </summary>
        public Capabilities GetDeviceCaps(int adapter, DeviceType deviceType) =>
            new Capabilities { DeviceCaps = deviceType == DeviceType.Hardware ? DeviceCaps.HWTransformAndLight : DeviceCaps.None };
    }

    public class Direct3DEx : Direct3D
    {
    }

    public class Device : ComObject
    {
        public Device(Direct3D direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentParameters)
        {
            if (adapter < 0 || adapter >= direct3D.AdapterCount)
                throw new ArgumentOutOfRangeException(nameof(adapter));
        }

        public Result TestCooperativeLevel() => IsDisposed ? Result.Fail : Result.Ok;
    }

    public class DeviceEx : Device
    {
        public DeviceEx(Direct3DEx direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentParameters)
            : base(direct3D, adapter, deviceType, controlHandle, createFlags, presentParameters)
        {
        }
    }

    public class Surface : ComObject
    {
    }

    public class Texture : ComObject
    {
        readonly int _levelCount;

        public Texture(Device device, int width, int height, int levelCount, Usage usage, Format format, Pool pool, ref IntPtr sharedHandle)
        {
            if (device.IsDisposed)
                throw new ObjectDisposedException(nameof(device));
            _levelCount = Math.Max(levelCount, 1);
        }

        public Surface GetSurfaceLevel(int level)
        {
            if (level < 0 || level >= _levelCount)
                throw new ArgumentOutOfRangeException(nameof(level));
            return new Surface();
        }
    }
}

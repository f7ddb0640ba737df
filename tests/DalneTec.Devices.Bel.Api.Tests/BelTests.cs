using System.Net;
using System.Runtime.InteropServices;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Api.Level2;
using Xunit;

namespace DalneTec.Devices.Bel.Api.Tests;

public class BelTests
{
    // The stand-in DDAQ library has its camera at the address in DIASDAQ_CAMERA, read from the process environment.
    [DllImport("libc")] private static extern int setenv(string name, string value, int overwrite);
    [DllImport("libc")] private static extern int unsetenv(string name);

    // What the camera holds, read through the same library the plug-in calls.
    [DllImport("DIASDAQ.dll")] private static extern uint DDAQ_DEVICE_GET_IRDX(uint deviceNumber, ref IntPtr irdx);
    [DllImport("DIASDAQ.dll")] private static extern uint DDAQ_IRDX_ACQUISITION_GET_FRDIVIDER(IntPtr irdx, ref ushort divider);
    [DllImport("DIASDAQ.dll")] private static extern uint DDAQ_DEVICE_DO_UPDATEDATA(uint deviceNumber);

    private static CameraBase Create()
    {
        var host = new DevicePluginsHost();
        host.Run();
        return (CameraBase)host.GetDeviceInstance("BelCamera");
    }

    private static ushort FrameRateDivider()
    {
        IntPtr irdx = 0;
        ushort divider = 0;
        DDAQ_DEVICE_GET_IRDX(1, ref irdx); // the first free device number, which the plug-in opened
        DDAQ_IRDX_ACQUISITION_GET_FRDIVIDER(irdx, ref divider);
        return divider;
    }

    [Fact]
    public async Task Finds_and_opens_the_camera_reads_its_frame_size_and_label_and_writes_its_frame_rate_divider_then_stops_where_no_correction_is_held()
    {
        setenv("DIASDAQ_CAMERA", "127.0.0.1", 1);
        var camera = Create();
        IEnumerable<CommsSettings> found = null;
        await camera.BeginSearchDevices(settings => found = settings, 5000);
        var settings = Assert.IsType<TCPCommsSettings>(Assert.Single(found));
        Assert.Equal(IPAddress.Loopback, settings.DeviceIPAddress);
        settings.UserDeviceName = "Bel1";
        camera.SetCommsSettings(settings);
        camera.Connect();

        Assert.Equal(new[] { 384, 288 }, camera.GetCameraResolution());
        Assert.Equal("1/600/1500/0.5/0.1/0.2/0.3", camera.GetCalibrationLabel(1));
        // The temperature correction factory holds none for HyperCam, so the connection stops there.
        Assert.Equal(DeviceLevel1Enumerations.ConnectionStatus.ConnectionError, camera.GetConnectionStatus());

        // 25 of the detector's 50 frames/s: the frame-rate command sets divider 2 and starts the camera's stream
        // with a new frame event, so the camera has frames to give.
        camera.SetCommand(new TagId("Bel1", "FrameRate"), "25");
        Assert.True(SpinWait.SpinUntil(() => FrameRateDivider() == 2 && DDAQ_DEVICE_DO_UPDATEDATA(1) == 0, 5000));
        // No Disconnect: its disconnected-tag update loads WPF types (PresentationCore).
    }

    [Fact]
    public void A_camera_that_does_not_answer_leaves_the_connection_in_ConnectionError()
    {
        unsetenv("DIASDAQ_CAMERA");
        var camera = Create();
        camera.SetCommsSettings(new TCPCommsSettings(IPAddress.Loopback, 3969, IPAddress.Any, IPAddress.Any, IPMode.DHCP, "Bel2", true, "BelCamera", ""));
        camera.Connect();

        Assert.Equal(DeviceLevel1Enumerations.ConnectionStatus.ConnectionError, camera.GetConnectionStatus());
        Assert.Equal(new[] { 640, 480 }, camera.GetCameraResolution());
    }
}

using Basler.Pylon;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Api.Level2;
using Xunit;

namespace DalneTec.Devices.Eber.Api.Tests;

public class EberTests
{
    [Fact]
    public void Finds_the_camera_opens_it_and_reads_its_label_calibration_then_stops_where_no_correction_is_held()
    {
        // The 600 and 1600 fields give the temperature range, and 20240102 gives the calibration
        // date of 2 January 2024.
        const string label = "1/600/1600/2/2/20240102/0.1/0.01";
        var standIn = new CameraInfo
        {
            [CameraInfoKey.DeviceIpAddress] = "127.0.0.1", [CameraInfoKey.DeviceMacAddress] = "00-30-53-11-22-33",
            [CameraInfoKey.ModelName] = "scA640-74gm", [CameraInfoKey.UserDefinedName] = label,
        };
        lock (CameraFinder.StandInCameras)
            CameraFinder.StandInCameras.Add(standIn);

        var host = new DevicePluginsHost();
        host.Run();
        var camera = (CameraBase)host.GetDeviceInstance("EberCamera");
        IEnumerable<CommsSettings> found = null;
        // The search is awaited with Wait, so found is set before it is read.
        camera.BeginSearchDevices(settings => found = settings, 5000).Wait();
        var settings = Assert.IsType<TCPCommsSettings>(Assert.Single(found));
        Assert.Equal("127.0.0.1", settings.GetConnectionIdentity());
        settings.UserDeviceName = "Eber1";
        camera.SetCommsSettings(settings);
        camera.Connect();

        Assert.Equal(label, camera.GetCalibrationLabel(1));
        Assert.Equal(new[] { 600d, 1600d }, camera.GetTemperatureRange());
        Assert.Equal(new DateTime(2024, 1, 2), camera.GetCameraCalibrationDate());
        // The temperature correction factory holds none for CAM2K, so the connection stops there.
        Assert.Equal(DeviceLevel1Enumerations.ConnectionStatus.ErrorInConfiguration, camera.GetConnectionStatus());

        lock (CameraFinder.StandInCameras)
            CameraFinder.StandInCameras.Remove(standIn);
    }
}

/*
 * Tests the Danu camera plug-in against a one-connection TCP camera on loopback that answers a
 * fixed set of text commands and records each one it receives. Create makes the plug-in through
 * the plug-in host and gives it settings for the port. The first test checks the firmware, type,
 * resolution, calibration, temperature range and MAC parsed from those replies, and that the
 * connection ends in Error. It also checks the command that a window transmission factor sends.
 * The second test points the camera at a port where nothing listens.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DalneTec.Common.Enumerations;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Api.Level2;
using Xunit;

namespace DalneTec.Devices.Danu.Api.Tests;

public class DanuTests
{
    /// <summary>
    /// A camera on 127.0.0.1: each command "CMD,args\r" gets "CMD,1,reply\r", or "CMD,0\r" when unknown.
    /// </summary>
    private static int StartCamera(ConcurrentQueue<string> received)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // Only one client is accepted; the listener is then stopped, so any later connection
        // attempt is refused.
        Task.Run(() =>
        {
            using var client = listener.AcceptTcpClient();
            listener.Stop();
            var stream = client.GetStream();
            var command = new StringBuilder();
            int b;
            // Reads one byte at a time until the client closes the stream and ReadByte gives −1.
            while ((b = stream.ReadByte()) >= 0)
            {
                // A carriage return ends a command; any other byte, a line feed included, is kept
                // as part of it.
                if (b != '\r') { command.Append((char)b); continue; }
                var text = command.ToString();
                command.Clear();
                received.Enqueue(text);
                // The reply starts with the text before the first comma: "RCL,2" gets
                // "RCL,1,2/1000/2000/0.5/0.1/0.2/0.3\r", and an unknown "EIW,950" gets "EIW,0\r".
                var name = text.Split(',')[0];
                var reply = text switch
                {
                    "VER" => "ARC-1.2,384,288,300,20,01022024",
                    "RCL,1" => "1/600/1600/0.5/0.1/0.2/0.3",
                    "RCL,2" => "2/1000/2000/0.5/0.1/0.2/0.3",
                    "REC" => "00-11-22-33-44-55",
                    _ => null
                };
                var answer = Encoding.ASCII.GetBytes(reply == null ? $"{name},0\r" : $"{name},1,{reply}\r");
                stream.Write(answer, 0, answer.Length);
            }
        });
        // The port is known once Start has run, before the background task accepts a client.
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    private static CameraBase Create(int port)
    {
        var host = new DevicePluginsHost();
        host.Run();
        var camera = (CameraBase)host.GetDeviceInstance("DanuCamera");
        camera.SetCommsSettings(new TCPCommsSettings(IPAddress.Loopback, port, IPAddress.Any, IPAddress.Any, IPMode.DHCP, "Danu1", true, "DanuCamera", ""));
        return camera;
    }

    [Fact]
    public void Reads_model_calibration_and_mac_over_tcp_and_stops_in_Error_where_no_correction_is_held()
    {
        var received = new ConcurrentQueue<string>();
        var camera = Create(StartCamera(received));
        camera.Connect();

        Assert.Equal("ARC-1.2", camera.GetFirmwareVersion());
        Assert.Equal(Cameras.FTIE, camera.GetCameraType());
        // The width and height are the second and third fields of the VER reply.
        Assert.Equal(new[] { 384, 288 }, camera.GetCameraResolution());
        Assert.Equal("2/1000/2000/0.5/0.1/0.2/0.3", camera.GetCalibrationLabel(2));
        // 600 is the low end given by RCL,1 and 2000 the high end given by RCL,2.
        Assert.Equal(new[] { 600d, 2000d }, camera.GetTemperatureRange());
        Assert.Equal("00-11-22-33-44-55", camera.GetCameraMacAddress());
        // The temperature correction factory holds none for this camera type, so the connection ends in Error.
        Assert.Equal(DeviceLevel1Enumerations.ConnectionStatus.Error, camera.GetConnectionStatus());

        camera.SetWindowTransmissionFactor(0.95);
        // The factor is sent times 1000: 0.95 becomes EIW,950, recorded even though the camera
        // answers it as unknown.
        Assert.Contains("EIW,950", received);
        // No tags and no Disconnect here: CameraBase's tag registration and its disconnected-tag
        // update load WPF types (PresentationCore).
    }

    [Fact]
    public void A_camera_that_does_not_answer_leaves_the_connection_in_Error()
    {
        // The probe frees the port, so nothing listens there and the connect attempt fails.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var camera = Create(port);
        camera.Connect();
        Assert.Equal(DeviceLevel1Enumerations.ConnectionStatus.Error, camera.GetConnectionStatus());
        // With no RCL reply, the label is an empty string and not null.
        Assert.Equal(string.Empty, camera.GetCalibrationLabel(1));
    }
}

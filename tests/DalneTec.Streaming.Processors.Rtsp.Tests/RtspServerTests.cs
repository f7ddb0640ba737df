/*
 * Runs RtspServer on a free loopback port and talks to it over raw TCP and through ffprobe. Send
 * writes one request and returns what comes back from a single read. The first test walks through
 * the replies to OPTIONS, DESCRIBE, SETUP, PLAY, RECORD and TEARDOWN when no camera is connected.
 * The second test checks that a session's UDP server ports become free again once its client
 * connection closes.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Licensing;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Tags;
using Xunit;

namespace DalneTec.Streaming.Processors.Rtsp.Tests;

public class RtspServerTests
{
    /// <summary>
    /// Settings keep everything in a dictionary in memory; reading a path that was never written
    /// gives null through GetValueOrDefault.
    /// </summary>
    private sealed class Settings : SettingsBase
    {
        private readonly Dictionary<string, string> _store = new();
        public override ProductCode ProductCode => ProductCode.SpotPro_1;
        protected override string Read(string path) => _store.GetValueOrDefault(path);
        protected override void Write(string path, string value) => _store[path] = value;
        protected override DeviceSettings DefaultDeviceSettings() => new DeviceSettings();
        protected override DataLogSettings DefaultLogSettings() => null;
        protected override IEnumerable<string> DefaultSupportedDevices() => [];
        protected override int DefaultNumberOfDevicesOnTrialMode() => 1;
        protected override DataManagementSettings DefaultDataManagementSettings() => new DataManagementSettings();
    }

    /// <summary>
    /// Returns the first given service that is an instance of the requested type, or null if there
    /// is none.
    /// </summary>
    private sealed class Locator(params object[] services) : ServiceLocatorImplBase
    {
        protected override object DoGetInstance(Type serviceType, string key) => services.FirstOrDefault(serviceType.IsInstanceOfType);
        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => services.Where(serviceType.IsInstanceOfType);
    }

    /// <summary>
    /// The blank line appended here ends the RTSP header block; a single read of up to 4096 bytes
    /// is taken as the whole reply.
    /// </summary>
    private static string Send(NetworkStream stream, string request)
    {
        stream.Write(Encoding.ASCII.GetBytes(request + "\r\n\r\n"));
        var buffer = new byte[4096];
        return Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer));
    }

    // Cameras come from DeviceConfigurations, which hold a WPF Color, and RtspStreamProcessor hooks
    // the view service's WPF pane events: here no camera is connected, so the dialogue up to PLAY
    // is tested and DESCRIBE of a camera, PLAY and the frames are followed through the code.
    [Fact]
    public void RtspDialogueAnswersAsBuiltAndUnknownStreamsAreNotFound()
    {
        var settings = new Settings();
        var videoService = new VideoService();
        var tagStore = new TagStore();
        // The locator provider is global to the process, so it is set to this test's settings,
        // video service and tag store before the services are built.
        ServiceLocator.SetLocatorProvider(() => new Locator(settings, videoService, tagStore));
        using var deviceService = new DeviceService(settings, new TagCreator(tagStore));
        // Binding to port 0 makes the OS pick an unused port; the listener is stopped again so the
        // server can bind that port itself.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        using var server = new RtspServer(deviceService, videoService, port, true);
        server.StartRtspServer();
        var url = $"rtsp://127.0.0.1:{port}";

        // ffprobe must be on the PATH; stderr is read to the end before WaitForExit, so a full
        // pipe cannot block the process.
        var ffprobe = Process.Start(new ProcessStartInfo("ffprobe", $"-v error {url}/NoCamera") { RedirectStandardError = true });
        Assert.Contains("404 Not Found", ffprobe.StandardError.ReadToEnd());
        ffprobe.WaitForExit();

        using var client = new TcpClient("127.0.0.1", port);
        var stream = client.GetStream();
        // A request with a CSeq header gets the list of supported methods.
        Assert.Contains("Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN, GET_PARAMETER", Send(stream, $"OPTIONS {url}/ RTSP/1.0\r\nCSeq: 1"));
        // Without a CSeq header the same request is rejected with 400.
        Assert.StartsWith("RTSP/1.0 400 Bad Request", Send(stream, $"OPTIONS {url}/ RTSP/1.0"));
        // DESCRIBE fails with 404 because no camera is connected.
        Assert.StartsWith("RTSP/1.0 404 Not Found", Send(stream, $"DESCRIBE {url}/ RTSP/1.0\r\nCSeq: 2"));
        // SETUP succeeds with no camera connected and answers with server ports and a session.
        var setup = Send(stream, $"SETUP {url}/Cam/trackID=0 RTSP/1.0\r\nCSeq: 3\r\nTransport: RTP/AVP;unicast;client_port=50000-50001");
        Assert.StartsWith("RTSP/1.0 200 OK", setup);
        Assert.Matches(@"Transport: RTP/AVP;unicast;client_port=50000-50001;server_port=(\d+)-(\d+)", setup);
        // The session id is the word before ";timeout=120" in the Session header.
        var session = System.Text.RegularExpressions.Regex.Match(setup, @"Session: (\w+);timeout=120").Groups[1].Value;
        // PLAY is refused with 404 because the stream "Cam" has no camera behind it.
        Assert.StartsWith("RTSP/1.0 404 Not Found", Send(stream, $"PLAY {url}/Cam RTSP/1.0\r\nCSeq: 4\r\nSession: {session}"));
        // A method outside the Public list gets 501.
        Assert.StartsWith("RTSP/1.0 501 Not Implemented", Send(stream, $"RECORD {url}/Cam RTSP/1.0\r\nCSeq: 5"));
        Assert.Contains($"Session: {session}", Send(stream, $"TEARDOWN {url}/Cam RTSP/1.0\r\nCSeq: 6\r\nSession: {session}"));
        // Only UDP unicast transport is accepted; a request for TCP interleaved transport gets
        // 461.
        Assert.StartsWith("RTSP/1.0 461 Unsupported Transport", Send(stream, $"SETUP {url}/Cam RTSP/1.0\r\nCSeq: 7\r\nTransport: RTP/AVP/TCP;interleaved=0-1"));
        // A read of zero bytes means the server closed the connection after the 461 reply.
        Assert.Equal(0, stream.Read(new byte[16]));
    }

    [Fact]
    public void AnEndedSessionFreesItsServerPorts()
    {
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        // No device or video service is passed here, and SETUP still succeeds without them.
        using var server = new RtspServer(null, null, port, true);
        server.StartRtspServer();
        var client = new TcpClient("127.0.0.1", port);
        var setup = Send(client.GetStream(), $"SETUP rtsp://127.0.0.1:{port}/Cam/trackID=0 RTSP/1.0\r\nCSeq: 1\r\nTransport: RTP/AVP;unicast;client_port=50000-50001");
        // Group 1 is the first server port and group 2 the second, taken from the SETUP reply.
        var ports = System.Text.RegularExpressions.Regex.Match(setup, @"server_port=(\d+)-(\d+)").Groups;
        client.Close();
        // The session ends with the connection; the RTP port is released as it is disposed.
        Assert.True(SpinWait.SpinUntil(() => { try { new UdpClient(int.Parse(ports[1].Value)).Dispose(); return true; } catch (SocketException) { return false; } }, 5000));
        // Once the first port is free, this bind shows the second port was released too; if it
        // were still held, the constructor would throw and the test would fail.
        new UdpClient(int.Parse(ports[2].Value)).Dispose();
    }
}

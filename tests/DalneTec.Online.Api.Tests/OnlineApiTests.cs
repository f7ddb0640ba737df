/*
 * Starts a fake in-process gRPC online service, points the shared communication settings file at
 * its port, and launches the web API as a separate dotnet process on a free URL. The Broker
 * singleton is then checked for user validation, camera listing, frames, frame size and
 * temperatures. It is also checked for reopening the frame stream after the service ends it. Last,
 * one HTTP request to the API checks that it is up and answering with JSON. The finally block
 * kills both servers and deletes the settings file.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using DalneTec.Communication.Grpc;
using DalneTec.Online.Api.Models;
using Google.Protobuf;
using Grpc.Core;
using Xunit;

namespace DalneTec.Online.Api.Tests;

public class OnlineApiTests
{
    /// <summary>
    /// These four bytes base64-encode to /9j/2Q==, the data URL payload the broker is expected to
    /// return.
    /// </summary>
    private static readonly byte[] Jpeg = [0xFF, 0xD8, 0xFF, 0xD9];

    /// <summary>The online service of SpotPro with one connected camera and one user.</summary>
    private sealed class OnlineService : GrpcOnlineService.GrpcOnlineServiceBase
    {
        public override Task<ListCameraReply> ListCameras(ListCameraRequest request, ServerCallContext context) =>
            Task.FromResult(new ListCameraReply { ListDeviceInfoResponse = { new DeviceInformationResponse { Name = "Cam1", ConnectionStatus = "Connected" } } });

        /// <summary>
        /// Counted with Interlocked because gRPC calls run on server threads while the test reads
        /// the count.
        /// </summary>
        public int FrameStreams;

        public override Task GetFrame(CameraNameRequest request, IServerStreamWriter<FrameInformationReply> responseStream, ServerCallContext context)
        {
            Interlocked.Increment(ref FrameStreams);
            // Returning after one write ends the stream, which makes the broker open it again.
            return responseStream.WriteAsync(new FrameInformationReply { Image = ByteString.CopyFrom(Jpeg), Width = 4, Height = 3 });
        }

        public override Task<TemperaturePositionReply> GetTemperatureAt(TemperaturePositionRequest request, ServerCallContext context) =>
            request.Name == "Cam1" ? Task.FromResult(new TemperaturePositionReply { Temp = request.X * 10 + request.Y + 0.456f })
                : throw new RpcException(new Status(StatusCode.NotFound, request.Name));

        public override Task<UserSettingsResponse> GetUserSettings(UserSettingsRequest request, ServerCallContext context) =>
            Task.FromResult(new UserSettingsResponse { Success = request.UserName == "Operator" && request.Password == "pw" });
    }

    /// <summary>
    /// Binds port 0 to get a free port, then releases it for the API process to use.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // Every request passes authentication, whose signing key AuthConfig reads from InternalData; its
    // type initializer names WPF's Application, so here each request ends in ErrorHandlingMiddleware's
    // answer. Login, tokens and the actions are tested through the Broker that the controllers call.
    [Fact]
    public void ApiStartsOnItsUrlsAndItsBrokerServesUsersCamerasFramesAndTemperatures()
    {
        var service = new OnlineService();
        var grpc = new Server { Services = { GrpcOnlineService.BindService(service) }, Ports = { new ServerPort("127.0.0.1", 0, ServerCredentials.Insecure) } };
        grpc.Start();
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DalneTec", "ImageProV2");
        Directory.CreateDirectory(folder);
        var settings = Path.Combine(folder, "CommunicationSettings.xml");
        // Written before the Broker is first fetched, with the port the gRPC server actually
        // bound.
        File.WriteAllText(settings, "<CommunicationSettings xmlns:s=\"http://schemas.datacontract.org/2004/07/DalneTec.Common.Settings\">" +
            $"<s:GrpcPortNumber>{grpc.Ports.Single().BoundPort}</s:GrpcPortNumber></CommunicationSettings>");
        var url = $"http://127.0.0.1:{FreePort()}";
        using var api = Process.Start(new ProcessStartInfo("dotnet", $"DalneTec.Online.Api.dll --urls {url}") { RedirectStandardOutput = true });
        try
        {
            var broker = Broker.GetBrokerInstance();
            Assert.Equal("Success", broker.ValidateUserSettings(new LoginUser { Username = "Operator", Password = "pw" }).Response);
            Assert.Equal("Fail", broker.ValidateUserSettings(new LoginUser { Username = "Operator", Password = "no" }).Response);
            var end = DateTime.Now.AddSeconds(10);
            while (!broker.GetListDeviceInformation().Any() && DateTime.Now < end) Thread.Sleep(100);
            Assert.Equal("data:image/jpeg;base64,/9j/2Q==", broker.GetFrame("Cam1"));
            Assert.Equal((4, 3), (broker.GetFrameMetaData("Cam1").FrameWidth, broker.GetFrameMetaData("Cam1").FrameHeight));
            Assert.Equal("Connected", Assert.Single(broker.GetListDeviceInformation()).ConnectionStatus);
            Assert.Equal(34.46, broker.GetTemperatureAt("Cam1", 3, 4));
            Assert.Equal(0.0, broker.GetTemperatureAt("NoCamera", 3, 4));

            // The service ends each frame stream after one frame: the broker opens a new one and
            // keeps the last frame meanwhile.
            var streams = service.FrameStreams;
            var reopened = DateTime.Now.AddSeconds(10);
            while (service.FrameStreams == streams && DateTime.Now < reopened) Thread.Sleep(100);
            Assert.True(service.FrameStreams > streams);
            Assert.Equal("data:image/jpeg;base64,/9j/2Q==", broker.GetFrame("Cam1"));

            using var http = new HttpClient();
            HttpResponseMessage response = null;
            // Retries until the API process accepts connections; a refused request surfaces from
            // Result as an AggregateException.
            while (response == null && DateTime.Now < end.AddSeconds(10))
                try { response = http.GetAsync(url + "/Home/GetDevices").Result; } catch (AggregateException) { Thread.Sleep(100); }
            Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
            Assert.StartsWith("{\"errors\":", response.Content.ReadAsStringAsync().Result);
        }
        finally
        {
            api.Kill();
            grpc.KillAsync().Wait();
            File.Delete(settings);
        }
    }
}

/*
 * Starts a TCP processor subclass on a free loopback port and checks that a client sending a
 * command gets back the reply that ProcessCommand sends. The port is found by briefly binding a
 * listener to port 0 and releasing it. It is then passed in through the communication settings
 * registered in the locator.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Tags;
using Xunit;

namespace DalneTec.Processors.Tests;

public class TcpProcessorTests
{
    private class ReplyingProcessor : TcpProcessor
    {
        public ReplyingProcessor() => StartListeningTask();
        /// <summary>
        /// Every command gets the value 25.3; for the command GET, the expected reply is GET,0,25.3
        /// followed by a newline.
        /// </summary>
        protected override void ProcessCommand(string command, Socket handler) => Send(handler, "25.3", command, 0);
    }

    [Fact]
    public void AClientOnLoopbackGetsTheReplyToItsCommand()
    {
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        var settings = new TestSettings();
        settings.CommunicationSettings = new CommunicationSettings { IsTCPEnabled = true, TCPPortNumber = port };
        TestLocator.Set(settings, new TagStore());

        using var processor = new ReplyingProcessor();
        // IsAlive and BoundPort are static, so the wait also checks the port to be sure that this
        // processor's listener is the one up.
        Assert.True(TestLocator.WaitFor(() => TcpProcessor.IsAlive && TcpProcessor.BoundPort == port));
        using var client = new TcpClient();
        client.Connect(IPAddress.Loopback, port);
        var stream = client.GetStream();
        stream.ReadTimeout = 5000;
        stream.Write(Encoding.ASCII.GetBytes("GET,\r\n"));
        var buffer = new byte[64];
        Assert.Equal("GET,0,25.3\n", Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer)));
    }
}

/*
 * Checks that pressing OK in the online-server configuration view model succeeds, with an empty
 * error status and a close result of true, when the configured port is already held by a loopback
 * listener, as it would be by the running online server.
 */
using System.Net;
using System.Net.Sockets;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.ViewModels;
using Xunit;

namespace DalneTec.Processors.Tests;

public class OnlineServerConfigurationTests
{
    [Fact]
    public void OkSavesThePortThatTheRunningOnlineServerHolds()
    {
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var settings = new TestSettings();
            settings.CommunicationSettings = new CommunicationSettings { IsOnlineEnabled = true, OnlinePortNumber = port };
            TestLocator.Set(settings);
            var viewModel = new OnlineServerConfigurationViewModel();
            bool? closed = null;
            viewModel.CloseRequest += (_, result) => closed = result;

            viewModel.OKCommand.Execute(null);

            Assert.Equal("", viewModel.ErrorStatus);
            Assert.True(closed);
        }
        finally
        {
            listener.Stop();
        }
    }
}

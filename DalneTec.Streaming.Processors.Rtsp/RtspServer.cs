/*
 * Listens for RTSP clients on a TCP port on all interfaces and runs each connection as its own
 * ClientSession, registered with a ClientManager that shares one StreamManager with the server.
 * StartRtspServer launches a background accept loop tied to a cancellation token; Dispose cancels
 * that loop, stops the listener, then ends all client sessions before stopping all streams.
 */
using System.Net;
using System.Net.Sockets;
using DalneTec.Common;
using DalneTec.Devices.Api;

namespace DalneTec.Streaming.Processors.Rtsp;

public class RtspServer : IDisposable
{
    private readonly TcpListener _tcpListener;
    private readonly ClientManager _clientManager;
    private readonly StreamManager _streamManager;
    private CancellationTokenSource _cancellationTokenSource;
    private bool _disposed;
    private readonly int _port;

    public RtspServer(DeviceService deviceService, VideoService videoService, int port, bool isHardwareAccelerationDisabled)
    {
        _port = port;
        _tcpListener = new TcpListener(IPAddress.Any, _port);
        _streamManager = new StreamManager(deviceService, videoService, isHardwareAccelerationDisabled);
        _clientManager = new ClientManager(_streamManager);
    }


    public void StartRtspServer()
    {
        // A fresh token source per start; Dispose cancels it, which makes the pending accept throw
        // OperationCanceledException and end the loop.
        _cancellationTokenSource = new CancellationTokenSource();
        var token = _cancellationTokenSource.Token;
        _tcpListener.Start();
        ErrorLogService.Info(GetType(), $"RTSP Server started on port {_port}", nameof(StartRtspServer));

        // Pass the token correctly
        _ = Task.Run(async () =>
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    var tcpClient = await _tcpListener.AcceptTcpClientAsync(token);

                    // Handle client without blocking listener
                    _ = HandleClientAsync(tcpClient, token);
                }
            }
            catch (OperationCanceledException)
            {
                // Expected during shutdown
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error accepting client connection", ex, nameof(StartRtspServer));
            }
        }, token);
    }

    private async Task HandleClientAsync(TcpClient tcpClient, CancellationToken token)
    {
        // The session is registered before processing so its SessionEnded handler is attached when
        // the finally block of ProcessAsync raises it.
        var session = new ClientSession(tcpClient, _clientManager.StreamManager);
        _clientManager.AddClient(session);
        await session.ProcessAsync(token);
    }
    
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        // Cancel shutdown
        _cancellationTokenSource?.Cancel();
        _tcpListener.Stop();

        // Stop all clients cleanly
        _clientManager.StopAll();
        // Client cleanup runs first because it can remove empty processors from the stream
        // manager; the manager then stops whatever remains.
        _streamManager.StopAll();
        
        _cancellationTokenSource?.Dispose();
    }

}

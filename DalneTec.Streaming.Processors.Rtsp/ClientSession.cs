using System.Net;
using System.Net.Sockets;
using System.Text;
using DalneTec.Common;
using DalneTec.Streaming.Processors.Rtsp.Utilities;

namespace DalneTec.Streaming.Processors.Rtsp
{
    /// <summary>
    /// One RTSP control connection: reads requests, sends responses and ends on disconnect, error,
    /// idle timeout or cancellation.
    /// </summary>
    public class ClientSession : IDisposable
    {
        private const int MaxRequestLength = 64 * 1024;

        private readonly TcpClient _tcpClient;
        private readonly StreamManager _streamManager;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private RtspStreamProcessor? _streamProcessor;
        private NetworkStream? _stream;
        private DateTime _lastActivity;
        private bool _disposed;

        public ClientSession(TcpClient tcpClient, StreamManager streamManager)
        {
            _tcpClient = tcpClient;
            _streamManager = streamManager;
            _cancellationTokenSource = new CancellationTokenSource();
            _lastActivity = DateTime.UtcNow;
            // Eight hex characters of a new GUID serve as the session id and dictionary key.
            SessionId = Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        public string SessionId { get; }
        public IPEndPoint? RtpEndpoint { get; set; }
        public int ServerRtpPort { get; set; }
        public int ServerRtcpPort { get; set; }
        public UdpClient? RtpSender { get; set; }
        public UdpClient? RtcpClient { get; set; }

        public event Action<ClientSession> SessionEnded;

        /// <summary>
        /// Main loop that reads client requests and processes them.
        /// Handles timeouts, client disconnects, and RTSP responses.
        /// </summary>
        public async Task ProcessAsync(CancellationToken externalToken)
        {
            // Either Dispose of this session or server shutdown stops the loop and the idle
            // monitor.
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(_cancellationTokenSource.Token, externalToken);
            var token = linkedCts.Token;

            try
            {
                _stream = _tcpClient.GetStream();
                // Not awaited; it runs alongside the loop and ends with the same token.
                _ = MonitorIdleTimeoutAsync(token);

                // Loop runs until disconnect, cancellation, empty or oversized request, null
                // response, or an unsupported transport reply.
                while (_tcpClient.Connected && !token.IsCancellationRequested)
                {
                    string? request;

                    try
                    {
                        request = await ReadFullRtspRequestAsync(_stream, token);
                    }
                    catch (OperationCanceledException)
                    {
                        // Client timed out or server shutdown triggered
                        return;
                    }
                    catch (Exception ex)
                    {
                        return; // End session if read fails
                    }

                    if (string.IsNullOrWhiteSpace(request))
                        break;

                    _lastActivity = DateTime.UtcNow;

                    // Delegate to RTSP request handler
                    var response = RtspRequest.HandleRequest(request, this, _tcpClient, _streamManager);

                    if (response == null)
                        break;

                    try
                    {
                        // Send the response back to the client
                        await SendResponseAsync(response, token);
                    }
                    catch (Exception ex)
                    {
                        return; // Drop session on send error
                    }

                    // Special case: RTSP transport not supported
                    if (response.Contains("Unsupported Transport"))
                        break;
                }
            }
            finally
            {
                // Raised on every exit path so the manager always removes and disposes the
                // session.
                SessionEnded?.Invoke(this); // Notify session ended
            }
        }

        /// <summary>
        /// Monitors client for idle timeout (2 min). If exceeded, removes from streaming.
        /// </summary>
        private async Task MonitorIdleTimeoutAsync(CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    var timeSinceActivity = DateTime.UtcNow - _lastActivity;
                    // Two minutes with neither a request nor a frame timestamp update removes the
                    // client from its processor and ends the session.
                    if (timeSinceActivity.TotalSeconds > RtspConstants.SessionTimeoutSeconds)
                    {
                        _streamProcessor?.RemoveClient(this);
                        _cancellationTokenSource.Cancel();
                        break;
                    }

                    await Task.Delay(1000, token); // Check every 1 second, cancels early if token fires
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads a complete RTSP request as a string, including headers and optional body.
        /// </summary>
        private static async Task<string?> ReadFullRtspRequestAsync(NetworkStream stream, CancellationToken token)
        {
            var buffer = new byte[4096];
            var requestBuilder = new StringBuilder();
            var contentLength = 0;
            bool headersComplete = false;
            int headerEndIndex = -1;

            while (!token.IsCancellationRequested)
            {
                var bytesRead = await stream.ReadAsync(buffer, token);
                if (bytesRead == 0) break;

                var chunk = Encoding.ASCII.GetString(buffer, 0, bytesRead);
                requestBuilder.Append(chunk);

                // Caps the total at 64 KiB so a client cannot grow the buffer without limit.
                if (requestBuilder.Length > MaxRequestLength)
                {
                    // Request too large. Return null to disconnect the client.
                    return null;
                }

                var fullText = requestBuilder.ToString();

                if (!headersComplete)
                {
                    // A blank line marks the end of the headers; its four bytes are counted when
                    // computing the body offset.
                    headerEndIndex = fullText.IndexOf("\r\n\r\n", StringComparison.Ordinal);

                    if (headerEndIndex >= 0)
                    {
                        headersComplete = true;

                        // Only parse header portion
                        var headers = RtspHeaderParser.ParseHeaders(fullText.Substring(0, headerEndIndex));

                        if (headers.Count == 0)
                        {
                            // Malformed header. Return null to disconnect the client.
                            return null;
                        }

                        // A missing or unparsable Content-Length is taken as no body.
                        if (headers.TryGetValue("Content-Length", out string? value) && int.TryParse(value, out var parsedLength))
                        {
                            // Keeps headers plus body within the 64 KiB total: with headers ending
                            // at 200, at most 65536 - 204 body bytes are allowed.
                            if (parsedLength < 0 || parsedLength > MaxRequestLength - (headerEndIndex + 4))
                            {
                                // Invalid or oversized body length. Return null to disconnect the client.
                                return null;
                            }

                            contentLength = parsedLength;
                        }

                        // No body, exit loop
                        if (contentLength == 0)
                            break;
                    }
                }

                if (headersComplete && contentLength > 0)
                {
                    // Headers, the four-byte separator and the body: 100 + 4 + 20 means 124
                    // characters are needed.
                    var expectedTotalLength = headerEndIndex + 4 + contentLength;

                    if (fullText.Length >= expectedTotalLength)
                        break;
                }
            }

            return requestBuilder.ToString();
        }

        /// <summary>
        /// Sends RTSP response back to client.
        /// </summary>
        private Task SendResponseAsync(string response, CancellationToken token)
        {
            var bytes = Encoding.ASCII.GetBytes(response);
            return _stream!.WriteAsync(bytes, 0, bytes.Length, token);
        }

        /// <summary>
        /// Called on media activity so an active RTP viewer is not treated as idle.
        /// </summary>
        public void UpdateFrameTimeStamp() => _lastActivity = DateTime.UtcNow;

        public void SetStreamProcessor(RtspStreamProcessor processor)
        {
            _streamProcessor = processor;
        }

        public RtspStreamProcessor StreamProcessor => _streamProcessor;

        public string? StreamUri { get; internal set; } // internal exposure

        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;

            // Cancellation comes first so the read loop and idle monitor stop before the stream
            // and socket are released.
            _cancellationTokenSource.Cancel(); // triggers final cleanup of ProcessAsync and MonitorIdleTimeoutAsync
            _stream?.Dispose();
            _tcpClient?.Close();
            RtcpClient?.Dispose();
            RtpSender?.Dispose();
            _streamProcessor?.RemoveClient(this);
            _cancellationTokenSource.Dispose();
        }
    }
}

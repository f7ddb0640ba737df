/*
 * Turns one raw RTSP request into the response text to send back, with HandleRequest as the single
 * entry point. It checks the request line, the CSeq header and an absolute URI, takes the URI path
 * as the stream name, and routes by method to a builder that returns a serialized RtspResponse.
 * DESCRIBE, SETUP and PLAY share state through the ClientSession: DESCRIBE stores the stream name,
 * SETUP binds the UDP sockets and records the client endpoint, and PLAY attaches the session to a
 * stream processor. PLAY therefore needs an earlier successful DESCRIBE on the same session.
 */
using DalneTec.Streaming.Processors.Rtsp.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace DalneTec.Streaming.Processors.Rtsp.Utilities
{
    /// <summary>
    /// Holds no state of its own; everything kept per client lives in the ClientSession passed in.
    /// </summary>
    internal class RtspRequest 
    {
        /// <summary>
        /// Returns null, meaning no reply, when the header block has no terminating blank line, the
        /// request line has fewer than two space-separated parts, or the URI is not absolute.
        /// Anything after the blank line is ignored. Every other path returns a complete response
        /// string.
        /// </summary>
        internal static string? HandleRequest(string request, ClientSession session,TcpClient tcpClient ,StreamManager streamManager)
        {
         
            // Split headers from request line and parse
            int headerEndIndex = request.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            if (headerEndIndex == -1) return null;

            string headersSection = request[..headerEndIndex];
            string[] lines = headersSection.Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0) return null;

            string[] requestParts = lines[0].Split(' ');
            if (requestParts.Length < 2) return null;

            string method = requestParts[0];
            string uri = requestParts[1];
        
            // The header lines after the request line are joined back together so that the parser
            // gets only the header block.
            var headers = RtspHeaderParser.ParseHeaders(string.Join("\r\n", lines.Skip(1)));
            // A missing or blank CSeq gives 400 without a CSeq header, since there is no value to
            // echo.
            if (!headers.TryGetValue("CSeq", out string? cseq) || string.IsNullOrWhiteSpace(cseq))
            {
                return new RtspResponse
                {
                    StatusCode = RtspStatusCode.BadRequest,
                    Headers = { ["Content-Type"] = "text/plain" },
                    Body = "Missing or invalid CSeq header"
                }.ToString();
            }
            string cameraUri;
            try
            {
                Uri uriCheck = new(uri);
                 cameraUri = uriCheck.AbsolutePath.Trim('/');
            }
            catch(UriFormatException)
            {
                return null;
            }

            // Method names match case-sensitively; any other method gets 501 with the CSeq echoed.
            string response = method switch
            {
                "OPTIONS" => BuildOptionsResponse(cseq),
                "DESCRIBE" => BuildDescribeResponse(cseq, cameraUri, tcpClient, session, streamManager),
                "SETUP" => HandleSetup(headers, cseq, session,tcpClient),

                "PLAY" => BuildPlayResponse(cseq, session, cameraUri, streamManager, headers),
                "TEARDOWN" => BuildTeardownResponse(cseq, session),
                "GET_PARAMETER" => BuildGetParameterResponse(cseq, session),
                _ => new RtspResponse { StatusCode = RtspStatusCode.NotImplemented, Headers = { ["CSeq"] = cseq } }.ToString()
            };
            return response;

         
        }

        /// <summary>
        /// The Public list names the same six methods that the switch in HandleRequest handles.
        /// </summary>
        private static string BuildOptionsResponse(string cseq)
            => new RtspResponse
            {
                StatusCode = RtspStatusCode.OK,
                Headers =
                {
                    ["CSeq"] = cseq,
                    ["Public"] = "OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN, GET_PARAMETER"
                }
            }.ToString();

        /// <summary>
        /// Resolves the stream name and records it on the session for PLAY. It returns the SDP
        /// built from the server's local address and the session id.
        /// </summary>
        private static string BuildDescribeResponse(string cseq,string streamUri,TcpClient tcpClient,ClientSession clientSession,StreamManager streamManager)
        {
            if(string.IsNullOrWhiteSpace(streamUri))
            {
                streamUri = streamManager.GetDefaultFirstDevice();
            }
            // Covers both a default lookup that found nothing and a named device the manager does
            // not report as available; either gives 404 and leaves the session unchanged.
            if (streamUri == null || !streamManager.IsDeviceAvailable(streamUri))
            {
               return new RtspResponse
                {
                    StatusCode = RtspStatusCode.NotFound,
                    Headers = { ["CSeq"] = cseq }
                }.ToString();
            }
            clientSession.StreamUri = streamUri;
            // The local end of the control connection is the address the client reached, so it
            // goes into the SDP and Content-Base.
            var localEndPoint = (IPEndPoint)tcpClient.Client.LocalEndPoint!;
            string serverIp = localEndPoint.Address.ToString();
            var sdp =  SdpBuilder.BuildSdp(serverIp, streamUri,clientSession.SessionId);
            return new RtspResponse
            {
                StatusCode = RtspStatusCode.OK,
                Body = sdp,
                Headers =
                {
                    ["CSeq"] = cseq,
                    ["Content-Base"] = $"rtsp://{localEndPoint}/{streamUri}/",
                    ["Content-Type"] = "application/sdp",
                    ["Content-Length"] = sdp.Length.ToString()
                },
            }.ToString();
        }

        /// <summary>
        /// Checks the Transport header in three steps, each with its own error reply, and only then
        /// opens sockets, so a rejected SETUP binds nothing.
        /// </summary>
        private static string HandleSetup(Dictionary<string, string> headers, string cseq, ClientSession session , TcpClient tcpClient )
        {
            // Validate Transport header presence
            if (!headers.TryGetValue("Transport", out var transport))
            {
                return new RtspResponse
                {
                    StatusCode = RtspStatusCode.BadRequest,
                    Headers = { ["CSeq"] = cseq },
                    Body = "Missing Transport header"
                }.ToString();
            }

            // Validate it's RTP/AVP unicast (reject interleaved/multicast)
            if (!transport.Contains("RTP/AVP") || !transport.Contains("unicast"))
            {
                return new RtspResponse
                {
                    StatusCode = RtspStatusCode.UnsupportedTransport,
                    Headers = { ["CSeq"] = cseq },
                    Body = "Only RTP/AVP unicast transport is supported"
                }.ToString();
            }

            // Validate client_port parameter exists and is well-formed
            if (!ValidateClientPorts(transport, out int clientRtpPort,out int clientRtcpPort))
            {
                return new RtspResponse
                {
                    StatusCode = RtspStatusCode.BadRequest,
                    Headers = { ["CSeq"] = cseq },
                    Body = "Invalid or unsupported client port configuration"
                }.ToString();
            }

            // Create session resources
            var clientIp = ((IPEndPoint)tcpClient.Client.RemoteEndPoint!).Address;
            // Media goes to the host at the other end of the control connection, at the RTP port
            // the client asked for.
            session.RtpEndpoint = new IPEndPoint(clientIp, clientRtpPort);
            var rtpClient = new UdpClient(0); // OS assigns
            // The OS-chosen port is only known after binding, so it is read back from the socket.
            var serverRtpPort = ((IPEndPoint)rtpClient.Client.LocalEndPoint!).Port;

            // RTCP is bound one port above RTP. If that port is already in use, the UdpClient
            // constructor throws a SocketException, which HandleRequest does not catch.
            var rtcpClient = new UdpClient(serverRtpPort + 1);
            var serverRtcpPort = ((IPEndPoint)rtcpClient.Client.LocalEndPoint!).Port;

            // 4194304 bytes is 4 × 1024 × 1024, the size of the socket's send buffer.
            rtpClient.Client.SendBufferSize = 4194304; // 4MB
            // Sets the IPv4 don't-fragment flag, so datagrams larger than the path MTU are not
            // fragmented on the way.
            rtpClient.DontFragment = true;

            session.ServerRtpPort = serverRtpPort;
            session.ServerRtcpPort = serverRtcpPort;
            session.RtpSender = rtpClient; // Store for PLAY initialization
            session.RtcpClient = rtcpClient; // Keeps the RTCP port bound until the session ends
            // The reply echoes the client ports and gives the server pair. The Session header
            // carries the id and the 120-second timeout from RtspConstants.
            return new RtspResponse
            {
                StatusCode = RtspStatusCode.OK,
                Headers =
                        {
                           ["CSeq"] = cseq,
                           ["Transport"] = $"RTP/AVP;unicast;client_port={clientRtpPort}-{clientRtcpPort};server_port={serverRtpPort}-{serverRtcpPort}",
                           ["Session"] = $"{session.SessionId};timeout={RtspConstants.SessionTimeoutSeconds}"
                        }
            }.ToString();
        }

        /// <summary>
        /// Reads the first client_port=a-b pair and accepts it only if both ports lie in
        /// 1024–65535, the RTP port is even and the RTCP port is the RTP port plus one. For
        /// client_port=5000-5001 it returns true. 5001-5002 fails on the odd RTP port, 80-81 fails
        /// the range, and digits too large for an int fail the parse.
        /// </summary>
        private static bool ValidateClientPorts(string transportLine, out int clientRtpPort,out int clientRtcpPort)
        {
            // Out parameters must be assigned on every path, including the early false return.
            clientRtpPort = 0 ;
            clientRtcpPort = 0;
            var portMatch = Regex.Match(transportLine, @"client_port=(\d+)-(\d+)");
            if (!portMatch.Success||
                !int.TryParse(portMatch.Groups[1].Value, out clientRtpPort)||
                !int.TryParse(portMatch.Groups[2].Value, out clientRtcpPort))
            {
                return false ;
            }
            var portsInRange = clientRtpPort >= 1024 && clientRtpPort <= 65535 &&
                               clientRtcpPort >= 1024 && clientRtcpPort <= 65535;
            var adjacentCorrectly = (clientRtpPort % 2 == 0) && (clientRtcpPort == clientRtpPort + 1);
            return portsInRange && adjacentCorrectly;
        }
        /// <summary>
        /// Takes the stream name from the session, where DESCRIBE stored it, rather than from the
        /// PLAY request URI.
        /// </summary>
        private static string BuildPlayResponse(string cseq, ClientSession session, 
            string streamUri, StreamManager streamManager,Dictionary<string,string> headers)
        {
            // A 404 here means DESCRIBE has not yet succeeded on this session.
            if (string.IsNullOrWhiteSpace(session.StreamUri))
            {
                return new RtspResponse
                {
                    StatusCode = RtspStatusCode.NotFound,
                    Headers = { ["CSeq"] = cseq },
                    Body = "Camera is not connected or session is not initialized"
                }.ToString();
            }
            // The Session header must equal the id exactly, so a value with trailing parameters
            // such as ;timeout=120 gets 454.
            if(!headers.TryGetValue("Session",out string? sessionId)|| sessionId != session.SessionId)
            {
                return new RtspResponse
                {
                    StatusCode = RtspStatusCode.SessionNotFound,
                    Headers = { ["CSeq"] = cseq }
                }.ToString();
            }
            var path = session.StreamUri!.Trim();          
            // The session is given its processor and is then added to it as a client; the response
            // is built only after both steps.
            var processor = streamManager.GetOrCreateProcessor(path);
            session.SetStreamProcessor(processor);
            processor.AddClient(session);

            // Range npt=0.000- reports playback from the start with no end, as for a live stream.
            return new RtspResponse
            {
                 StatusCode = RtspStatusCode.OK,
                 Headers =
                 {
                        ["CSeq"] = cseq,
                        ["Session"] = session.SessionId,
                        ["Range"] = "npt=0.000-"
                     }
            }.ToString();
        }

        /// <summary>
        /// Builds only the reply: OK with the CSeq and this session's id.
        /// </summary>
        private static string BuildTeardownResponse(string cseq, ClientSession session)
            => new RtspResponse
            {
                StatusCode = RtspStatusCode.OK,
                Headers = { ["CSeq"] = cseq, ["Session"] = session.SessionId }
            }.ToString();


        /// <summary>
        /// Gives an empty OK with the session id, whatever parameters were requested.
        /// </summary>
        private static string BuildGetParameterResponse(string cseq, ClientSession session)
            => new RtspResponse
            {
                StatusCode = RtspStatusCode.OK,
                Headers = { ["CSeq"] = cseq, ["Session"] = session.SessionId }
            }.ToString();
      
    
    }
}

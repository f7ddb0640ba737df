/*
 * Models an RTSP reply and writes it out as wire text: the status line, one line per header, a
 * blank line, then the optional body. Handlers fill in the status, headers and body through object
 * initializers, then send the ToString result.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DalneTec.Streaming.Processors.Rtsp.Utilities
{
    internal class RtspResponse
    {
        public RtspStatusCode StatusCode { get; set; } = RtspStatusCode.OK;
        /// <summary>
        /// Keys compare case-insensitively, so setting cseq after CSeq overwrites the same entry.
        /// </summary>
        public Dictionary<string, string> Headers { get; } = new(StringComparer.OrdinalIgnoreCase);
        public string Body { get; set; } = "";

        /// <summary>
        /// Adds no Content-Length of its own; only the headers the caller set are written.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new();
            // Status line
            sb.Append($"RTSP/1.0 {(int)StatusCode} {GetReasonPhrase(StatusCode)}\r\n");

            foreach (var h in Headers)
            {
                sb.Append($"{h.Key}: {h.Value}\r\n");
            }
            sb.Append("\r\n"); // Empty line separates headers from body
            if (!string.IsNullOrEmpty(Body))
            {
                sb.Append(Body);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Values outside the enum's named members get the phrase Unknown.
        /// </summary>
        private static string GetReasonPhrase(RtspStatusCode code) => code switch
        {
            RtspStatusCode.OK => "OK",
            RtspStatusCode.BadRequest => "Bad Request",
            RtspStatusCode.NotFound => "Not Found",
            RtspStatusCode.SessionNotFound => "Session Not Found",
            RtspStatusCode.UnsupportedTransport => "Unsupported Transport",
            RtspStatusCode.NotImplemented => "Not Implemented",

            _ => "Unknown"
        };
        

    }
    /// <summary>
    /// Each value is the numeric RTSP status code written into the status line.
    /// </summary>
    internal enum RtspStatusCode
    {
        OK = 200,
        BadRequest = 400,
        NotFound = 404,
        SessionNotFound = 454,
        UnsupportedTransport = 461,
        NotImplemented = 501
    }

}

/*
 * Splits a raw RTSP header block on CRLF into a name-to-value dictionary whose names match
 * case-insensitively.
 */
using System;
using System.Collections.Generic;

namespace DalneTec.Streaming.Processors.Rtsp.Utilities
{
    public static class RtspHeaderParser
    {
        public static Dictionary<string, string> ParseHeaders(string rawHeaders)
        {
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var lines = rawHeaders.Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                int separatorIndex = line.IndexOf(':');
                // Splitting happens at the first colon, so values such as URLs keep their later
                // colons; lines without a colon or starting with one are skipped, and a repeated
                // name keeps its last value.
                if (separatorIndex > 0)
                {
                    string key = line.Substring(0, separatorIndex).Trim();
                    string value = line[(separatorIndex + 1)..].Trim();
                    headers[key] = value;
                }
            }
            return headers;
        }
    }
}

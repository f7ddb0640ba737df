namespace DalneTec.Streaming.Processors.Rtsp
{
    internal class SdpBuilder
    {
        public static string BuildSdp(string serverIp, string streamUri, string sessionId)
        {
            string username = "-";
            string networkType = "IN";
            string addrType = "IP4";
            string address = "0.0.0.0";
            string sdpVer = "1.0";

            var parts = new string[]
            {
                "v=0",
                $"o={username} {sessionId} {sdpVer} {networkType} {addrType} {address}",
                $"s={streamUri}",
                $"c={networkType} {addrType} {address}",
                "t=0 0",
                "a=tool:ImagePro",
                "a=type:unicast",
                $"a=control:rtsp://{serverIp}/{streamUri} ",
                "m=video 0 RTP/AVP 96",
                "a=rtpmap:96 H264/90000",
                $"a=control:trackID=0",
                "a=fmtp:96 packetization-mode=1; profile-level-id=42C01F",
            };


            // The lines are joined with CRLF and no CRLF follows the final line.
            return string.Join("\r\n", parts);
    }
}
}

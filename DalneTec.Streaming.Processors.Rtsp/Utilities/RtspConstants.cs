/*
 * Holds the session timeout, in seconds, advertised in SETUP replies.
 */
namespace DalneTec.Streaming.Processors.Rtsp.Utilities
{
    public static class RtspConstants
    {
        public const int SessionTimeoutSeconds = 120;
    }
}

namespace DalneTec.Common.Settings;

/// <summary>
/// Streaming of one device's video: as RTMP (pushed to RtmpClient or listening on NetworkPort)
/// and as RTSP on the default or a user defined port.
/// </summary>
public class MediaStreamSettings
{
    public bool IsEnabled { get; set; }
    public string DeviceName { get; set; }
    public int StreamFramerate { get; set; }
    public int NetworkPort { get; set; }
    public bool IsListenMode { get; set; }
    public string RtmpClient { get; set; }
    public bool IsRtspEnabled { get; set; }
    public bool RtspDefaultPort { get; set; } = true;
    public int RtspUserDefinedPort { get; set; }
    public bool IsHardwareAccelerationDisabled { get; set; }
}

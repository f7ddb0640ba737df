using System.Drawing;

namespace DalneTec.Common.Settings.SlagDetection;

/// <summary>
/// The detection area, and whether and how the pour stream is tracked in it (widths in percent
/// of the frame width).
/// </summary>
public class SlagTrackingSettings
{
    public SlagTrackingSettings()
        : this(false, 10, 10, false)
    {
    }

    public SlagTrackingSettings(bool isAutoTrack, int minStreamWidth, int streamBoundary, bool disableShutter)
    {
        IsAutoTrack = isAutoTrack;
        MinStreamWidth = minStreamWidth;
        StreamBoundary = streamBoundary;
        DisableShutter = disableShutter;
    }

    public bool IsAutoTrack { get; set; }
    public int MinStreamWidth { get; set; }
    public int StreamBoundary { get; set; }
    public bool DisableShutter { get; set; }
    public Rectangle DetectionArea { get; set; } = new Rectangle(77, 101, 227, 100);
    public bool IsDetectionAreaSelected { get; set; }
}

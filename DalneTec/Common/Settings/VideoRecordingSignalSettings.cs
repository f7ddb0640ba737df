using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Settings;

/// <summary>
/// What a recording started by a device signal is made from.
/// </summary>
public class VideoRecordingSignalSettings
{
    public string DeviceName { get; set; }
    public double FrameRate { get; set; }
    public RecordingFormat RecordingFormat { get; set; }
    public bool IsSignalStopRecordingAfterTimePeriod { get; set; }
    public TimeSpan SignalRecordingStopTime { get; set; }
}

using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Settings;

/// <summary>
/// What a timed acquisition (a recording of RecordDuration every TimeAcquiredInterval) is made from.
/// </summary>
public class VideoRecordingTimedAcquisitionSettings
{
    public string DeviceName { get; set; }
    public double FrameRate { get; set; }
    public RecordingFormat RecordingFormat { get; set; }
    public string FileSaveLocation { get; set; }
    public TimeSpan TimeAcquiredInterval { get; set; }
    public TimeSpan RecordDuration { get; set; }
    public bool IsPrefixNameToFileName { get; set; }
    public string RecordingName { get; set; }
}

namespace DalneTec.Common.Settings;

/// <summary>
/// The background recordings the user has set up.
/// </summary>
public class VideoRecordingConfiguration
{
    public List<VideoRecordingSettings> RecordingSettings { get; set; } = new List<VideoRecordingSettings>();

    public void AddVideoRecordingSetting(VideoRecordingSettings settings)
    {
        RecordingSettings.Add(settings);
    }

    public void RemoveVideoRecordingSetting(VideoRecordingSettings settings)
    {
        RecordingSettings.Remove(settings);
    }
}

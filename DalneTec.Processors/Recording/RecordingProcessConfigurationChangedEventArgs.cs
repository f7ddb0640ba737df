/*
 * Immutable event data that pairs a video recording process with the kind of configuration change
 * reported for it. Both values are set once in the constructor.
 */
namespace DalneTec.Processors.Recording;

public class RecordingProcessConfigurationChangedEventArgs
{
    public RecordingProcessConfigurationChangedEventArgs(VideoRecordingProcessBase recordingProcess, RecordingProcessChangeType recordingProcessChangeType)
    {
        RecordingProcess = recordingProcess;
        RecordingProcessChangeType = recordingProcessChangeType;
    }

    public VideoRecordingProcessBase RecordingProcess { get; }
    public RecordingProcessChangeType RecordingProcessChangeType { get; }
}

/*
 * Carries the values a triggered recording is set up from as plain settable properties, with no
 * checks, no defaults beyond each type's own and no links between them, so a flag such as
 * IsStopRecordingAfterTimePeriod and its TimeSpan are stored independently.
 */
using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Settings;

/// <summary>
/// What a triggered recording is made from; see VideoRecordingSettings.CreateTriggeredSettings.
/// </summary>
public class VideoRecordingTriggerSettings
{
    public string DeviceName { get; set; }
    public double FrameRate { get; set; }
    public RecordingFormat RecordingFormat { get; set; }
    public string TriggerName { get; set; }
    public TimeSpan DelayTime { get; set; }
    public TimeSpan PreRecordTime { get; set; }
    public TimeSpan PostRecordTime { get; set; }
    public bool IsStopRecordingAfterTimePeriod { get; set; }
    public TimeSpan TriggerRecordingStopTime { get; set; }
    public string FileSaveLocation { get; set; }
    public bool IsAppendTriggerNameToFileName { get; set; }
    public bool IsAppendTagValueToFileName { get; set; }
    public string SelectedTagName { get; set; }
    public bool IsFileSettingsEnabled { get; set; }
}

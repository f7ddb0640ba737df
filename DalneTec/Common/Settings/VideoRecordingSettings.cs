/*
 * Describes one background recording of a device. Each Create method builds an instance for one
 * BackgroundRecordingMode and copies over only the values that mode uses. Every other property
 * keeps its type's default: zero, false, null or TimeSpan.Zero. The triggered, signal and
 * timed-acquisition methods read those values from their own settings objects.
 */
using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Settings;

/// <summary>
/// One background recording of a device, in one of the BackgroundRecordingMode modes. The
/// Create methods fill the values of their mode; the others keep their defaults.
/// </summary>
public class VideoRecordingSettings
{
    /// <summary>
    /// Each instance, including those built by the Create methods, gets a new Guid unless one is
    /// assigned later.
    /// </summary>
    public Guid ID { get; set; } = Guid.NewGuid();
    public BackgroundRecordingMode RecordingMode { get; set; }
    public string DeviceName { get; set; }
    public double FrameRate { get; set; }
    public RecordingFormat RecordingFormat { get; set; }
    /// <summary>
    /// These start and stop times are filled only by CreateContinuousSettings.
    /// </summary>
    public TimeSpan ContinuousStartTime { get; set; }
    public TimeSpan ContinuousStopTime { get; set; }
    public string TriggerName { get; set; }
    public TimeSpan TriggerRecordingDelay { get; set; }
    public TimeSpan TriggerPreRecordingTime { get; set; }
    public TimeSpan TriggerPostRecordingTime { get; set; }
    /// <summary>
    /// The trigger flag and stop time here have signal-mode counterparts further down; each Create
    /// method fills only its own pair.
    /// </summary>
    public bool IsStopRecordingAfterTimePeriod { get; set; }
    public TimeSpan TriggerRecordingStopTime { get; set; }
    public bool IsAppendTriggerNameToFileName { get; set; }
    public bool IsAppendTagValueToFileName { get; set; }
    public string SelectedTagName { get; set; }
    public bool IsFileSettingsEnabled { get; set; }
    public bool IsSignalStopRecordingAfterTimePeriod { get; set; }
    public TimeSpan SignalRecordingStopTime { get; set; }
    public string FileSaveLocation { get; set; }
    /// <summary>
    /// Interval and duration are filled only by CreateTimedAcquisitionSettings.
    /// </summary>
    public TimeSpan TimeAcquiredInterval { get; set; }
    public TimeSpan RecordDuration { get; set; }
    public bool IsPrefixNameToFileName { get; set; }
    public string RecordingName { get; set; }

    /// <summary>
    /// Every format but Erfx holds one frame per file.
    /// </summary>
    public bool IsSingleFrame => RecordingFormat != RecordingFormat.Erfx;

    /// <summary>
    /// Manual and continuous settings leave RecordingFormat at its enum default. IsSingleFrame for
    /// them therefore depends on that default value.
    /// </summary>
    public static VideoRecordingSettings CreateManualSettings(string deviceName, double frameRate)
    {
        return new VideoRecordingSettings { RecordingMode = BackgroundRecordingMode.Manual, DeviceName = deviceName, FrameRate = frameRate };
    }

    /// <summary>
    /// Both times are copied as given; nothing checks that start comes before stop.
    /// </summary>
    public static VideoRecordingSettings CreateContinuousSettings(string deviceName, double frameRate, TimeSpan startTime, TimeSpan stopTime)
    {
        return new VideoRecordingSettings
        {
            RecordingMode = BackgroundRecordingMode.Continuous,
            DeviceName = deviceName,
            FrameRate = frameRate,
            ContinuousStartTime = startTime,
            ContinuousStopTime = stopTime
        };
    }

    /// <summary>
    /// Some source names differ from the target names: DelayTime becomes TriggerRecordingDelay, and
    /// PreRecordTime and PostRecordTime become TriggerPreRecordingTime and
    /// TriggerPostRecordingTime. Values are copied once, so later edits to the source object do not
    /// reach the result.
    /// </summary>
    public static VideoRecordingSettings CreateTriggeredSettings(VideoRecordingTriggerSettings settings)
    {
        return new VideoRecordingSettings
        {
            RecordingMode = BackgroundRecordingMode.Triggered,
            DeviceName = settings.DeviceName,
            FrameRate = settings.FrameRate,
            RecordingFormat = settings.RecordingFormat,
            TriggerName = settings.TriggerName,
            TriggerRecordingDelay = settings.DelayTime,
            TriggerPreRecordingTime = settings.PreRecordTime,
            TriggerPostRecordingTime = settings.PostRecordTime,
            IsStopRecordingAfterTimePeriod = settings.IsStopRecordingAfterTimePeriod,
            TriggerRecordingStopTime = settings.TriggerRecordingStopTime,
            FileSaveLocation = settings.FileSaveLocation,
            IsAppendTriggerNameToFileName = settings.IsAppendTriggerNameToFileName,
            IsAppendTagValueToFileName = settings.IsAppendTagValueToFileName,
            SelectedTagName = settings.SelectedTagName,
            IsFileSettingsEnabled = settings.IsFileSettingsEnabled
        };
    }

    /// <summary>
    /// Signal settings copy no save location or file-name options, so FileSaveLocation stays null.
    /// </summary>
    public static VideoRecordingSettings CreateSignalSettings(VideoRecordingSignalSettings settings)
    {
        return new VideoRecordingSettings
        {
            RecordingMode = BackgroundRecordingMode.Signal,
            DeviceName = settings.DeviceName,
            FrameRate = settings.FrameRate,
            RecordingFormat = settings.RecordingFormat,
            IsSignalStopRecordingAfterTimePeriod = settings.IsSignalStopRecordingAfterTimePeriod,
            SignalRecordingStopTime = settings.SignalRecordingStopTime
        };
    }

    /// <summary>
    /// Only this mode copies the prefix flag and RecordingName. Its save location comes from its
    /// own settings object.
    /// </summary>
    public static VideoRecordingSettings CreateTimedAcquisitionSettings(VideoRecordingTimedAcquisitionSettings settings)
    {
        return new VideoRecordingSettings
        {
            RecordingMode = BackgroundRecordingMode.TimedAcquisition,
            DeviceName = settings.DeviceName,
            FrameRate = settings.FrameRate,
            RecordingFormat = settings.RecordingFormat,
            FileSaveLocation = settings.FileSaveLocation,
            TimeAcquiredInterval = settings.TimeAcquiredInterval,
            RecordDuration = settings.RecordDuration,
            IsPrefixNameToFileName = settings.IsPrefixNameToFileName,
            RecordingName = settings.RecordingName
        };
    }
}

/*
 * Holds live image capture settings: recording length, frame rate, trigger options and timed
 * acquisition, with XML conversion. FromXml returns full defaults only for a null element. With an
 * element present, each missing value becomes zero or empty instead of the property default. The
 * integration, filter and IsRecordingTimeEnabled properties are neither written by AsXml nor read
 * by FromXml.
 */
using System;
using System.Windows;
using System.Xml.Linq;
using DalneTec.UI.Wpf.Enums;

namespace DalneTec.UI.Wpf.DisplaySettings;

public class LiveImageSettings
{
    public LiveImageSettings() { }

    /// <summary>
    /// Sets only the recording time and frame rate; every other property keeps its initializer
    /// value.
    /// </summary>
    public LiveImageSettings(TimeSpan recordingTime, double frameRate)
    {
        RecordingTime = recordingTime;
        FrameRate = frameRate;
    }

    public LiveImageSettings(TimeSpan recordingTime, double frameRate, bool isTriggerEnabled,
                             string triggerSource, int triggerCacheTime,
                             TimeSpan triggerPostRecordingTime,
                             bool isTimedAcquiredEnabled, TimeSpan timeAcquiredInterval,
                             bool shouldTimedAcquirePause, FrameImageFormat timedAcquireFormat, string acquireSavePath)
    {
        RecordingTime = recordingTime;
        FrameRate = frameRate;
        IsTriggerEnabled = isTriggerEnabled;
        TriggerSource = triggerSource;
        TriggerCachedTime = triggerCacheTime;
        TriggerPostRecordingTime = triggerPostRecordingTime;
        IsTimedAcquiredEnabled = isTimedAcquiredEnabled;
        TimeAcquiredInterval = timeAcquiredInterval;
        ShouldTimedAcquirePause = shouldTimedAcquirePause;
        TimedAcquireFormat = timedAcquireFormat;
        AcquireSavePath = acquireSavePath;
    }

    public TimeSpan RecordingTime { get; set; } = TimeSpan.FromMinutes(1);

    public double FrameRate { get; set; } = 30;

    public bool IsImageIntegrated { get; set; }

    public ushort IntegrationFrames { get; set; }

    public bool IsFilterAbove { get; set; }

    public int FilterAbove { get; set; }

    public bool IsFilterBelow { get; set; }

    public int FilterBelow { get; set; }

    public bool IsTriggerEnabled { get; set; }

    public string TriggerSource { get; set; } = string.Empty;

    public int TriggerCachedTime { get; set; }

    public TimeSpan TriggerPostRecordingTime { get; set; } = TimeSpan.FromMinutes(1);

    public bool IsTimedAcquiredEnabled { get; set; }

    public TimeSpan TimeAcquiredInterval { get; set; } = TimeSpan.FromMinutes(1);

    public bool ShouldTimedAcquirePause { get; set; }

    public FrameImageFormat TimedAcquireFormat { get; set; } = FrameImageFormat.PNG;

    /// <summary>
    /// Evaluated for every instance, including those the constructors later overwrite. Creating one
    /// therefore reads Application.Current, which must be set.
    /// </summary>
    public string AcquireSavePath { get; set; } = (string)Application.Current.Resources["LiveImagerSettingsPath"];

    public bool IsRecordingTimeEnabled { get; set; } = true;

    /// <summary>
    /// Multiplies the cached time by the frame rate and truncates toward zero. A cached time of 5
    /// at 30 gives 150, and 5 at 29.97 gives 149 (from 149.85).
    /// </summary>
    public int TotalTriggerFrames => (int)(TriggerCachedTime * FrameRate);

    internal static LiveImageSettings FromXml(XElement? settingsRoot)
    {
        if (settingsRoot is null)
        {
            return new LiveImageSettings();
        }

        var timedAcquireFormat = FrameImageFormat.PNG;

        // A missing element passes null, TryParse returns false and PNG is kept. A present name
        // must match the enum spelling that AsXml writes.
        if (Enum.TryParse((string)settingsRoot.Element("ImageFormat"), out FrameImageFormat parsedFormat))
        {
            timedAcquireFormat = parsedFormat;
        }

        // A missing element gives a zero span, not the one-minute initializer default.
        var triggerPostRecordingTime = settingsRoot.Element("TriggerPostRecordingTime") is { } value ? (TimeSpan)value : new TimeSpan();

        // Each missing element falls back to zero or empty. For example, a missing FrameRate gives
        // 0, which makes TotalTriggerFrames 0.
        return new LiveImageSettings(
            recordingTime: (TimeSpan?)settingsRoot.Element("RecordingTime") ?? TimeSpan.Zero,
            frameRate: (double?)settingsRoot.Element("FrameRate") ?? 0,
            isTriggerEnabled: (bool?)settingsRoot.Element("IsTriggerEnabled") ?? false,
            triggerSource: (string?)settingsRoot.Element("TriggerSource") ?? string.Empty,
            triggerCacheTime: (int?)settingsRoot.Element("TriggerCachedTime") ?? 0,
            triggerPostRecordingTime: triggerPostRecordingTime,
            isTimedAcquiredEnabled: (bool?)settingsRoot.Element("IsTimedAcquiredEnabled") ?? false,
            timeAcquiredInterval: (TimeSpan?)settingsRoot.Element("TimeAcquiredInterval") ?? TimeSpan.Zero,
            shouldTimedAcquirePause: (bool?)settingsRoot.Element("ShouldTimedAcquirePause") ?? false,
            timedAcquireFormat: timedAcquireFormat,
            acquireSavePath: (string?)settingsRoot.Element("AcquireSavePath") ?? string.Empty);
    }

    /// <summary>
    /// The TimeSpan values are written as XML duration text that the nullable casts in FromXml
    /// parse back. The format is stored under the ImageFormat name as the enum's name.
    /// </summary>
    internal XElement AsXml()
    {
        return new XElement("LiveImageSettings",
                            new XElement("RecordingTime", RecordingTime),
                            new XElement("FrameRate", FrameRate),
                            new XElement("IsTriggerEnabled", IsTriggerEnabled),
                            new XElement("TriggerSource", TriggerSource),
                            new XElement("TriggerCachedTime", TriggerCachedTime),
                            new XElement("TriggerPostRecordingTime", TriggerPostRecordingTime),
                            new XElement("IsTimedAcquiredEnabled", IsTimedAcquiredEnabled),
                            new XElement("TimeAcquiredInterval", TimeAcquiredInterval),
                            new XElement("ShouldTimedAcquirePause", ShouldTimedAcquirePause),
                            new XElement("ImageFormat", TimedAcquireFormat.ToString()),
                            new XElement("AcquireSavePath", AcquireSavePath));
    }
}

using DalneTec.Common.Localization;
using DalneTec.Common.Resources;

namespace DalneTec.Common.Enumerations;

/// <summary>
/// Display text comes from the CommonStrings resource key on each member, not the member name, so
/// renaming a member leaves its label unchanged. Manual, at zero, is the default value.
/// </summary>
public enum BackgroundRecordingMode
{
    /// <summary>
    /// The manual recording mode
    /// </summary>
    [LocalizableDescription("BackgroundRecordingMode_Manual", typeof(CommonStrings))]
    Manual = 0,

    /// <summary>
    /// The triggered recording mode
    /// </summary>
    [LocalizableDescription("BackgroundRecordingMode_Triggered", typeof(CommonStrings))]
    Triggered = 1,

    /// <summary>
    /// The continuous recording mode
    /// </summary>
    [LocalizableDescription("BackgroundRecordingMode_Continuous", typeof(CommonStrings))]
    Continuous = 2,

    /// <summary>
    /// The IO recording mode
    /// </summary>
    [LocalizableDescription("BackgroundRecordingMode_Signal", typeof(CommonStrings))]
    Signal = 3,

    /// <summary>
    /// The timed acquisition recording mode
    /// </summary>
    [LocalizableDescription("BackgroundRecordingMode_TimedAcquisition", typeof(CommonStrings))]
    TimedAcquisition = 4
}

/*
 * Background modes for an ROI, valued 0 to 4: Off, Background, ReferenceRoi, IO or Tag. Off,
 * ReferenceRoi, IO and Tag use the same resource keys as RoiEmissivityMode, so both enums show the
 * same localized texts for those members.
 */
using DalneTec.Common.Localization;

namespace DalneTec.Common.Enumerations;

public enum RoiBackgroundMode
{
    [LocalizableDescription(nameof(Resources.CommonStrings.ROISettings_Off), typeof(Resources.CommonStrings))]
    Off,
    [LocalizableDescription(nameof(Resources.CommonStrings.ROISettings_Background), typeof(Resources.CommonStrings))]
    Background,
    [LocalizableDescription(nameof(Resources.CommonStrings.ROISettings_ReferenceRoi), typeof(Resources.CommonStrings))]
    ReferenceRoi,
    [LocalizableDescription(nameof(Resources.CommonStrings.ROISettings_IO), typeof(Resources.CommonStrings))]
    IO,
    [LocalizableDescription(nameof(Resources.CommonStrings.ROISettings_Tag), typeof(Resources.CommonStrings))]
    Tag
}

/*
 * Emissivity modes for an ROI, valued 0 to 5: Off, Emissivity, ReferenceRoi, IO,
 * ExternalTemperature or Tag. Each has a localized description in CommonStrings. The keys for Off,
 * ReferenceRoi, IO and Tag are the same ones RoiBackgroundMode uses, so editing one of those texts
 * changes both enums.
 */
using DalneTec.Common.Localization;

namespace DalneTec.Common.Enumerations;

public enum RoiEmissivityMode
{
    [LocalizableDescription(nameof(Resources.CommonStrings.ROISettings_Off), typeof(Resources.CommonStrings))]
    Off,
    [LocalizableDescription(nameof(Resources.CommonStrings.ROISettings_Emissivity), typeof(Resources.CommonStrings))]
    Emissivity,
    [LocalizableDescription(nameof(Resources.CommonStrings.ROISettings_ReferenceRoi), typeof(Resources.CommonStrings))]
    ReferenceRoi,
    [LocalizableDescription(nameof(Resources.CommonStrings.ROISettings_IO), typeof(Resources.CommonStrings))]
    IO,
    [LocalizableDescription(nameof(Resources.CommonStrings.ROISettings_ExternalTemperature), typeof(Resources.CommonStrings))]
    ExternalTemperature,
    [LocalizableDescription(nameof(Resources.CommonStrings.ROISettings_Tag), typeof(Resources.CommonStrings))]
    Tag,
}

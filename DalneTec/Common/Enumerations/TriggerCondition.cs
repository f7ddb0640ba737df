/*
 * Conditions a trigger can test: above a high threshold, below a low threshold, inside or outside
 * a range, equal or not equal to a value, or a changed value. HighThreshold is pinned at 0 and the
 * rest follow through ValueChanged at 6. Each has a localized description keyed in CommonStrings
 * under the TriggerModeType prefix.
 */
using DalneTec.Common.Localization;

namespace DalneTec.Common.Enumerations;

public enum TriggerCondition
{
    [LocalizableDescription(nameof(Resources.CommonStrings.TriggerModeType_HighThreshold), typeof(Resources.CommonStrings))]
    HighThreshold = 0,
    [LocalizableDescription(nameof(Resources.CommonStrings.TriggerModeType_LowThreshold), typeof(Resources.CommonStrings))]
    LowThreshold,
    [LocalizableDescription(nameof(Resources.CommonStrings.TriggerModeType_InsideRange), typeof(Resources.CommonStrings))]
    InsideRange,
    [LocalizableDescription(nameof(Resources.CommonStrings.TriggerModeType_OutsideRange), typeof(Resources.CommonStrings))]
    OutsideRange,
    [LocalizableDescription(nameof(Resources.CommonStrings.TriggerModeType_EqualsTo), typeof(Resources.CommonStrings))]
    EqualsTo,
    [LocalizableDescription(nameof(Resources.CommonStrings.TriggerModeType_NotEqualTo), typeof(Resources.CommonStrings))]
    NotEqualTo,
    [LocalizableDescription(nameof(Resources.CommonStrings.TriggerModeType_ValueChanged), typeof(Resources.CommonStrings))]
    ValueChanged
}

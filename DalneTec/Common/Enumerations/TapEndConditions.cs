using DalneTec.Common.Localization;

namespace DalneTec.Common.Enumerations;

/// <summary>
/// What ends a tap; every member but None and Time has a localized description.
/// </summary>
public enum TapEndConditions
{
    [LocalizableDescription(nameof(Resources.CommonStrings.TapEndConditions_AutoTap), typeof(Resources.CommonStrings))]
    AutoTap,
    [LocalizableDescription(nameof(Resources.CommonStrings.TapEndConditions_Alarm), typeof(Resources.CommonStrings))]
    Alarm,
    [LocalizableDescription(nameof(Resources.CommonStrings.TapEndConditions_Trigger), typeof(Resources.CommonStrings))]
    Trigger,
    [LocalizableDescription(nameof(Resources.CommonStrings.TapEndConditions_External), typeof(Resources.CommonStrings))]
    External,
    None,
    Time
}

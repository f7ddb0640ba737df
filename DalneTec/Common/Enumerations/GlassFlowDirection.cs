/*
 * Glass flow direction, with Towards as 0 and Away as 1, each carrying a localized description
 * from CommonStrings.
 */
using DalneTec.Common.Localization;

namespace DalneTec.Common.Enumerations;

public enum GlassFlowDirection
{
    [LocalizableDescription(nameof(Resources.CommonStrings.Glass_FlowDirection_Towards), typeof(Resources.CommonStrings))]
    Towards = 0,
    [LocalizableDescription(nameof(Resources.CommonStrings.Glass_FlowDirection_Away), typeof(Resources.CommonStrings))]
    Away = 1
}

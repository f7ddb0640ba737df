/*
 * Three glass flame detection types, valued 0 to 2. Each has a localized description whose
 * resource key and resource type are named in its LocalizableDescription attribute.
 */
using DalneTec.Common.Localization;

namespace DalneTec.Common.Enumerations;

public enum GlassFlameDetectionType
{
    [LocalizableDescription(nameof(Resources.CommonStrings.GlassConfiguration_FlameDetectType_Auto_Threshold), typeof(Resources.CommonStrings))]
    Auto_Threshold,
    [LocalizableDescription(nameof(Resources.CommonStrings.GlassConfiguration_FlameDetectType_Auto_AI), typeof(Resources.CommonStrings))]
    Auto_AI,
    [LocalizableDescription(nameof(Resources.CommonStrings.GlassConfiguration_FlameDetectType_IO), typeof(Resources.CommonStrings))]
    IO
}

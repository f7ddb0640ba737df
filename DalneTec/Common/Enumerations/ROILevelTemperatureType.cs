/*
 * ROI level temperature types, Above as 0 and Below as 1, each with a localized description from
 * CommonStrings.
 */
using DalneTec.Common.Localization;

namespace DalneTec.Common.Enumerations;

public enum ROILevelTemperatureType
{
    [LocalizableDescription(nameof(Resources.CommonStrings.ROILevelTemperatureTypeEnum_Above), typeof(Resources.CommonStrings))]
    Above,
    [LocalizableDescription(nameof(Resources.CommonStrings.ROILevelTemperatureTypeEnum_Below), typeof(Resources.CommonStrings))]
    Below
}

/*
 * ROI label positions: top-left 0, top-right 1, bottom-left 2 and bottom-right 3. Each member's
 * localized description is looked up in CommonStrings by the key named in its attribute.
 */
using DalneTec.Common.Localization;

namespace DalneTec.Common.Enumerations;

public enum RoiLabelType
{
    [LocalizableDescription(nameof(Resources.CommonStrings.ROILabelType_TopLeft), typeof(Resources.CommonStrings))]
    TopLeft,
    [LocalizableDescription(nameof(Resources.CommonStrings.ROILabelType_TopRight), typeof(Resources.CommonStrings))]
    TopRight,
    [LocalizableDescription(nameof(Resources.CommonStrings.ROILabelType_BottomLeft), typeof(Resources.CommonStrings))]
    BottomLeft,
    [LocalizableDescription(nameof(Resources.CommonStrings.ROILabelType_BottomRight), typeof(Resources.CommonStrings))]
    BottomRight
}

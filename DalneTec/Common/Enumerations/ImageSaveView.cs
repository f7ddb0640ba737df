/*
 * Image save views whose values are character codes, so Batch is 'B' (66) and Camera is 'C' (67),
 * each localized.
 */
using DalneTec.Common.Localization;

namespace DalneTec.Common.Enumerations;

public enum ImageSaveView
{
    [LocalizableDescription(nameof(Resources.CommonStrings.Batch_View), typeof(Resources.CommonStrings))]
    Batch = 'B',
    [LocalizableDescription(nameof(Resources.CommonStrings.Camera_View), typeof(Resources.CommonStrings))]
    Camera = 'C',
}

/*
 * Background correction is either manual (0) or automatic (1), and each value carries a
 * localization key for its display text.
 */
namespace DalneTec.UI.Wpf.Enums
{
    using DalneTec.Common.Localization;
    using DalneTec.UI.Wpf.Resources;

    public enum BackgroundCorrectionModesEnum
    {
        [LocalizableDescriptionAttribute("BackgroundCorrectionModesEnum_Manual", typeof(StringResources))]
        Manual = 0,

        [LocalizableDescriptionAttribute("BackgroundCorrectionModesEnum_Auto", typeof(StringResources))]
        Auto = 1,
    }
}

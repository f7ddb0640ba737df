/*
 * An off or on switch for barrel distortion, numbered 0 and 1, using the generic Off and On
 * resource keys.
 */
namespace DalneTec.UI.Wpf.Enums
{
    using DalneTec.Common.Localization;
    using DalneTec.UI.Wpf.Resources;

    public enum BarrelDistortionEnum
    {
        [LocalizableDescriptionAttribute("Off", typeof(StringResources))]
        Off = 0,

        [LocalizableDescriptionAttribute("On", typeof(StringResources))]
        On = 1
    }
}

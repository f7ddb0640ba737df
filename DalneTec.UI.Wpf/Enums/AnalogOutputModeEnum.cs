/*
 * Analog output current ranges, 4 to 20 mA stored as 0 and 0 to 20 mA as 1, each with a localized
 * description.
 */
namespace DalneTec.UI.Wpf.Enums
{
    using DalneTec.Common.Localization;
    using DalneTec.UI.Wpf.Resources;

    public enum AnalogOutputModeEnum
    {
        [LocalizableDescriptionAttribute("AnalogOutputModeEnum_FourToTwentyMA", typeof(StringResources))]
        mA420 = 0,

        [LocalizableDescriptionAttribute("AnalogOutputModeEnum_ZeroToTwentyMA", typeof(StringResources))]
        mA020 = 1
    }
}

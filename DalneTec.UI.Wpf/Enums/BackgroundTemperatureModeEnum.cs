/*
 * Picks the background temperature source, which is off, the camera's own temperature or a remote
 * value, numbered 0 to 2. Off uses the generic "Off" resource key, not an enum-prefixed one.
 */
using DalneTec.Common.Localization;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.Enums
{
    public enum BackgroundTemperatureModeEnum
    {
        [LocalizableDescriptionAttribute("Off", typeof(StringResources))]
        Off = 0,

        [LocalizableDescriptionAttribute("BackgroundTemperatureModeEnum_CameraTemperature", typeof(StringResources))]
        CameraTemperature = 1,

        [LocalizableDescriptionAttribute("BackgroundTemperatureModeEnum_Remote", typeof(StringResources))]
        Remote = 2
    }
}

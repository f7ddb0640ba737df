/*
 * Lists the two exposure modes, Auto and Manual, each with a localized display text taken from
 * StringResources.
 */
using DalneTec.Common.Localization;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.Enums;

public enum ExposureModeEnum
{
    [LocalizableDescription(nameof(StringResources.ExposureModeEnum_Auto), typeof(StringResources))]
    Auto,

    [LocalizableDescription(nameof(StringResources.ExposureModeEnum_Manual), typeof(StringResources))]
    Manual
}

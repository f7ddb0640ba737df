/*
 * Lists two choices, Peak and Valley, each labelled through a localized description resource key.
 */
using DalneTec.Common.Localization;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.Enums;

public enum PeakValleyPickerEnum
{
    [LocalizableDescription(nameof(StringResources.PeakValleyPickerEnum_Peak), typeof(StringResources))]
    Peak,

    [LocalizableDescription(nameof(StringResources.PeakValleyPickerEnum_Valley), typeof(StringResources))]
    Valley
};

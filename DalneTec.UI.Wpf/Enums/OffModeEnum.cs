/*
 * Lists two options, Hold and Reset, whose localized display texts are looked up in
 * StringResources.
 */
using DalneTec.Common.Localization;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.Enums;

public enum OffModeEnum
{
    [LocalizableDescription(nameof(StringResources.OffModeEnum_Hold), typeof(StringResources))]
    Hold,

    [LocalizableDescription(nameof(StringResources.OffModeEnum_Reset), typeof(StringResources))]
    Reset
}

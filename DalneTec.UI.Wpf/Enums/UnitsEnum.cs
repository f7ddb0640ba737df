/*
 * Lists three temperature units with localized labels. The members are unnumbered, so F is 0 and
 * is therefore the value of any unset UnitsEnum field.
 */
using DalneTec.Common.Localization;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.Enums;

/// <summary>
/// Displays what temperature unit is being used
/// </summary>
public enum UnitsEnum
{
    [LocalizableDescription(nameof(StringResources.UnitsEnum_F), typeof(StringResources))]
    F,

    [LocalizableDescription(nameof(StringResources.UnitsEnum_C), typeof(StringResources))]
    C,

    [LocalizableDescription(nameof(StringResources.UnitsEnum_K), typeof(StringResources))]
    K
}

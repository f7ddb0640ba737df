/*
 * Lists six modes, each tied to a localized display text through the LocalizableDescription
 * attribute. The members carry no explicit values, so they number from zero in declaration order:
 * Mono1 is 0 and App is 5. Reordering them changes those numbers.
 */
using DalneTec.Common.Localization;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.Enums;

public enum ModeEnum
{
    [LocalizableDescription(nameof(StringResources.ModeEnum_Mono1), typeof(StringResources))]
    Mono1,

    [LocalizableDescription(nameof(StringResources.ModeEnum_Mono2), typeof(StringResources))]
    Mono2,

    [LocalizableDescription(nameof(StringResources.ModeEnum_Ratio), typeof(StringResources))]
    Ratio,

    [LocalizableDescription(nameof(StringResources.ModeEnum_Multi), typeof(StringResources))]
    Multi,

    [LocalizableDescription(nameof(StringResources.ModeEnum_Duo), typeof(StringResources))]
    Duo,

    [LocalizableDescription(nameof(StringResources.ModeEnum_App), typeof(StringResources))]
    App
}

/*
 * Lists two contact states, each tied to a localized display text that the LocalizableDescription
 * attribute looks up by resource key.
 */
using DalneTec.Common.Localization;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.Enums;

public enum ContactStateEnum
{
    [LocalizableDescription(nameof(StringResources.ContactStateEnum_NormallyOpen), typeof(StringResources))]
    NormallyOpen,

    [LocalizableDescription(nameof(StringResources.ContactStateEnum_NormallyClose), typeof(StringResources))]
    NormallyClose,
}

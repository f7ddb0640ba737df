/*
 * Lists three states. Off and On reuse the shared Off and On resource strings rather than keys of
 * their own.
 */
using DalneTec.Common.Localization;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.Enums;

public enum NucStateEnum
{
    [LocalizableDescription(nameof(StringResources.Off), typeof(StringResources))]
    Off,

    [LocalizableDescription(nameof(StringResources.On), typeof(StringResources))]
    On,

    [LocalizableDescription(nameof(StringResources.NucStateEnum_Inhibit), typeof(StringResources))]
    Inhibit
} 

/*
 * Lists the user interface languages, each with a localized display name read from StringResources
 * by key. Unspecified is fixed at zero, so default(LanguageEnum) and any unset field of this type
 * read as Unspecified. EnglishUK is fixed at one, and each later member takes the previous value
 * plus one: EnglishUS is 2, German 3, French 4, and so on up to Polish at 12. Inserting a member
 * in the middle shifts every later number, so integer values that were stored earlier would map to
 * different languages.
 */
using DalneTec.Common.Localization;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.Enums;

public enum LanguageEnum
{
    [LocalizableDescription(nameof(StringResources.LanguageEnum_UnspecifiedLanguage), typeof(StringResources))]
    Unspecified = 0x00,

    [LocalizableDescription(nameof(StringResources.LanguageEnum_EnglishUK), typeof(StringResources))]
    EnglishUK = 0x01,


    [LocalizableDescription(nameof(StringResources.LanguageEnum_EnglishUS), typeof(StringResources))]
    EnglishUS,


    [LocalizableDescription(nameof(StringResources.LanguageEnum_German), typeof(StringResources))]
    German,


    [LocalizableDescription(nameof(StringResources.LanguageEnum_French), typeof(StringResources))]
    French,


    [LocalizableDescription(nameof(StringResources.LanguageEnum_Italian), typeof(StringResources))]
    Italian,


    [LocalizableDescription(nameof(StringResources.LanguageEnum_Spanish), typeof(StringResources))]
    Spanish,


    [LocalizableDescription(nameof(StringResources.LanguageEnum_BrazilianPortuguese), typeof(StringResources))]
    BrazilianPortuguese,


    [LocalizableDescription(nameof(StringResources.LanguageEnum_Japanese), typeof(StringResources))]
    Japanese,


    [LocalizableDescription(nameof(StringResources.LanguageEnum_MandarinChinese), typeof(StringResources))]
    MandarinChinese,


    [LocalizableDescription(nameof(StringResources.LanguageEnum_SKorean), typeof(StringResources))]
    SKorean,


    [LocalizableDescription(nameof(StringResources.LanguageEnum_Russian), typeof(StringResources))]
    Russian,


    [LocalizableDescription(nameof(StringResources.LanguageEnum_Polish), typeof(StringResources))]
    Polish
};

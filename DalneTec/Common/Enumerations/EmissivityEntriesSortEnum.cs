/*
 * Four sort orders for emissivity entries, by material name or by emissivity value, valued 0 to 3.
 * Only the first four members carry localized descriptions. The last four are aliases that share
 * those values, so MaterialAscending equals AToZ, and ToString on a shared value may return either
 * name.
 */
using DalneTec.Common.Localization;

namespace DalneTec.Common.Enumerations;

public enum EmissivityEntriesSortEnum
{
    [LocalizableDescription(nameof(Resources.CommonStrings.EmissivityEntriesSortEnum_AToZ), typeof(Resources.CommonStrings))]
    AToZ,
    [LocalizableDescription(nameof(Resources.CommonStrings.EmissivityEntriesSortEnum_ZToA), typeof(Resources.CommonStrings))]
    ZToA,
    [LocalizableDescription(nameof(Resources.CommonStrings.EmissivityEntriesSortEnum_LowToHighε), typeof(Resources.CommonStrings))]
    LowToHighε,
    [LocalizableDescription(nameof(Resources.CommonStrings.EmissivityEntriesSortEnum_HighToLowε), typeof(Resources.CommonStrings))]
    HighToLowε,
    // The emissivity manager's names for the same four orders.
    MaterialAscending = AToZ,
    MaterialDescending = ZToA,
    EmissivityAscending = LowToHighε,
    EmissivityDescending = HighToLowε,
}

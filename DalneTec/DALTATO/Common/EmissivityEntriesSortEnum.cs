/*
 * Sort orders for emissivity entries, valued 0 to 3. Each one carries a LocalizableDescription
 * whose key is the enum name, an underscore and the member name.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ServiceModel;
using DalneTec.DALTATO.Common.Resources;

namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// List of the sorting options for the emissivity data tags
    /// </summary>
    public enum EmissivityEntriesSortEnum
    {
        [LocalizableDescription("EmissivityEntriesSortEnum_AToZ", typeof(CommonStrings))]
        AToZ = 0,
        [LocalizableDescription("EmissivityEntriesSortEnum_ZToA", typeof(CommonStrings))]
        ZToA = 1,
        /// <summary>
        /// Both the member name and its key end in the Greek letter epsilon, which is part of the
        /// literal key text.
        /// </summary>
        [LocalizableDescription("EmissivityEntriesSortEnum_LowToHighε", typeof(CommonStrings))]
        LowToHighε = 2,
        [LocalizableDescription("EmissivityEntriesSortEnum_HighToLowε", typeof(CommonStrings))]
        HighToLowε = 3
    }
}

using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Xml.Schema;
using DalneTec.DALTATO.Common.Resources;

namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// An enum describing the ranges for an LSPHD A Output
    /// </summary>
    public enum LsphdAnalogRange
    {
        /// <summary>
        /// The values are 0 and 4, not 0 and 1, so casting an index of 1 gives an unnamed value.
        /// </summary>
        [LocalizableDescription("LsphdAnalogRange_Zero", typeof(CommonStrings))]
        Zero = 0,
        [LocalizableDescription("LsphdAnalogRange_Four", typeof(CommonStrings))]
        Four = 4
    }
}

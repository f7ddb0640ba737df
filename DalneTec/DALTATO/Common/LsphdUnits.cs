using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// An Enum describing LSPHD Units Options
    /// </summary>
    public enum LsphdUnits
    {
        /// <summary>
        /// Percentage is zero and is therefore the default for an unset value.
        /// </summary>
        Percentage = 0,
        Distance = 1
    }
}

using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// An enum describing the functions for an LSPHD A Input
    /// </summary>
    public enum LsphdAnalogInputFunctions
    {
        /// <summary>
        /// ProcessInput is zero and is therefore the default for an unset value.
        /// </summary>
        ProcessInput = 0,
        ProductSpeed = 1,
        ScannerDistance = 2,
        EmissivityInput = 3
    }
}

using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Xml.Schema;


namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// Enum with all available scan data sources.
    /// </summary>
    public enum ScanDataSource
    {
        /// <summary>
        /// RealTime is zero and is therefore the default for an unset value.
        /// </summary>
        RealTime = 0,
        RealTimeProduct = 1,
        Database = 2
    }
}

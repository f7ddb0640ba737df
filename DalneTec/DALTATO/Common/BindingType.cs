using System;
using System.CodeDom.Compiler;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;


namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// Enum listing the supported binding types
    /// </summary>
    [Serializable]
    [GeneratedCode("System.Xml", "4.6.1067.0")]
    public enum BindingType
    {
        Device,
        SingleTag,
        MultipleTag,
        UserData
    }
}

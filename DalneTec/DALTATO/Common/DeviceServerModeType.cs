using System;
using System.CodeDom.Compiler;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using DalneTec.DALTATO.Common;

namespace DalneTec.DALTATO.Common
{
    [Serializable()]
    [GeneratedCode("System.Xml", "4.0.30319.233")]
    public enum DeviceServerModeType
    {
        Master,

        Slave,
    }
}

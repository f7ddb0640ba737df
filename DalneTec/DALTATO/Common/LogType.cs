using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ServiceModel;


namespace DalneTec.DALTATO.Common
{
  /// <summary>
  /// Information for log type.
  /// </summary>
  public enum LogType
  {
    /// <summary>
    /// Continuous is zero and is therefore the default for an unset value.
    /// </summary>
    Continuous = 0,
    Triggered = 1
  }
}

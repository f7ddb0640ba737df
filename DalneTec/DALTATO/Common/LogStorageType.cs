using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ServiceModel;


namespace DalneTec.DALTATO.Common
{
  /// <summary>
  /// Information for log storage type.
  /// </summary>
  public enum LogStorageType
  {
    /// <summary>
    /// FileStorage is zero and is therefore the default for an unset value.
    /// </summary>
    FileStorage = 0,
    DatabaseStorage = 1
  }
}

using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Diagnostics;
using System.ServiceModel;


namespace DalneTec.DALTATO.Common
{
  /// <summary>
  /// Identifies the priority levels for eventlogging.
  /// </summary>
  public enum EventLogLevel {
    /// <summary>
    /// Lower values are more severe, from Fatal at 0 down to Trace at 5.
    /// </summary>
    Fatal = 0,
    Error = 1,
    Warn = 2,
    Info = 3,
    Debug = 4,
    Trace = 5,
  };

}

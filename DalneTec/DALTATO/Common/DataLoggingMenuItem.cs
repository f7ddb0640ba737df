using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;


namespace DalneTec.DALTATO.Common
{
  /// <summary>
  /// List of logging menu items.
  /// </summary>
  public enum DataLoggingMenuItem
  {
    /// <summary>
    /// DataLogging is zero and is therefore the default for an unset value.
    /// </summary>
    DataLogging = 0,
    FileSettings = 1,
    Trigger = 2
  }
}

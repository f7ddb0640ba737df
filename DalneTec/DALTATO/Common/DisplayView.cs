using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;


namespace DalneTec.DALTATO.Common
{
  /// <summary>
  /// List of all display view supported by the H5i.
  /// </summary>
  public enum DisplayView
  {
    /// <summary>
    /// None is zero, so a default value means no view. The explicit values run without gaps up to
    /// MapDisplay at 14.
    /// </summary>
    None = 0,  // no view is active
    SpotOverview = 1,
    ScanGraph = 2,
    ImagerLive = 3,
    TrendGraph = 4,
    GridData = 5,
    Gauge = 6,
    SimpleValue = 7,
    Histogram = 8,
    ProfileLine = 9,
    ImagerPlayer = 10,
    LiveGrid = 11,
    IOModules = 12,    
    Glass = 13,
    MapDisplay = 14,
  };
}

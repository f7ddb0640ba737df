/*
 * Holds the minimum, maximum and mean, the batch and foam coverage as percent and pixel count, the
 * grid position and the warning and alarm flags for one cell, row or column, and maps them to a
 * Cell element with short child names.
 */
using System.Xml.Linq;

namespace DalneTec.Processors.Applications.Glass;

public class BatchResultsItem
{
  public double Min { get; set; }

  public double Max { get; set; }

  public double Mean { get; set; }

  public double BatchPc { get; set; }

  public int BatchPx { get; set; }

  public double FoamPc { get; set; }

  public int FoamPx { get; set; }

  public int Row { get; set; }

  public int Column { get; set; }

  public bool BatchWarning { get; set; }

  public bool BatchAlarm { get; set; }

  public bool FoamWarning { get; set; }

  public bool FoamAlarm { get; set; }

  /// <summary>
  /// lowers, lEdge and rEdge are neither written by AsXml nor read by FromXml, so they are lost in
  /// an XML round trip.
  /// </summary>
  internal int[] lowers { get; set; }

  internal bool lEdge { get; set; }

  internal bool rEdge { get; set; }

  /// <summary>
  /// All 13 children must be present; the explicit conversions throw on a missing element or on
  /// text that does not parse as the target type.
  /// </summary>
  internal static BatchResultsItem FromXml(XElement xItem)
  {
    return new BatchResultsItem
    {
      Min = (double)xItem.Element("Min"),
      Max = (double)xItem.Element("Max"),
      Mean = (double)xItem.Element("Mean"),
      BatchPc = (double)xItem.Element("BPC"),
      BatchPx = (int)xItem.Element("BPX"),
      FoamPc = (double)xItem.Element("FPC"),
      FoamPx = (int)xItem.Element("FPX"),
      Row = (int)xItem.Element("R"),
      Column = (int)xItem.Element("C"),
      BatchWarning = (bool)xItem.Element("BW"),
      BatchAlarm = (bool)xItem.Element("BA"),
      FoamWarning = (bool)xItem.Element("FW"),
      FoamAlarm = (bool)xItem.Element("FA")
    };
  }

  public XElement AsXml()
  {
    // Row and column entries are also written as Cell elements; only the parent element (Cells,
    // Cols or Rows) tells them apart.
    return new XElement("Cell", new object[13]
    {
        new XElement("Min", Min),
        new XElement("Max", Max),
        new XElement("Mean", Mean),
        new XElement("BPC", BatchPc),
        new XElement("BPX", BatchPx),
        new XElement("FPC", FoamPc),
        new XElement("FPX", FoamPx),
        new XElement("R", Row),
        new XElement("C", Column),
        new XElement("BW", BatchWarning),
        new XElement("BA", BatchAlarm),
        new XElement("FW", FoamWarning),
        new XElement("FA", FoamAlarm)
    });
  }
}

/*
 * Holds per-cell, per-row and per-column batch and foam statistics for a RowCount by ColCount grid
 * and converts them to and from XML. AsXml writes the two counts followed by Cells, Cols and Rows,
 * each holding one item element per entry, and FromXml reads that same layout back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DalneTec.Processors.Applications.Glass;

public class BatchResults
{
  /// <summary>
  /// Empty lists let callers add items without null checks, and FromXml(null) returns this empty
  /// state.
  /// </summary>
  public BatchResults()
  {
    CellResults = new List<BatchResultsItem>();
    RowResults = new List<BatchResultsItem>();
    ColumnResults = new List<BatchResultsItem>();
  }

  public int RowCount { get; set; }

  public int ColCount { get; set; }

  public List<BatchResultsItem> CellResults { get; set; }

  public List<BatchResultsItem> RowResults { get; set; }

  public List<BatchResultsItem> ColumnResults { get; set; }

  /// <summary>
  /// A present element must carry all five children: a missing count throws in the int conversion,
  /// and a missing Cells, Cols or Rows throws when Elements() is called on null.
  /// </summary>
  public static BatchResults FromXml(XElement xBatchResults)
  {
    if (xBatchResults == null)
    {
      return new BatchResults();
    }
    return new BatchResults
    {
      RowCount = (int)xBatchResults.Element("RowCount"),
      ColCount = (int)xBatchResults.Element("ColCount"),
      CellResults = new List<BatchResultsItem>(xBatchResults.Element("Cells").Elements().Select(xCell => BatchResultsItem.FromXml(xCell))),
      ColumnResults = new List<BatchResultsItem>(xBatchResults.Element("Cols").Elements().Select(xCol => BatchResultsItem.FromXml(xCol))),
      RowResults = new List<BatchResultsItem>(xBatchResults.Element("Rows").Elements().Select(xRow => BatchResultsItem.FromXml(xRow)))
    };
  }

  public XElement AsXml()
  {
    XElement xBatchResults = new XElement("BatchResults", new object[2]
    {
        new XElement("RowCount", RowCount),
        new XElement("ColCount", ColCount)
    });
    XElement xCells = new XElement("Cells");
    // Null lists still produce empty Cells, Cols and Rows elements, so FromXml can always read the
    // output back.
    if (CellResults != null)
    {
      foreach (BatchResultsItem cell in CellResults)
      {
        xCells.Add(cell.AsXml());
      }
    }

    XElement xColumns = new XElement("Cols");
    if (ColumnResults != null)
    {
      foreach (BatchResultsItem column in ColumnResults)
      {
        xColumns.Add(column.AsXml());
      }
    }

    XElement xRows = new XElement("Rows");
    if (RowResults != null)
    {
      foreach (BatchResultsItem row in RowResults)
      {
        xRows.Add(row.AsXml());
      }
    }
    xBatchResults.Add(new object[3] { xCells, xColumns, xRows });
    return xBatchResults;
  }
}

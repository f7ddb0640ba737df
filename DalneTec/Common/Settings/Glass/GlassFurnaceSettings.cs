/*
 * Holds the glass furnace settings and turns them into and out of XML. AsXml lets SettingsBase
 * write the ordinary properties, then appends the two-dimensional BatchCells grid, which
 * SettingsBase skips, as a BatchCells element of Row elements. FromXml removes that element from a
 * copy, reads the rest through SettingsBase, then rebuilds the grid from the original element.
 * AsString gives the same XML as one unindented string.
 */
using System.Runtime.Serialization;
using System.Windows;
using System.Xml.Linq;
using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Settings.Glass;

/// <summary>
/// The glass furnace application: the camera and its view, the flame areas and how flames are
/// detected, the batch area and its grid of cells, the target and marker lines and the AI model.
/// Kept as text named "GlassFurnaceSettings" in the application settings and in each frame's
/// metadata.
/// </summary>
public class GlassFurnaceSettings
{
    public string CameraName { get; set; }
    public bool SelectedDeviceChanged { get; set; }
    public bool DefaultFurnaceSettings { get; set; } = true;
    public int FurnaceSettingsVersion { get; set; }
    public int ImageRotation { get; set; }
    public bool CameraView { get; set; }
    public bool BatchView { get; set; }
    public double FurnaceLength { get; set; }
    public double FurnaceWidth { get; set; }
    public PaletteSettings PaletteSettings { get; set; } = new PaletteSettings();

    public GlassFlameMode FlameMode { get; set; }
    public GlassFlameDetectionType FlameDetectionType { get; set; }
    public GlassFlameFilterMode FlameFilterMode { get; set; }
    public int FlameFilterThreshold { get; set; }
    public int FlameDirectionFilterLimit { get; set; } = 10;
    public GlassFlowDirection FlowDirection { get; set; }
    public GlassFlameDirection LastFlameReversalDirection { get; set; }
    public Rect LeftFlameArea { get; set; }
    public Rect RightFlameArea { get; set; }
    public TimeSpan FrameSavePeriod { get; set; }
    public TimeSpan HistoricalWaitTime { get; set; }
    public TimeSpan FlameBurpTimeout { get; set; }
    public int ReversalLoggingCounter { get; set; }
    public LoggingFileExtensions SelectedReversalAnalysisLoggingFormat { get; set; }

    public List<Point> BatchArea { get; set; } = new List<Point>();
    public List<Point> BottomLeftIgnorePoints { get; set; } = new List<Point>();
    public List<Point> BottomRightIgnorePoints { get; set; } = new List<Point>();
    public bool IgnoreCorners { get; set; }
    public int BatchOffsetC { get; set; }
    public int BatchRangeC { get; set; }
    public int BatchLinePercent { get; set; }
    public bool IsBatchSaved { get; set; }
    public int RowCount { get; set; }
    public int ColCount { get; set; }

    /// <summary>
    /// RowCount by ColCount cells.
    /// </summary>
    [IgnoreDataMember]
    public BatchCell[,] BatchCells { get; set; } = new BatchCell[0, 0];

    public bool ShowTargetline { get; set; }
    public float TargetBatchLine { get; set; }
    public int WarningPercentTargetline { get; set; }
    public int AlarmPercentTargetline { get; set; }
    public bool ShowBatchline { get; set; }
    public bool ShowMarkerlines { get; set; }
    public List<float> MarkerLinesDistances { get; set; } = new List<float>();
    public bool EnableWallMeasurement { get; set; }

    public string SelectedModelName { get; set; }
    public float SelectedModelConfidenceLevel { get; set; }
    public int SelectedProjectionDistance { get; set; }

    /// <summary>
    /// The cells are written row by row after the other values.
    /// </summary>
    public XElement AsXml()
    {
        var element = SettingsBase.ToXml(this);
        // Rows follow the first dimension and cells the second: a 2 by 3 grid gives two Row
        // elements of three cells each, and an empty grid gives an empty BatchCells element.
        element.Add(new XElement("BatchCells", Enumerable.Range(0, BatchCells.GetLength(0)).Select(row =>
            new XElement("Row", Enumerable.Range(0, BatchCells.GetLength(1)).Select(col => SettingsBase.ToXml(BatchCells[row, col]))))));
        return element;
    }

    public static GlassFurnaceSettings FromXml(XElement element)
    {
        var values = new XElement(element);
        // Dropping the children without a namespace removes BatchCells from the copy before
        // SettingsBase reads it; the caller's element is not changed.
        values.Elements().Where(x => x.Name.Namespace == XNamespace.None).Remove();
        var settings = SettingsBase.FromXml<GlassFurnaceSettings>(values);
        // A missing BatchCells element gives no rows, so the grid becomes 0 by 0.
        var rows = element.Element("BatchCells")?.Elements().Select(x => x.Elements().Select(cell => SettingsBase.FromXml<BatchCell>(cell)).ToList()).ToList() ?? [];
        // The grid size comes from the XML, not from RowCount and ColCount: it is the number of
        // Row elements by the cell count of the first row.
        settings.BatchCells = new BatchCell[rows.Count, rows.Count > 0 ? rows[0].Count : 0];
        for (var row = 0; row < rows.Count; row++)
        {
            // Each row is copied only up to its own length, so a row shorter than the first leaves
            // its last cells null.
            for (var col = 0; col < rows[row].Count; col++)
            {
                settings.BatchCells[row, col] = rows[row][col];
            }
        }
        return settings;
    }

    public string AsString()
    {
        // DisableFormatting keeps the text on one line with no added whitespace.
        return AsXml().ToString(SaveOptions.DisableFormatting);
    }
}

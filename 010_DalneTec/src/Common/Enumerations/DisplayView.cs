namespace DalneTec.Common.Enumerations;

/// <summary>
/// Identifies a display view type. None is the first member, so it is the default value of an
/// uninitialized field.
/// </summary>
public enum DisplayView
{
    None,
    SpotOverview,
    ScanGraph,
    ImagerLive,
    TrendGraph,
    GridData,
    Gauge,
    SimpleValue,
    Histogram,
    ProfileLine,
    ImagerPlayer,
    LiveGrid,
    IOModules,
    Glass,
    MapDisplay,
    HistoricalTrendGraph,
    SlagOverView,
    SimpleValueInput,
    SlagProgressBar,
    SpotPlusImageView,
    CalculatedImage,
    ROIAnalysisView,
    GlassHistoryView,
    WallTemperatureGraph,
    BatchTableControl
}

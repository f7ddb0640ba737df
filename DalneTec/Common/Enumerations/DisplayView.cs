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
    BatchTableControl,

    // Views of the instrument and device products sharing this list: a device's own view
    // (thermal image, scanner, actuator, smart trigger, SDS, packages), the instrument views
    // that can be added (data log, density, pressure level, overview, trend, meter, vibration)
    // and the module views.
    ThermalImage,
    VALVOBEX_Package,
    Garsatec_Package,
    Scanner,
    Actuator,
    SmartTrigger,
    SDS,
    Datalog,
    Density,
    PressureLevel,
    Overview,
    Trend,
    Meter,
    IpMeter,
    Vibration,
    IpVibration,
    MultiModuleInstrument,
    PulseInhalationModuleView
}

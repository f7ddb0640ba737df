/*
 * Plots glass furnace wall temperatures against image height in a SciChart chart, together with a
 * batch-percent histogram and vertical target, calculated-batch and marker lines, all read from
 * the GlassBatchProcessor resolved at construction. The constructor builds four renderable series
 * once and subscribes to processor and display-unit events. Every later refresh goes through
 * MethodFlow, which refills the data series and rebuilds all annotation lines; processor events
 * are queued onto the application dispatcher first. The visibility properties find series through
 * a map keyed by series id, and find annotations through fixed indices that match the order
 * AddAllAnnotationLines adds them. Dispose detaches the handlers and drops the processor
 * reference, which queued callbacks check before refreshing.
 */
using CommonServiceLocator;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings.Glass;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Processors.Applications.Glass;
using DalneTec.UI.Wpf.Converters;
using DalneTec.UI.Wpf.Resources;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace DalneTec.UI.Wpf.ViewModels.Glass;
public class WallMeasurementChartControlViewModel : MessageViewModel
{
    /// <summary>
    /// Keys for _graphSeriesMap; each one names one of the four series that Initialize creates.
    /// </summary>
    private enum GraphSeriesIds
    {
        Histogram,
        RightWallTemp,
        LeftWallTemp,
        BatchGraph,
    }

    /// <summary>
    /// Keys for _graphAnnotationMap, whose values are positions in _annotationsMarkerlines rather
    /// than ids.
    /// </summary>
    private enum GraphAnnotationIds
    {
        Targetline,
        Batchline,
        Markerlines,
    }

    private string _viewId;
    private GlassBatchProcessor? _batchProcessor;
    /// <summary>
    /// Label text for the batch line annotation, with TargetlineName and MarkerlineName used the
    /// same way; CreateAnnotationLine styles a line as a marker when its label starts with
    /// MarkerlineName.
    /// </summary>
    private const string BatchlineName = "Calculated";
    private const string TargetlineName = "Target";
    private const string MarkerlineName = "Marker";
    /// <summary>
    /// Set at the end of Initialize; MethodFlow does nothing while it is false.
    /// </summary>
    private bool _initialised = false;
    /// <summary>
    /// These four data series are reused across refreshes: AddSeries clears and refills them, then
    /// assigns them to the renderable series. _batchSeries holds the same points as
    /// _batchDataSeries, except that zero values are raised to 0.5.
    /// </summary>
    private readonly XyDataSeries<double> _leftDataSeries = new();
    private readonly XyDataSeries<double> _rightDataSeries = new();
    private readonly XyDataSeries<double> _batchDataSeries = new();
    private readonly XyDataSeries<double> _batchSeries = new();
    /// <summary>
    /// Filled once by Initialize, so every key is present once construction finishes.
    /// </summary>
    private readonly Dictionary<GraphSeriesIds, IRenderableSeriesViewModel> _graphSeriesMap = [];
    /// <summary>
    /// The target line is at 0, the batch line at 1, and markers run from 2 to the end, matching
    /// the order AddAllAnnotationLines adds them.
    /// </summary>
    private readonly Dictionary<GraphAnnotationIds, int> _graphAnnotationMap = [];
    //lineBrushes
    private Color _leftWallTempColor = Colors.Blue;
    private Color _rightWallTempColor = Colors.Red;
    private Color _batchHistogramColor = Colors.Gray;
    private Color _markerlineColor = ConstantColors.MarkerlineColor;
    private Color _batchlineColor = ConstantColors.BatchlineColor;
    private Color _targetlineColor = ConstantColors.TargetlineColor;

    /// <summary>
    /// Dash pattern for the target and batch lines; _straightLine has a zero gap, so marker lines
    /// are drawn solid.
    /// </summary>
    private readonly DoubleCollection _dashArray = [2, 2];
    private readonly DoubleCollection _straightLine = [2, 0];
    private TemperatureUnits _displayUnits;
    private int _imageHeight;
    /// <summary>
    /// Called with an empty string to get the current unit text for the left axis title.
    /// </summary>
    private readonly AppendTemperatureUnitConverter _appendUnitConverter = new();

    #region Default Visibility

    private bool _showTargetLine = true;
    private bool _showBatchLine = true;
    private bool _showMarkerLines = true;
    private bool _showLeftWall = true;
    private bool _showRightWall = true;
    private bool _showHistogram = true;
    /// <summary>
    /// Starts false, and Initialize sets it false again, so the batch line series is hidden at
    /// first.
    /// </summary>
    private bool _showHistogramLine;

    #endregion

    #region DoubleRanges

    /// <summary>
    /// Range of the left temperature axis, in display units.
    /// </summary>
    private DoubleRange? _yAxisRangeLine;
    /// <summary>
    /// Range of the right axis that the histogram and the batch line series share; Initialize sets
    /// it to 1..100.
    /// </summary>
    private DoubleRange? _yAxisRangeHistogram;
    /// <summary>
    /// Runs from 0 to the processor's ImageHeight and is reset whenever marker lines update.
    /// </summary>
    private DoubleRange? _xAxisRange;

    #endregion

    #region ObservableCollections

    private ObservableCollection<IRenderableSeriesViewModel> _lineAndHistogramDataSeries = [];
    private ObservableCollection<IAnnotationViewModel> _annotationsMarkerlines = [];

    #endregion

    /// <summary>
    /// Initialize converts the default axis range into the current display units, so those units
    /// are read before it runs.
    /// </summary>
    public WallMeasurementChartControlViewModel(string viewId)
    {
        _viewId = viewId;
        ru.DisplaySettings.DisplayUnitsChanged += DisplaySettings_DisplayUnitsChanged;
        // Every later read of batch data, wall graphs and line positions comes from this resolved
        // instance.
        _batchProcessor = ServiceLocator.Current.GetInstance<GlassBatchProcessor>();
        _batchProcessor.BatchlineYPosChanged += _batchProcessor_BatchlineYPosChanged;
        _batchProcessor.MarkerlinesUpdated += _batchProcessor_MarkerlinesUpdated;

        // Built from the same colours that the series and annotations use; BatchHistogramLineBrush
        // reuses the batch line colour.
        BatchLineBrush = new SolidColorBrush(_batchlineColor);
        TargetLineBrush = new SolidColorBrush(_targetlineColor);
        MarkerLineBrush = new SolidColorBrush(_markerlineColor);
        LeftWallTempBrush = new SolidColorBrush(_leftWallTempColor);
        RightWallTempBrush = new SolidColorBrush(_rightWallTempColor);
        BatchHistogramBrush = new SolidColorBrush(_batchHistogramColor);
        BatchHistogramLineBrush = new SolidColorBrush(_batchlineColor);

        _displayUnits = ru.DisplaySettings.TemperatureUnits;
        Initialize();
    }

    #region XYAxis Id

    /// <summary>
    /// The series and annotations refer to axes by these strings, so they must match the axis ids
    /// declared on the chart.
    /// </summary>
    public string LeftYAxisId => "LeftYAxis";
    public string RightYAxisId => "RightYAxis";
    public string BottomXAxisId => "HeightXAxis";

    #endregion

    #region Brush

    public Brush BatchLineBrush { get; }
    public Brush TargetLineBrush { get; }
    public Brush MarkerLineBrush { get; }
    public Brush LeftWallTempBrush { get; }
    public Brush RightWallTempBrush { get; }
    public Brush BatchHistogramBrush { get; }
    public Brush BatchHistogramLineBrush { get; }

    #endregion

    /// <summary>
    /// Copied from the processor in Initialize and again when marker lines update; XAxisRange
    /// carries the same value to the chart.
    /// </summary>
    public int ImageHeight
    {
        get => _imageHeight;
    }

    public string YAxisLeftTitle
    {
        // Built again on every read, so raising a change for it after a unit switch picks up the
        // new unit text.
        get => $"{StringResources.GlassConfiguration_HeaderWallTemperature} ( {_appendUnitConverter.Convert(string.Empty, null, null, null)} )";
    }

    #region Public Properties

    public bool ShowTargetLine
    {
        get => _showTargetLine;
        set
        {
            _showTargetLine = value;
            // Index 0 comes from _graphAnnotationMap, so the annotation must already exist, which
            // means AddAllAnnotationLines has run. The stored flag is also passed to
            // CreateAnnotationLine on the next rebuild.
            _annotationsMarkerlines[_graphAnnotationMap[GraphAnnotationIds.Targetline]].IsHidden = !_showTargetLine;
            RaisePropertyChanged(nameof(ShowTargetLine));
            RaisePropertyChanged(nameof(AnnotationsMarkerlines));
        }
    }

    public bool ShowBatchLine
    {
        get => _showBatchLine;
        set
        {
            _showBatchLine = value;
            _annotationsMarkerlines[_graphAnnotationMap[GraphAnnotationIds.Batchline]].IsHidden = !_showBatchLine;
            RaisePropertyChanged(nameof(ShowBatchLine));
            RaisePropertyChanged(nameof(AnnotationsMarkerlines));
        }
    }

    public bool ShowMarkerLines
    {
        get => _showMarkerLines;
        set
        {
            _showMarkerLines = value;
            var count = _annotationsMarkerlines.Count;
            // Every annotation from index 2 onward is a marker, so all markers are toggled
            // together, however many the processor reported.
            for (int i = _graphAnnotationMap[GraphAnnotationIds.Markerlines]; i < count; i++)
            {
                _annotationsMarkerlines[i].IsHidden = !_showMarkerLines;
            }
            RaisePropertyChanged(nameof(ShowMarkerLines));
            RaisePropertyChanged(nameof(AnnotationsMarkerlines));
        }
    }

    public bool ShowLeftWall
    {
        get => _showLeftWall;
        set
        {
            _showLeftWall = value;
            // The left wall series is the second one Initialize adds, so at least two must exist.
            // The flag is stored even when the method returns early.
            if (_lineAndHistogramDataSeries.Count < 2)
                return;
            _graphSeriesMap[GraphSeriesIds.LeftWallTemp].IsVisible = value;
            RaisePropertyChanged(nameof(LineAndHistogramDataSeries));
            RaisePropertyChanged(nameof(ShowLeftWall));
        }
    }

    public bool ShowRightWall
    {
        get => _showRightWall;
        set
        {
            _showRightWall = value;
            // After Initialize all four series exist, so this guard passes and the series is found
            // by id rather than by position.
            if (_lineAndHistogramDataSeries.Count < 3)
                return;
            _graphSeriesMap[GraphSeriesIds.RightWallTemp].IsVisible = value;
            RaisePropertyChanged(nameof(LineAndHistogramDataSeries));
            RaisePropertyChanged(nameof(ShowRightWall));
        }
    }

    public bool ShowHistogram
    {
        get => _showHistogram;
        set
        {
            _showHistogram = value;
            // Same count guard as ShowRightWall; the histogram series itself is looked up by id.
            if (_lineAndHistogramDataSeries.Count < 3)
                return;
            _graphSeriesMap[GraphSeriesIds.Histogram].IsVisible = value;
            RaisePropertyChanged(nameof(LineAndHistogramDataSeries));
            RaisePropertyChanged(nameof(ShowHistogram));
        }
    }

    public bool ShowHistogramLineSeries
    {
        get => _showHistogramLine;
        set
        {
            _showHistogramLine = value;
            // The batch line series is the fourth and last one added, so all four must exist.
            if (_lineAndHistogramDataSeries.Count < 4)
                return;
            _graphSeriesMap[GraphSeriesIds.BatchGraph].IsVisible = value;
            RaisePropertyChanged(nameof(LineAndHistogramDataSeries));
            RaisePropertyChanged(nameof(ShowHistogramLineSeries));
        }
    }

    public DoubleRange? YAxisRangeLine
    {
        get => _yAxisRangeLine;
        set
        {
            _yAxisRangeLine = value;
            RaisePropertyChanged(nameof(YAxisRangeLine));
        }
    }

    public DoubleRange? YAxisRangeHistogram
    {
        get => _yAxisRangeHistogram;
        set
        {
            _yAxisRangeHistogram = value;
            RaisePropertyChanged(nameof(YAxisRangeHistogram));
        }
    }

    public DoubleRange? XAxisRange
    {
        get => _xAxisRange;
        set
        {
            _xAxisRange = value;
            RaisePropertyChanged(nameof(XAxisRange));
        }
    }

    public ObservableCollection<IRenderableSeriesViewModel> LineAndHistogramDataSeries
    {
        get => _lineAndHistogramDataSeries;
    }

    public ObservableCollection<IAnnotationViewModel> AnnotationsMarkerlines
    {
        get => _annotationsMarkerlines;
    }

    #endregion

    #region Methods
    /// <summary>
    /// Resets the temperature axis to 600..1600 °C converted into the new units, updates the title,
    /// and then refreshes. If wall data is present, AddSeries replaces that range with one fitted
    /// to the data.
    /// </summary>
    private void DisplaySettings_DisplayUnitsChanged(object? sender, EventArgs e)
    {
        _displayUnits = ru.DisplaySettings.TemperatureUnits;

        double yAxisMinRange = TemperatureConverter.ConvertValue(600, TemperatureUnits.C, _displayUnits, false);
        double yAxisMaxRange = TemperatureConverter.ConvertValue(1600, TemperatureUnits.C, _displayUnits, false);

        YAxisRangeLine = new(yAxisMinRange, yAxisMaxRange);
        RaisePropertyChanged(nameof(YAxisLeftTitle));
        MethodFlow();
    }

    /// <summary>
    /// The series are added in the order Histogram, LeftWallTemp, RightWallTemp, BatchGraph, and
    /// the count guards in the Show setters depend on that order. The histogram and batch line use
    /// the right axis; the two wall lines use the left axis.
    /// </summary>
    private void Initialize()
    {
        var yAxisMinRange = TemperatureConverter.ConvertValue(600, TemperatureUnits.C, _displayUnits, false);
        var yAxisMaxRange = TemperatureConverter.ConvertValue(1600, TemperatureUnits.C, _displayUnits, false);

        _imageHeight = _batchProcessor!.ImageHeight;

        _xAxisRange = new DoubleRange(0, _imageHeight);
        _yAxisRangeHistogram = new DoubleRange(1, 100);
        _yAxisRangeLine = new DoubleRange(yAxisMinRange, yAxisMaxRange);

        ColumnRenderableSeriesViewModel histogramRenderableSeriesViewModel = new HistogramBatchSeriesViewModel(_batchHistogramColor, LegendName.BatchPercent, BottomXAxisId, RightYAxisId);
        _lineAndHistogramDataSeries.Add(histogramRenderableSeriesViewModel);
        _graphSeriesMap.Add(GraphSeriesIds.Histogram, histogramRenderableSeriesViewModel);

        LineWallRenderableSeriesViewModel leftWallLineRenderableSeriesViewModel = new(_leftWallTempColor, LegendName.Left, BottomXAxisId, LeftYAxisId);
        _lineAndHistogramDataSeries.Add(leftWallLineRenderableSeriesViewModel);
        _graphSeriesMap.Add(GraphSeriesIds.LeftWallTemp, leftWallLineRenderableSeriesViewModel);

        LineWallRenderableSeriesViewModel rightWallLineRenderableSeriesViewModel = new(_rightWallTempColor, LegendName.Right, BottomXAxisId, LeftYAxisId);
        _lineAndHistogramDataSeries.Add(rightWallLineRenderableSeriesViewModel);
        _graphSeriesMap.Add(GraphSeriesIds.RightWallTemp, rightWallLineRenderableSeriesViewModel);

        LineWallRenderableSeriesViewModel batchLineRenderableSeriesViewModel = new(_batchlineColor, LegendName.BatchLineSeries, BottomXAxisId, RightYAxisId);
        _lineAndHistogramDataSeries.Add(batchLineRenderableSeriesViewModel);
        _graphSeriesMap.Add(GraphSeriesIds.BatchGraph, batchLineRenderableSeriesViewModel);

        // The fixed indices assume AddAllAnnotationLines always adds the target line, then the
        // batch line, then the markers.
        _graphAnnotationMap.Add(GraphAnnotationIds.Targetline, 0);
        _graphAnnotationMap.Add(GraphAnnotationIds.Batchline, 1);
        _graphAnnotationMap.Add(GraphAnnotationIds.Markerlines, 2);

        // These names match the legend names given to the renderable series' own initial data
        // series.
        _batchDataSeries.SeriesName = LegendName.BatchPercent.ToString();
        _leftDataSeries.SeriesName = LegendName.Left.ToString();
        _rightDataSeries.SeriesName = LegendName.Right.ToString();
        _batchSeries.SeriesName = LegendName.BatchLineSeries.ToString();

        // Set through the property so that the batch line series' IsVisible becomes false; all
        // four series already exist, so its count guard passes.
        ShowHistogramLineSeries = false;

        // No data is loaded here; the first fill waits for a processor event, a unit change or
        // OnViewLoaded.
        _initialised = true;
    }


    /// <summary>
    /// The refresh runs later on the dispatcher, so chart collections change on the UI thread. The
    /// null check skips it when Dispose ran before the queued callback.
    /// </summary>
    private void _batchProcessor_BatchlineYPosChanged()
    {
        Application.Current.Dispatcher.BeginInvoke(() =>
        {
            if (_batchProcessor == null)
                return;
            MethodFlow();
        });
    }

    private void _batchProcessor_MarkerlinesUpdated()
    {
        Application.Current.Dispatcher.BeginInvoke(() =>
        {
            if (_batchProcessor == null)
                return;
            // The image height can change along with the marker lines, so the X range is reset to
            // 0..ImageHeight before redrawing.
            _imageHeight = _batchProcessor!.ImageHeight;
            XAxisRange = new DoubleRange(0, _imageHeight);
            MethodFlow();
        });
    }



    /// <summary>
    /// Called when the view is loaded and performs the first full refresh.
    /// </summary>
    public void OnViewLoaded()
    {
        _initialised = true;
        MethodFlow();
    }

    /// <summary>
    /// Series are refilled before the annotations are rebuilt; both read the processor's current
    /// values.
    /// </summary>
    private void MethodFlow()
    {

        if (!_initialised)
            return;

        AddSeries();
        AddAllAnnotationLines();
    }

    /// <summary>
    /// The last parameter carries the show flag: true makes the line visible and false hides it.
    /// Names starting with MarkerlineName get thickness 2, a solid stroke and a label on the left;
    /// the others get thickness 3, a dashed stroke and a label on the axis. The line is vertical at
    /// X, a position along the image height.
    /// </summary>
    private void CreateAnnotationLine(float XPos, Color colour, string lineName, bool hidden)
    {
        VerticalLineAnnotationViewModel verticalLine = new VerticalLineAnnotationViewModel
        {
            X1 = XPos,
            Stroke = colour,
            StrokeThickness = lineName.StartsWith(MarkerlineName) ? 2 : 3,
            YAxisId = LeftYAxisId,
            XAxisId = BottomXAxisId,
            IsHidden = !hidden,
            IsEditable = false,
            Tooltip = lineName,
            LabelValue = lineName,
            Foreground = Brushes.Black,
            FontWeight = FontWeights.Bold,
            LabelPlacement = lineName.StartsWith(MarkerlineName) ? SciChart.Charting.Visuals.Annotations.LabelPlacement.Left : SciChart.Charting.Visuals.Annotations.LabelPlacement.Axis,
            ShowLabel = true,
            StrokeDashArray = lineName.StartsWith(MarkerlineName) ? _straightLine : _dashArray
        };

        _annotationsMarkerlines.Add(verticalLine);
    }

    private void AddAllAnnotationLines()
    {
        try
        {
            // A position of 0 is drawn at -10, left of the X range that starts at 0, so it stays
            // out of view. The target position is truncated to an int first, so for example 0.7
            // also becomes -10.
            var y1target = (int)_batchProcessor!.TransformedTargetBatchYPos == 0 ? -10 : (int)_batchProcessor.TransformedTargetBatchYPos;
            var y1batch = _batchProcessor.YPosBatchline == 0 ? -10 : _batchProcessor.YPosBatchline;

            // Cleared before re-adding, so indices 0 and 1 always hold the target and batch lines.
            if (_annotationsMarkerlines.Count > 0)
            {
                _annotationsMarkerlines.Clear();
            }

            CreateAnnotationLine(y1target, _targetlineColor, TargetlineName, _showTargetLine);
            CreateAnnotationLine(y1batch, _batchlineColor, BatchlineName, _showBatchLine);

            var markerYPos = _batchProcessor.TransformedMarkerYpos;

            var length = markerYPos.Count;
            if (length > 0)
            {
                for (int i = 0; i < length; i++)
                {
                    // Positions are rounded to whole numbers and labels are numbered from 1. For
                    // example, a third marker at 412.6 becomes "Marker 3" at 413.
                    CreateAnnotationLine((int)Math.Round(markerYPos[i], 0), _markerlineColor, $"{MarkerlineName} {i + 1}", _showMarkerLines);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Rebuilds the four data series from the processor. The renderable series get them only at the
    /// end, so an early return or a caught exception skips that step. If an earlier pass already
    /// assigned these same instances, clearing them still empties the chart.
    /// </summary>
    private void AddSeries()
    {
        try
        {
            #region ClearSeries

            if (_batchDataSeries.Count > 0)
            {
                _batchDataSeries.Clear();
            }

            if (_leftDataSeries.Count > 0)
            {
                _leftDataSeries.Clear();
            }

            if (_rightDataSeries.Count > 0)
            {
                _rightDataSeries.Clear();
            }

            if (_batchSeries.Count > 0)
            {
                _batchSeries.Clear();
            }
            #endregion

            // With no batch row, nothing is drawn and the series stay empty.
            if (_batchProcessor!.BatchPercentRow == null)
                return;

            var pointsBatchPercent = _batchProcessor.BatchPercentRow;
            for (int i = 0; i < pointsBatchPercent.Length; i++)
            {
                _batchDataSeries.Append(pointsBatchPercent[i].X, pointsBatchPercent[i].Y);
                // A point (120, 0) stays (120, 0) in the histogram data but becomes (120, 0.5) in
                // the batch line data.
                _batchSeries.Append(pointsBatchPercent[i].X, pointsBatchPercent[i].Y == 0 ? 0.5 : pointsBatchPercent[i].Y);
            }

            // Batch data is already filled at this point, but on this return path it is not
            // assigned to the renderable series.
            if (_batchProcessor.LeftWallTempGraph == null)
                return;
            if (_batchProcessor.RightWallTempGraph == null)
                return;

            var config = ServiceLocator.Current.GetInstance<GlassFurnaceSettings>();
            // With Away flow, the processor's right graph is shown as the left wall and the left
            // graph as the right wall.
            var pLeftWallTempGraph = config.FlowDirection == GlassFlowDirection.Away ? _batchProcessor.RightWallTempGraph : _batchProcessor.LeftWallTempGraph;
            var pRightWallTempGraph = config.FlowDirection == GlassFlowDirection.Away ? _batchProcessor.LeftWallTempGraph : _batchProcessor.RightWallTempGraph;

            // Zero readings are ignored for the minimum but not for the maximum. If every Y in a
            // graph is zero, Min throws and the catch ends the pass.
            var minLeftYPos = pLeftWallTempGraph.Where(p => p.Y != 0).Min(p => p.Y);
            var minRightYPos = pRightWallTempGraph.Where(p => p.Y != 0).Min(p => p.Y);
            var maxLeftYPos = pLeftWallTempGraph.Max(p => p.Y);
            var maxRightYPos = pRightWallTempGraph.Max(p => p.Y);

            var minYAxis = minLeftYPos < minRightYPos ? minLeftYPos : minRightYPos;
            var maxYAxis = maxLeftYPos > maxRightYPos ? maxLeftYPos : maxRightYPos;

            // The limits are converted from °C to display units before rounding.
            minYAxis = TemperatureConverter.ConvertValue(minYAxis, TemperatureUnits.C, _displayUnits, false);
            maxYAxis = TemperatureConverter.ConvertValue(maxYAxis, TemperatureUnits.C, _displayUnits, false);

            // The limits are rounded outward to hundreds: 1234.5 becomes 1200 and 1456 becomes
            // 1500.
            minYAxis = (int)Math.Floor(minYAxis / 100d) * 100;
            maxYAxis = (int)Math.Ceiling(maxYAxis / 100d) * 100;

            YAxisRangeLine = new DoubleRange(minYAxis, maxYAxis);


            // The fitted range is still applied when the lengths differ, but no wall points are
            // added and no series are assigned.
            if (pLeftWallTempGraph.Length != pRightWallTempGraph.Length)
                return;

            var length = pLeftWallTempGraph.Length;

            for (int i = 0; i < length; i++)
            {
                // Zero readings are skipped, so the line joins the points on either side of the
                // gap.
                if (pLeftWallTempGraph[i].Y != 0)
                {
                    var graphPoint = TemperatureConverter.ConvertValue(pLeftWallTempGraph[i].Y, TemperatureUnits.C, _displayUnits, false);
                    _leftDataSeries.Append(pLeftWallTempGraph[i].X, graphPoint);
                }
            }

            for (int i = 0; i < length; i++)
            {
                if (pRightWallTempGraph[i].Y != 0)
                {
                    var graphPoint = TemperatureConverter.ConvertValue(pRightWallTempGraph[i].Y, TemperatureUnits.C, _displayUnits, false);
                    _rightDataSeries.Append(pRightWallTempGraph[i].X, graphPoint);
                }
            }

            // The same field instances are assigned on every pass.
            _graphSeriesMap[GraphSeriesIds.Histogram].DataSeries = _batchDataSeries;
            _graphSeriesMap[GraphSeriesIds.LeftWallTemp].DataSeries = _leftDataSeries;
            _graphSeriesMap[GraphSeriesIds.RightWallTemp].DataSeries = _rightDataSeries;
            _graphSeriesMap[GraphSeriesIds.BatchGraph].DataSeries = _batchSeries;

            // Raised so that the chart picks up the replaced DataSeries on the existing series
            // view models.
            RaisePropertyChanged(nameof(LineAndHistogramDataSeries));

        }
        catch (Exception)
        {
        }
    }

    internal void UpdateControlSetting()
    {

    }

    /// <summary>
    /// Unsubscribes from the processor and display settings. Setting _batchProcessor to null makes
    /// callbacks already queued on the dispatcher return early.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        _batchProcessor!.BatchlineYPosChanged -= _batchProcessor_BatchlineYPosChanged;
        _batchProcessor!.MarkerlinesUpdated -= _batchProcessor_MarkerlinesUpdated;
        ru.DisplaySettings.DisplayUnitsChanged -= DisplaySettings_DisplayUnitsChanged;

        _lineAndHistogramDataSeries = null!;
        _annotationsMarkerlines = null!;
        _batchProcessor = null!;
    }
    #endregion

}


/// <summary>
/// Column series for batch percent, one data point wide with a white outline. It starts with its
/// own empty data series named after the legend, which AddSeries later replaces with
/// _batchDataSeries.
/// </summary>
public class HistogramBatchSeriesViewModel : ColumnRenderableSeriesViewModel
{
    public HistogramBatchSeriesViewModel(Color colour, LegendName legendName, string xAxisId, string yAxisId)
    {
        Stroke = Colors.White;
        Fill = new SolidColorBrush(colour);
        DataPointWidth = 1.0;
        AntiAliasing = true;
        XAxisId = xAxisId;
        YAxisId = yAxisId;

        DataSeries = new XyDataSeries<double>();
        DataSeries.SeriesName = legendName.ToString();
    }
}
/// <summary>
/// One-pixel line series with ellipse point markers that is included in rollover; used for both
/// wall temperatures and the batch line.
/// </summary>
public class LineWallRenderableSeriesViewModel : LineRenderableSeriesViewModel
{
    public LineWallRenderableSeriesViewModel(Color colour, LegendName legendName, string xAxisId, string yAxisId)
    {
        Stroke = colour;
        StrokeThickness = 1;
        AntiAliasing = true;
        XAxisId = xAxisId;
        YAxisId = yAxisId;

        DataSeries = new XyDataSeries<double>();
        DataSeries.SeriesName = legendName.ToString();
        PointMarker = new SciChart.Charting.Visuals.PointMarkers.EllipsePointMarker();
        IncludeRolloverModifier = true;
    }
}

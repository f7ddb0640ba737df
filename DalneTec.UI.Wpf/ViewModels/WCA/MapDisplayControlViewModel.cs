/*
 * Feeds a scrolling heatmap from the scan stream of one named broker. The constructor builds a
 * 1000 by 4000 double buffer wrapped in a SciChart heatmap series, then subscribes this object to
 * the broker. Each OnNext publishes the line's metadata as bindable properties and may clear the
 * buffer or copy columns forward, depending on the product start position. It then writes the new
 * line into column 0 and asks the chart to redraw. Dispose ends the subscription.
 */
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Model.DataSeries.Heatmap2DArrayDataSeries;
using SciChart.Charting.ViewportManagers;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Devices.Api;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace DalneTec.UI.Wpf.ViewModels.WCA;
public class MapDisplayControlViewModel : MessageViewModel, IObserver<IScanStreamData>
{
    /// <summary>
    /// Exposed to the chart through ActiveDataSeries; holds the single heatmap series created in
    /// Initialize.
    /// </summary>
    private ObservableCollection<IRenderableSeriesViewModel>? _activeSeries;
    UniformHeatmapDataSeries<int, short, double> _dataSeries;
    private readonly IViewportManager? _viewportManager = new DefaultViewportManager();
    ScanBrokerService? scanService;
    IDisposable? _unsubscriber;
    /// <summary>
    /// Heatmap buffer indexed [position along the line, column]; each new line lands in column 0,
    /// and the data series wraps this same array, so writes appear after the next redraw.
    /// </summary>
    private double[,] TempData;
    public MapDisplayControlViewModel(string brokerName)
    {
        // Initialize runs before subscribing so the buffer and series exist when the first OnNext
        // arrives.
        Initialize();

        scanService = ServiceLocator.Current.GetInstance<ScanBrokerService>();
        // The returned token is kept so Dispose can stop notifications.
        _unsubscriber = scanService.ScanBrokers.Where(item => item.BrokerName == brokerName).FirstOrDefault().Subscribe(this);
    }

    private void Initialize()
    {
        _length = 4000;
        _yMinRange = -500;
        _yMaxRange = 500;
        // Width is the span of the y range, |500 - (-500)| = 1000 rows, giving a 1000 by 4000
        // buffer.
        _width = Math.Abs(_yMaxRange - _yMinRange);
        TempData = new double[_width, _length];
        // X and Y both start at 0 with step 1, so axis values are plain buffer indices.
        _dataSeries = new(TempData, 0, 1, Convert.ToInt16(0), Convert.ToInt16(1));
        _activeSeries = [];
        var _seriesViewModel = new UniformHeatmapRenderableSeriesViewModel
        {
            DataSeries = _dataSeries,
        };

        _activeSeries.Add(_seriesViewModel);
    }
    public ObservableCollection<IRenderableSeriesViewModel>? ActiveDataSeries => _activeSeries;
    public IViewportManager? ViewportManager => _viewportManager;

    string? _runningStatus;
    public string? RunningStatus
    {
        get => _runningStatus;
        set
        {
            _runningStatus = value;
            RaisePropertyChanged(nameof(RunningStatus));
        }
    }

    int _lineNumber;
    public int LineNumber
    {
        get => _lineNumber;
        set
        {
            _lineNumber = value;
            RaisePropertyChanged(nameof(LineNumber));
        }
    }

    int _mmStartOfProduct;
    public int MMStartOfProduct
    {
        get => _mmStartOfProduct;
        set
        {
            _mmStartOfProduct = value;
            RaisePropertyChanged(nameof(MMStartOfProduct));
        }
    }

    short[]? _lineData;
    public short[]? LineData
    {
        get => _lineData;
        set
        {
            _lineData = value;
            RaisePropertyChanged(nameof(LineData));
        }
    }
    int? _temp;
    public int? Temp
    {
        get => _temp;
        set
        {
            _temp = value;
            RaisePropertyChanged(nameof(Temp));
        }
    }
    int _data;
    public int Data
    {
        get => _data;
        set
        {
            _data = value;
            RaisePropertyChanged(nameof(Data));
        }
    }
    int _length;
    public int Length
    {
        get => _length;
        set
        {
            _length = value;
            // Reallocating clears the buffer, so a new data series over it is bound to the chart.
            TempData = new double[_width, _length];
            _dataSeries = new(TempData, 0, 1, Convert.ToInt16(0), Convert.ToInt16(1));
            // Existing renderable series are pointed at the new series so the chart draws the new
            // array rather than the replaced one.
            foreach (var seriesViewModel in _activeSeries?.OfType<UniformHeatmapRenderableSeriesViewModel>() ?? [])
                seriesViewModel.DataSeries = _dataSeries;
            RaisePropertyChanged(nameof(Length));
        }
    }

    int _width;
    public int Width
    {
        get => _width;
        set
        {
            // Only the value changes; TempData keeps the first dimension it had when Initialize or
            // the Length setter last allocated it, while OnNext iterates rows up to this value.
            _width = value;
            RaisePropertyChanged(nameof(Width));

        }
    }
    int _yMinRange;
    public int YMinRange
    {
        get => _yMinRange;
        set
        {
            _yMinRange = value;
            RaisePropertyChanged(nameof(YMinRange));
        }
    }
    int _yMaxRange;

    public int YMaxRange
    {
        get => _yMaxRange;
        set
        {
            _yMaxRange = value;
            RaisePropertyChanged(nameof(YMaxRange));
        }
    }
    /// <summary>
    /// Counts every OnNext call, including those without line data, and is published through Data.
    /// </summary>
    int lct;

    /// <summary>
    /// Splitting at the midpoint and rejoining yields a new array with the input's length and
    /// order, e.g. [1,2,3,4] splits into [1,2] and [3,4] and rejoins as [1,2,3,4].
    /// </summary>
    private short[] AdjustWidth(short[] array)
    {
        Split(array, array.Length / 2, out short[] first, out short[] last);

        //merge arrays
        var result = first
       .Concat(last)
       .ToArray();
        return result;
    }
    /// <summary>
    /// index must lie between 0 and source.Length or Array.Copy throws; length 5 with index 2 gives
    /// first of 2 and last of 3 elements.
    /// </summary>
    public static void Split<T>(T[] source, int index, out T[] first, out T[] last)
    {
        var lastLength = source.Length - index;
        first = new T[index];
        last = new T[lastLength];
        Array.Copy(source, 0, first, 0, index);
        Array.Copy(source, index, last, 0, lastLength);
    }
    int currentMMStart, previousMMStart;
    public void OnNext(IScanStreamData sd)
    {
        LineNumber = sd.LineNumber;
        currentMMStart = sd.MMStartOfProduct;
        // Read from the property before it is overwritten below, so the pair brackets the movement
        // since the previous line; reversing the two steps would make both values equal and skip
        // the column copy.
        previousMMStart = MMStartOfProduct;
        MMStartOfProduct = sd.MMStartOfProduct;
        LineData = sd.LineData is null ? null : AdjustWidth(sd.LineData);
        // The maximum is taken over the raw line; Enumerable.Max throws on an empty array.
        Temp = sd.LineData?.Max(temp => temp);
        Console.WriteLine("LineNumber:{0},Current MM: {1}: Previous MM:{2}", LineNumber, currentMMStart, previousMMStart);

        lct++;
        if (LineData != null)
        {
            // A whole-product detection zeroes the buffer before the new line is written, so the
            // new product's image starts blank.
            if (sd.IsWholeProductDetected)
            {
                for (int i = 0; i < _width; i++)
                    for (int j = 0; j < _length; j++)
                        TempData[i, j] = 0;
            }
            // LineData must hold at least _width values, one per buffer row.
            for (int i = 0; i < _width; i++)
            {
                // Columns are copied only when the product start is positive and has grown;
                // otherwise only column 0 is overwritten.
                if ((currentMMStart > 0) && (currentMMStart > previousMMStart))
                {
                    int row;
                    // Example: previous 100 and current 103 give canReplace 3; with _length 4000,
                    // row = 103 since 103 < 3996, and the loops copy column j-1 into columns
                    // j..j+2 for j from 103 down to 1, touching columns 1 to 105.
                    int canReplace = currentMMStart - previousMMStart;
                    // Capping row at _length - canReplace - 1 keeps the highest written index, row
                    // + canReplace - 1, at most _length - 2.
                    if (currentMMStart < (_length - canReplace) - 1)
                        row = currentMMStart;
                    else
                        row = (_length - canReplace) - 1;
                    // Walking j downward means each iteration reads column j-1 before any later
                    // iteration writes to it.
                    for (int j = row; j > 0; j--)
                    {
                        for (int r = 0; (r < (canReplace) && r < (_length - 1)); r++)
                        {
                            TempData[i, (j + r)] = TempData[i, (j - 1)];
                        }
                    }
                }
                // Sensor values are divided by 10 as they enter the buffer, e.g. 253 becomes 25.3.
                TempData[i, 0] = LineData[i] / 10.0;
            }
            // Redraws the chart surface with RangeMode.None once every row has its new value.
            _dataSeries.InvalidateParentSurface(RangeMode.None, true);
        }
        Data = lct;
    }
    public void OnError(Exception error) { }

    public void OnCompleted() { }
    public override void Dispose()
    {
        if (_unsubscriber != null)
        {
            _unsubscriber.Dispose();
            // Cleared after disposal so a repeated Dispose does not unsubscribe twice.
            _unsubscriber = null;
        }
        base.Dispose();
    }
}

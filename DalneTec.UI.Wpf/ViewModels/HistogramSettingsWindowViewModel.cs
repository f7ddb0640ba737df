/*
 * Holds editable histogram display settings for a settings window. The constructor copies each
 * value from a HistogramControlSettings into a property that raises PropertyChanged when set, and
 * the cursor values load into the range-marker properties. TemperatureUnit reads the display
 * temperature units from a SettingsBase taken from the service locator. The setters store values
 * as given, with no range, ordering or length checks.
 */
using System.Windows.Media;

using DalneTec.Common;
using DalneTec.UI.Wpf.DisplaySettings;

using Prism.Mvvm;
using CommonServiceLocator;
using DalneTec.Common.Enumerations;

namespace DalneTec.UI.Wpf.ViewModels;

public class HistogramSettingsWindowViewModel : BindableBase
{
    private SettingsBase _settings;
    public HistogramSettingsWindowViewModel(HistogramControlSettings histogramControlSettings)
    {
        // SettingsBase is resolved once here and kept for TemperatureUnit, so the service locator
        // has to be able to supply it when this view model is built.
        _settings = ServiceLocator.Current.GetInstance<SettingsBase>();

        // The mapping is ShowCursor to ShowRangeMarkers, CursorMin and CursorMax to RangeMin and
        // RangeMax, and ShowFirstCursor and ShowSecondCursor to the first and second marker flags.
        this.ShowRangeMarkers = histogramControlSettings.ShowCursor;
        this.RangeMin = histogramControlSettings.CursorMin;
        this.RangeMax = histogramControlSettings.CursorMax;
        this.MarkerColor = histogramControlSettings.MarkerColor;
        this.AutoScaleX = histogramControlSettings.AutoScaleX;
        this.HistogramMin = histogramControlSettings.HistogramMin;
        this.HistogramMax = histogramControlSettings.HistogramMax;
        this.IsAverageFrameRange = histogramControlSettings.IsAverageFrameRange;
        this.AverageFrameRangeCount = histogramControlSettings.AverageFrameRangeCount;
        this.ShowFirstRangeMarker = histogramControlSettings.ShowFirstCursor;
        this.ShowSecondRangeMarker = histogramControlSettings.ShowSecondCursor;
        this.IsShowRangesEnabledEnabled = histogramControlSettings.IsShowRangesEnabled;
        this.PercentageLabelFontSize = histogramControlSettings.PercentageLabelFontSize;
        this.FirstRangeLabel = histogramControlSettings.FirstRangeLabel;
        this.SecondRangeLabel = histogramControlSettings.SecondRangeLabel;
    }

    private bool _autoScaleX;
    public bool AutoScaleX
    {
        get => _autoScaleX;
        set
        {
            _autoScaleX = value;
            this.RaisePropertyChanged(nameof(this.AutoScaleX));
        }
    }

    /// <summary>
    /// No rule ties HistogramMin to HistogramMax. Both are stored as given, whatever AutoScaleX
    /// holds.
    /// </summary>
    private int _histogramMin;
    public int HistogramMin
    {
        get => _histogramMin;
        set
        {
            _histogramMin = value;
            this.RaisePropertyChanged(nameof(this.HistogramMin));
        }
    }

    private int _histogramMax;
    public int HistogramMax
    {
        get => _histogramMax;
        set
        {
            _histogramMax = value;
            this.RaisePropertyChanged(nameof(this.HistogramMax));
        }
    }

    private bool _showRangeMarkers;
    public bool ShowRangeMarkers
    {
        get => _showRangeMarkers;
        set
        {
            _showRangeMarkers = value;
            this.RaisePropertyChanged(nameof(this.ShowRangeMarkers));
        }
    }

    /// <summary>
    /// The range arrays are assigned as whole references. Changing an element in place bypasses the
    /// setter and raises no PropertyChanged, so only assigning a new array notifies bindings.
    /// </summary>
    private int[] _rangeMin;
    public int[] RangeMin
    {
        get => _rangeMin;
        set
        {
            _rangeMin = value;
            this.RaisePropertyChanged(nameof(this.RangeMin));
        }
    }

    private int[] _rangeMax;
    public int[] RangeMax
    {
        get => _rangeMax;
        set
        {
            _rangeMax = value;
            this.RaisePropertyChanged(nameof(this.RangeMax));
        }
    }

    /// <summary>
    /// No length relation between MarkerColor, RangeMin and RangeMax is checked here.
    /// </summary>
    private Color[] _markerColor;
    public Color[] MarkerColor
    {
        get => _markerColor;
        set
        {
            _markerColor = value;
            this.RaisePropertyChanged(nameof(this.MarkerColor));
        }
    }

    private bool _isAverageFrameRange;

    public bool IsAverageFrameRange
    {
        get => _isAverageFrameRange;
        set
        {
            _isAverageFrameRange = value;
            this.RaisePropertyChanged(nameof(this.IsAverageFrameRange));
        }
    }

    /// <summary>
    /// The count is stored as given, whatever IsAverageFrameRange holds.
    /// </summary>
    private int _averageFrameRangeCount;

    public int AverageFrameRangeCount
    {
        get => _averageFrameRangeCount;
        set
        {
            _averageFrameRangeCount = value;
            this.RaisePropertyChanged(nameof(this.AverageFrameRangeCount));
        }
    }

    private bool _showFirstRangeMarker;
    public bool ShowFirstRangeMarker
    {
        get => _showFirstRangeMarker;
        set
        {
            _showFirstRangeMarker = value;
            this.RaisePropertyChanged(nameof(this.ShowFirstRangeMarker));
        }
    }
    private bool _showSecondRangeMarker;
    public bool ShowSecondRangeMarker
    {
        get => _showSecondRangeMarker;
        set
        {
            _showSecondRangeMarker = value;
            this.RaisePropertyChanged(nameof(this.ShowSecondRangeMarker));
        }


    }

    private int _percentageLabelFontSize;
    public int PercentageLabelFontSize
    {
        get => _percentageLabelFontSize;
        set
        {
            _percentageLabelFontSize = value;
            this.RaisePropertyChanged(nameof(this.PercentageLabelFontSize));
        }
    }

    private bool _isShowRangesEnabled;
    /// <summary>
    /// Backed by _isShowRangesEnabled and loaded from IsShowRangesEnabled. Bindings refer to it as
    /// IsShowRangesEnabledEnabled.
    /// </summary>
    public bool IsShowRangesEnabledEnabled
    {
        get => _isShowRangesEnabled;
        set
        {
            _isShowRangesEnabled = value;
            this.RaisePropertyChanged(nameof(this.IsShowRangesEnabledEnabled));
        }
    }

    /// <summary>
    /// These are plain auto-properties, so changing them after binding raises no PropertyChanged
    /// and bindings are not refreshed.
    /// </summary>
    public string FirstRangeLabel { get; set; }

    public string SecondRangeLabel { get; set; }

    /// <summary>
    /// Computed on every read as the enum name of the shared DisplaySettings temperature units. No
    /// PropertyChanged is raised for it, so a later change of units is not pushed to bindings.
    /// </summary>
    public string TemperatureUnit
    {
        get { return _settings.DisplaySettings.TemperatureUnits.ToString(); }
    }
}

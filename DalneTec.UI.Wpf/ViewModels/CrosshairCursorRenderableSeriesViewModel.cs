/*
 * Presents one region of interest as a chart line series that plots integer X and double Y values.
 * The constructor sets a fixed look and copies the region's names, while SeriesColor and
 * SeriesName pass through to Stroke and the data series and raise change notices under their own
 * names.
 */
using System.Windows.Media;
using DalneTec.Common.Roi;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;

namespace DalneTec.UI.Wpf.ViewModels;

public class CrosshairCursorRenderableSeriesViewModel : LineRenderableSeriesViewModel
{
    private readonly RegionOfInterest _roi;
    private string _displayName;

    public CrosshairCursorRenderableSeriesViewModel(RegionOfInterest roi)
    {
        _roi = roi;
        Stroke = Colors.Green;
        StrokeThickness = 1;
        AntiAliasing = false;
        // The series name joins the device and display names with one space, so "Cam1" and "ROI 2"
        // give "Cam1 ROI 2".
        DataSeries = new XyDataSeries<int, double>() { SeriesName = _roi.DeviceName + " " + _roi.DisplayName };
        DeviceName = _roi.DeviceName;
        Name = _roi.Name;
        DisplayName = _roi.DisplayName;
    }

    public RegionOfInterest Roi => _roi;

    public Color SeriesColor
    {
        // Stroke can be null, and black is then returned without being stored.
        get { return Stroke ?? Colors.Black; }
        set
        {
            Stroke = value;
            OnPropertyChanged(nameof(SeriesColor));
        }
    }

    public string SeriesName
    {
        get { return DataSeries.SeriesName; }
        set
        {
            DataSeries.SeriesName = value;
            OnPropertyChanged(nameof(SeriesName));
        }
    }

    public string DeviceName { get; }

    public string Name { get; set; }

    public string DisplayName
    {
        get { return _displayName; }
        set
        {
            _displayName = value;
            OnPropertyChanged(nameof(DisplayName));
        }
    }
}

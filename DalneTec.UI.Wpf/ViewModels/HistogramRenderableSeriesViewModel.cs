using DalneTec.Common.Roi;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// The histogram of one region: the share of its pixels at each temperature.
    /// </summary>
    public class HistogramRenderableSeriesViewModel : ColumnRenderableSeriesViewModel
    {
        public HistogramRenderableSeriesViewModel(RegionOfInterest roi)
        {
            Roi = roi;
            DataSeries = new XyDataSeries<float, float> { SeriesName = roi.DeviceName + " " + roi.DisplayName };
        }

        public RegionOfInterest Roi { get; }
    }
}

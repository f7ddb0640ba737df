// Stand-in for SciChart WPF (SciChart.Charting.Model.ChartSeries, ViewportManagers); not the vendor's code.
// View models of series and annotations for the MVVM API; they only hold their properties.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PointMarkers;

namespace SciChart.Charting.Model.ChartSeries
{
    public abstract class BindableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public interface IRenderableSeriesViewModel
    {
        IDataSeries DataSeries { get; set; }
        bool IsVisible { get; set; }
    }

    public abstract class BaseRenderableSeriesViewModel : BindableObject, IRenderableSeriesViewModel
    {
        private bool _isVisible = true;

        /// <summary>
        /// DataSeries and the properties below raise no PropertyChanged in this stub, unlike
        /// IsVisible and unlike SciChart's view model, which notifies on each of them.
        /// </summary>
        public IDataSeries DataSeries { get; set; }
        public virtual bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnPropertyChanged();
            }
        }
        public Color? Stroke { get; set; }
        public int StrokeThickness { get; set; }
        public bool AntiAliasing { get; set; }
        public string XAxisId { get; set; }
        public string YAxisId { get; set; }
        public BasePointMarker PointMarker { get; set; }
        public BasePointMarker SelectedPointMarker { get; set; }
        public bool IncludeRolloverModifier { get; set; }
    }

    public class LineRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
    }

    public class ColumnRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
        public Brush Fill { get; set; }
        public double DataPointWidth { get; set; }
    }

    public class UniformHeatmapRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
    }

    public interface IAnnotationViewModel
    {
        bool IsHidden { get; set; }
    }

    public class VerticalLineAnnotationViewModel : BindableObject, IAnnotationViewModel
    {
        /// <summary>
        /// None of these properties raise PropertyChanged in this stub, although the class derives
        /// from BindableObject; SciChart's annotation view model notifies on them.
        /// </summary>
        public IComparable X1 { get; set; }
        public Color Stroke { get; set; }
        public double StrokeThickness { get; set; }
        public DoubleCollection StrokeDashArray { get; set; }
        public string XAxisId { get; set; }
        public string YAxisId { get; set; }
        public bool IsHidden { get; set; }
        public bool IsEditable { get; set; }
        public object Tooltip { get; set; }
        public object LabelValue { get; set; }
        public LabelPlacement LabelPlacement { get; set; }
        public bool ShowLabel { get; set; }
        public Brush Foreground { get; set; }
        public FontWeight FontWeight { get; set; }
    }
}

namespace SciChart.Charting.Model.ChartData
{
    public class SeriesInfo
    {
    }

    public class ChartDataObject(ObservableCollection<SeriesInfo> seriesInfo)
    {
        public ObservableCollection<SeriesInfo> SeriesInfo { get; } = seriesInfo;
    }
}

namespace SciChart.Charting.ViewportManagers
{
    public interface IViewportManager
    {
    }

    public class DefaultViewportManager : IViewportManager
    {
    }
}

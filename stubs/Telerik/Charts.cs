// Plain stand-in for Telerik UI for WPF (ChartView and Gauge), not the vendor's code.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Controls.ChartView;

namespace Telerik.Windows.Controls.ChartView
{
    [Flags]
    public enum GridLineVisibility
    {
        None = 0,
        X = 1,
        Y = 2,
        XY = 3
    }

    public class CartesianChartGrid : Control
    {
        public GridLineVisibility MajorLinesVisibility { get; set; }

        public GridLineVisibility StripLinesVisibility { get; set; }
    }

    public class CartesianAxis : Control
    {
        public object Title { get; set; }
    }

    public class LinearAxis : CartesianAxis
    {
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(LinearAxis));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(LinearAxis));

        public static readonly DependencyProperty IsInverseProperty =
            DependencyProperty.Register(nameof(IsInverse), typeof(bool), typeof(LinearAxis));

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public bool IsInverse
        {
            get => (bool)GetValue(IsInverseProperty);
            set => SetValue(IsInverseProperty, value);
        }
    }

    public class CartesianChartAnnotation : Control
    {
    }

    public class CartesianGridLineAnnotation : CartesianChartAnnotation
    {
        public static readonly DependencyProperty AxisProperty =
            DependencyProperty.Register(nameof(Axis), typeof(CartesianAxis), typeof(CartesianGridLineAnnotation));

        public CartesianAxis Axis
        {
            get => (CartesianAxis)GetValue(AxisProperty);
            set => SetValue(AxisProperty, value);
        }
    }

    [TypeConverter(typeof(DataPointBindingConverter))]
    public class DataPointBinding
    {
    }

    public class PropertyNameDataPointBinding : DataPointBinding
    {
        public PropertyNameDataPointBinding(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }

    public class DataPointBindingConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
            new PropertyNameDataPointBinding((string)value);
    }

    public class CartesianSeries : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(System.Collections.IEnumerable), typeof(CartesianSeries));

        public System.Collections.IEnumerable ItemsSource
        {
            get => (System.Collections.IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }
    }

    public class LineSeries : CartesianSeries
    {
    }

    public class ScatterLineSeries : CartesianSeries
    {
        /// <summary>
        /// Plain properties here, where Telerik declares them as dependency properties, so none can
        /// take a Binding in this stub.
        /// </summary>
        public System.Windows.Media.Brush Stroke { get; set; }

        public double StrokeThickness { get; set; }

        public DataPointBinding XValueBinding { get; set; }

        public DataPointBinding YValueBinding { get; set; }
    }

    public class DataTuple
    {
        public DataTuple(object firstValue, object secondValue)
        {
            FirstValue = firstValue;
            SecondValue = secondValue;
        }

        public object FirstValue { get; }

        public object SecondValue { get; }
    }

    public class ChartSeriesDescriptor : DependencyObject
    {
    }

    public class ChartSeriesProvider : DependencyObject
    {
    }

    public class ChartSeriesDescriptorSelector
    {
        public virtual ChartSeriesDescriptor SelectDescriptor(ChartSeriesProvider provider, object context) => null;
    }
}

namespace Telerik.Windows.Controls.Gauge
{
    public class GraphicIndicator : Control
    {
    }

    public class Marker : GraphicIndicator
    {
    }

    public class BarIndicator : GraphicIndicator
    {
    }

    public class LinearScale : Control
    {
        public List<GraphicIndicator> Indicators { get; } = new List<GraphicIndicator>();
    }

    public class HorizontalLinearScale : LinearScale
    {
    }

    public class VerticalLinearScale : LinearScale
    {
    }
}

namespace Telerik.Windows.Controls
{
    [ContentProperty(nameof(Series))]
    public class RadCartesianChart : Control
    {
        public CartesianAxis HorizontalAxis { get; set; }

        public CartesianAxis VerticalAxis { get; set; }

        public CartesianChartGrid Grid { get; set; }

        public Collection<CartesianChartAnnotation> Annotations { get; } = new Collection<CartesianChartAnnotation>();

        public Collection<CartesianSeries> Series { get; } = new Collection<CartesianSeries>();

        /// <summary>The axis values at a point of the chart, from the linear axes' ranges.</summary>
        public DataTuple ConvertPointToData(Point position)
        {
            // Unlike Telerik's ConvertPointToData, this maps over the whole control and ignores
            // the plot area's margins, zoom, pan and IsInverse; an axis that is not a LinearAxis
            // gives null here. With Minimum 0, Maximum 100 and ActualWidth 200, X 50 gives 25; for
            // Y, with the same range and ActualHeight 200, Y 50 gives 75, as Y grows downward.
            var x = HorizontalAxis as LinearAxis;
            var y = VerticalAxis as LinearAxis;
            return new DataTuple(
                x == null ? null : x.Minimum + (x.Maximum - x.Minimum) * position.X / ActualWidth,
                y == null ? null : y.Maximum - (y.Maximum - y.Minimum) * position.Y / ActualHeight);
        }
    }

    public class RadHorizontalLinearGauge : ContentControl
    {
    }

    public class RadVerticalLinearGauge : ContentControl
    {
    }
}

// Stand-in for SciChart WPF (SciChart.Charting.Visuals and the namespaces below it); not the vendor's code.
// Plain WPF controls carrying the properties DalneTec's XAML and code set; they draw nothing.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.Axes")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.Annotations")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.ChartModifiers")]

namespace SciChart.Charting
{
    public static class ThemeManager
    {
        /// <summary>
        /// Does nothing in this stub; SciChart applies the named theme to the element.
        /// </summary>
        public static void SetTheme(DependencyObject element, string themeName) { }
    }
}

namespace SciChart.Charting.Visuals
{
    public static class SciChart2DInitializer
    {
        /// <summary>
        /// No licence is ever valid here: nothing is loaded and the charts stay unlicensed.
        /// </summary>
        public static Task LoadLibrariesAndLicenseAsync(string licenseKey, string tempFolder) => Task.CompletedTask;
    }

    public interface IPieSegmentViewModel
    {
    }

    public class SciChartSurface : Control
    {
        /// <summary>
        /// Nothing is drawn here, so updates need no suspending.
        /// </summary>
        public IDisposable SuspendUpdates() => null;

        public BitmapSource ExportToBitmapSource()
        {
            var bitmap = new RenderTargetBitmap(Math.Max(1, (int)ActualWidth), Math.Max(1, (int)ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(this);
            return bitmap;
        }

        /// <summary>
        /// Plain properties here, where SciChart declares these as dependency properties, so a XAML
        /// Binding set on them fails in this stub.
        /// </summary>
        public AxisBase XAxis { get; set; }
        public AxisBase YAxis { get; set; }
        public ObservableCollection<AxisBase> YAxes { get; } = new();
        public ChartModifierBase ChartModifier { get; set; }
    }
}

namespace SciChart.Charting.Visuals.Axes
{
    public enum AxisAlignment { Default, Left, Right }

    public class AxisBase : Control
    {
        /// <summary>
        /// Plain properties too, not dependency properties as in SciChart, so neither can take a
        /// Binding.
        /// </summary>
        public string AxisId { get; set; }
        public AxisAlignment AxisAlignment { get; set; }
    }

    public class NumericAxis : AxisBase
    {
    }

    public class LogarithmicNumericAxis : NumericAxis
    {
    }
}

namespace SciChart.Charting.Visuals.Annotations
{
    public enum LabelPlacement { Axis, Left, TopLeft }

    public class AnnotationBase : ContentControl
    {
    }

    public class AnnotationLabel : Control
    {
    }

    public class VerticalLineAnnotation : AnnotationBase
    {
        public ObservableCollection<AnnotationLabel> AnnotationLabels { get; } = new();
    }

    public class HorizontalLineAnnotation : AnnotationBase
    {
        public IComparable Y1 { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
        public LabelPlacement LabelPlacement { get; set; }
        public object LabelValue { get; set; }
        public bool ShowLabel { get; set; }
    }

    public class AnnotationCollection : ObservableCollection<AnnotationBase>
    {
    }
}

namespace SciChart.Charting.ChartModifiers
{
    public enum ShowTooltipOptions { Always, InModifierOnly, Hidden }

    public class ChartModifierBase : ContentControl
    {
    }

    [ContentProperty(nameof(ChildModifiers))]
    public class ModifierGroup : ChartModifierBase
    {
        public ObservableCollection<ChartModifierBase> ChildModifiers { get; } = new();
    }

    public class RolloverModifier : ChartModifierBase
    {
    }

    public class VerticalSliceModifier : ChartModifierBase
    {
        public ObservableCollection<VerticalLineAnnotation> VerticalLines { get; } = new();
    }
}

namespace SciChart.Charting.Visuals.PointMarkers
{
    public class BasePointMarker : Control
    {
        public Color Stroke { get; set; }
        public Color Fill { get; set; }
    }

    public class EllipsePointMarker : BasePointMarker
    {
    }
}

// Namespaces that DalneTec's code imports without using a type of them.
namespace SciChart.Charting.Visuals.RenderableSeries
{
    internal static class NamespaceDoc { }
}

namespace SciChart.Core.Extensions
{
    internal static class NamespaceDoc { }
}

namespace SciChart.Drawing.Extensions
{
    internal static class NamespaceDoc { }
}

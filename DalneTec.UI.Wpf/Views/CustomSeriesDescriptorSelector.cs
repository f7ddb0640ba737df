/*
 * Chooses how each thermal range series is drawn: the item flagged as latest gets MainDescriptor
 * and every other item gets HistoricalDescriptor.
 */
using Telerik.Windows.Controls.ChartView;

namespace DalneTec.UI.Wpf.Views
{
    public class CustomSeriesDescriptorSelector : ChartSeriesDescriptorSelector
    {
        public ChartSeriesDescriptor MainDescriptor { get; set; }
        public ChartSeriesDescriptor HistoricalDescriptor { get; set; }

        public override ChartSeriesDescriptor SelectDescriptor(ChartSeriesProvider provider, object context)
        {
            if ((context as ViewModels.ThermalRangeSeriesData).IsLatest)
                return this.MainDescriptor;
            else
                return this.HistoricalDescriptor;
        }
    }
}

/*
 * Starts SciChart library and license loading without awaiting it, using the temp folder, and sets
 * the diagram maximum zoom to 20.
 */
using System.IO;
using SciChart.Charting.Visuals;
using Telerik.Windows.Diagrams.Core;

namespace DalneTec.UI.Wpf
{
    public class SciChartActivation
    {
        public static void Activate()
        {
            SciChart2DInitializer.LoadLibrariesAndLicenseAsync(@"YOUR-SCICHART-LICENSE-KEY", Path.GetTempPath());
            DiagramConstants.MaximumZoom = 20d;
        }
    }
}

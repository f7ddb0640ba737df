/*
 * Hosts a vertical chart and applies a SciChart theme that matches the application's theme once,
 * when the control is constructed.
 */
using DalneTec.UI.Wpf.Interfaces;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using DalneTec.UI.Wpf.Themes;

namespace DalneTec.UI.Wpf.Views
{
    public partial class VerticalCrossCursorGraphControl : UserControl
    {
        public VerticalCrossCursorGraphControl()
        {
            InitializeComponent();

            // The Light style gets BrightSpark; any other ThemeStyle falls back to the dark theme.
            // Later theme switches are not picked up here.
            if(ThemeController.CurrentTheme == Common.Enumerations.ThemeStyle.Light)
                SciChart.Charting.ThemeManager.SetTheme(verticalSciChart, "BrightSpark");
            else
                SciChart.Charting.ThemeManager.SetTheme(verticalSciChart, "SciChartv4Dark");
        }
    }
}

namespace DalneTec.UI.Wpf.Views;

using System.Windows;
using System.Windows.Controls;
using DalneTec.Common.Enumerations;
using DalneTec.UI.Wpf.Themes;
using DalneTec.UI.Wpf.ViewModels;
using SciChart.Charting;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;

/// <summary>
/// Interaction logic for HorizontalCrossCursorGraphControl.xaml
/// </summary>
public partial class HorizontalCrossCursorGraphControl : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="HorizontalCrossCursorGraphControl"/> class.
    /// </summary>
    public HorizontalCrossCursorGraphControl()
    {
        // The chart surface exists only after InitializeComponent, so the theme must be set after
        // it.
        this.InitializeComponent();

        // The theme is chosen once here and does not follow a later theme change.
        if (ThemeController.CurrentTheme == ThemeStyle.Light)
        {
            ThemeManager.SetTheme(this.horizontalSciChart, "BrightSpark");
        }
        else
        {
            ThemeManager.SetTheme(this.horizontalSciChart, "SciChartv4Dark");
        }
    }
}

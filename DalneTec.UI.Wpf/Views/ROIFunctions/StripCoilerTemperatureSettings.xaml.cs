/*
 * Code-behind for a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace DalneTec.UI.Wpf.Views.ROIFunctions;

public partial class StripCoilerTemperatureSettings : UserControl
{
    public StripCoilerTemperatureSettings()
    {
        InitializeComponent();
    }
}

/*
 * Code-behind for a WPF page; its constructor does nothing but load the XAML layout.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DalneTec.UI.Wpf.Views.ProcessControl;

public partial class PeakPickDwellSettings : Page
{
    public PeakPickDwellSettings()
    {
        InitializeComponent();
    }
}

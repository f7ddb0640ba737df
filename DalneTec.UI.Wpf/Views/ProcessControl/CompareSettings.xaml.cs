/*
 * Code-behind for a WPF page that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace DalneTec.UI.Wpf.Views.ProcessControl;

public partial class CompareSettings : Page
{
    public CompareSettings()
    {
        InitializeComponent();
    }
}

using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views.WCA;

/// <summary>
/// Interaction logic for BrokerConfurationWindow.xaml
/// </summary>
public partial class BrokerConfurationWindow : RadWindow
{
    public BrokerConfurationWindow()
    {
        InitializeComponent();
    }
}

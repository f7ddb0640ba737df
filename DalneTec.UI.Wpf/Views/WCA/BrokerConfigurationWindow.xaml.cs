using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views.WCA;

/// <summary>
/// Interaction logic for BrokerConfigurationWindow.xaml
/// </summary>
public partial class BrokerConfigurationWindow : RadWindow
{
    public BrokerConfigurationWindow()
    {
        InitializeComponent();
    }
}

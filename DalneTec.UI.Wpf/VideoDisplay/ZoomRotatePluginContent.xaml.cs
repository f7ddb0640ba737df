using System.Windows.Controls;

namespace DalneTec.UI.Wpf.VideoDisplay;

/// <summary>
/// Interaction logic for ZoomRotatePluginContent.xaml
/// </summary>
public partial class ZoomRotatePluginContent : UserControl
{
	public ZoomRotatePluginContent()
	{
		InitializeComponent();
	}
}

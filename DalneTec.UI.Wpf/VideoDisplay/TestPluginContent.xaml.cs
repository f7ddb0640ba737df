using System.Windows;
using System.Windows.Controls;

namespace DalneTec.UI.Wpf.VideoDisplay;

/// <summary>
/// Interaction logic for TestPluginContent.xaml
/// </summary>
public partial class TestPluginContent : UserControl
{
	/// <summary>
	/// Holds an empty grid, and TestPlugin sets itself as this control's DataContext.
	/// </summary>
	public TestPluginContent()
	{
		InitializeComponent();
	}
}

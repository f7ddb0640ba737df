using System;
using System.Windows;
using System.Windows.Input;
using DalneTec.UI.Wpf.D2D;
using DalneTec.UI.Wpf.Interfaces;

namespace DalneTec.UI.Wpf.VideoDisplay;

/// <summary>
/// Shows a video display's layers over a whole screen, with the palette and recording plugin
/// contents beside them; Escape closes it.
/// </summary>
public partial class FullScreenView : Window
{
	public FullScreenView(D2DLayerCollection layers, IVideoDisplayPlugin palette, IVideoDisplayPlugin record)
	{
		InitializeComponent();
		D2dControl.Layers = layers;
		foreach (var plugin in new[] { palette, record })
		{
			if (plugin?.PluginContent != null)
				PluginPanel.Children.Add(plugin.PluginContent);
		}
	}

	private void Window_KeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key == Key.Escape)
			Close();
	}

	/// <summary>
	/// Gives the layers and plugin contents back before the caller shows them again.
	/// </summary>
	private void Window_Closed(object sender, EventArgs e)
	{
		D2dControl.Layers = null;
		PluginPanel.Children.Clear();
		D2dControl.Dispose();
	}
}

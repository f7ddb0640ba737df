using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using DalneTec.Common.Imaging;
using DalneTec.UI.Wpf.Interfaces;

namespace DalneTec.UI.Wpf.VideoDisplay;

/// <summary>
/// Sample plugin where a red toolbar icon toggles its content, which is hidden by default, and
/// TestValue counts the frames passed to OnNewFrame.
/// </summary>
public class TestPlugin : IVideoDisplayPlugin
{
	private readonly Visual _iconPath;
	private readonly Control _contentPanel;
	private int _testValue;

	public TestPlugin()
	{
		// Create the path geometry for the plugin icon
		var icon = Geometry.Parse("M26,16L26,18 26,20 30,20 30,16z M2,16L2,20 6,20 6,18 6,16z M26,10L26,14 30,14 30,10z M2,10L2,14 6,14 6,10z M8,6L8,18 24,18 24,6z M26,4L26,6 26,8 30,8 30,4z M2,4L2,8 6,8 6,6 6,4z M0,0L2,0 2,2 6,2 6,0 8,0 8,4 24,4 24,0 26,0 26,2 30,2 30,0 32,0 32,24 30,24 30,22 26,22 26,24 24,24 24,20 8,20 8,24 6,24 6,22 2,22 2,24 0,24z");
		// The geometry never changes, so freezing it makes it read-only and shareable across
		// threads.
		icon.Freeze();

		_iconPath = new Path
		{
			Data = icon,
			Fill = Brushes.Red,
			Stroke = Brushes.Red
		};

		_contentPanel = new TestPluginContent();
		// Bindings in the content panel resolve against this plugin, for example TestValue.
		_contentPanel.DataContext = this;

		// This is our internal visibility, which we can use to hide the plugin's interface.
		Visibility = Visibility.Collapsed; // default to hidden
	}

	#region IVideoDisplayPlugin

	/// <summary>
	/// Interface back to the host
	/// </summary>
	public IVideoDisplayPluginHost PluginHost { get; set; }

	/// <summary>
	/// User-controlled visibility of the plugin
	/// </summary>
	public Visibility Visibility { get; set; }

	/// <summary>
	/// This is just a test property to show an example of 'property-changed' notification for a plugin property
	/// </summary>
	public int TestValue
	{
		get => _testValue;
		set
		{
			_testValue = value;
			RaisePropertyChanged();
		}
	}

	/// <summary>
	/// Indicates whether to display the plugin's icon in the toolbar as checked
	/// </summary>
	public bool IsIconChecked
	{
		get => Visibility == Visibility.Visible;
		set
		{
			// The Visibility setter raises nothing, so both names are raised here to refresh the
			// checked state and the content.
			Visibility = value ? Visibility.Visible : Visibility.Collapsed;
			RaisePropertyChanged();
			RaisePropertyChanged(nameof(Visibility));
		}
	}

	/// <summary>
	/// Indicates whether the toolbar icon is enabled
	/// </summary>
	public bool IsIconEnabled { get; set; } = true;

	/// <summary>
	/// The visibility of the toolbar icon, always shown
	/// </summary>
	public bool IsIconVisible
	{
		get => true;
		// Writes are ignored, so the icon is always visible.
		set { }
	}

	public Visual ToolbarIcon => _iconPath;

	/// <summary>
	/// Indicates whether the toolbar button latches like a tool button or is more like a regular button
	/// </summary>
	public static bool IsToolbarLatching => false;

	/// <summary>
	/// Specifies where the content should appear
	/// </summary>
	public PluginContentLocation ContentLocation => PluginContentLocation.RightFloating;

	/// <summary>
	/// The content of the plugin, which will be displayed in the video display
	/// </summary>
	public Control PluginContent => _contentPanel;

	public string IconToolTip => "Test Tooltip";

	public event PropertyChangedEventHandler PropertyChanged;

	#endregion

	#region IDisposable

	public void Dispose()
	{
	}

	#endregion

	public void OnNewFrame(ImageFrame frame)
	{
		// Each frame raises PropertyChanged on the thread that calls OnNewFrame.
		TestValue++;
	}

	private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
	{
		// Having no subscribers is fine, and CallerMemberName fills in the calling property's
		// name.
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}

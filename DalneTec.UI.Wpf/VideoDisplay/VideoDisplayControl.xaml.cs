/*
 * Hosts a Direct2D display surface whose layers, palette and rotation come from a view model built
 * from the view configuration. Delete and Ctrl+A key presses are forwarded to the view model. When
 * the view model raises its full-screen event, the control lends its layers to a modal full-screen
 * window and rebinds them once that window closes. Palette and rotation settings are read and
 * written through the view model's display settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.D2D;

namespace DalneTec.UI.Wpf.VideoDisplay;

/// <summary>
/// Interaction logic for VideoDisplayControl.xaml
/// </summary>
public partial class VideoDisplayControl : UserControl, IConfigurableView, IDisposable, IPaletteConfiguration
{
	private bool _disposed;
	private readonly VideoDisplayControlVM _videoDisplayControlVM;

	public VideoDisplayControl(ViewConfiguration viewConfiguration)
	{
		ViewConfiguration = viewConfiguration;
		InitializeComponent();
		// The view model is created only after InitializeComponent, because the later binding step
		// needs the D2dControl defined in the XAML.
		_videoDisplayControlVM = new VideoDisplayControlVM(ViewConfiguration.DeviceName, ViewConfiguration.ViewId, ViewConfiguration.ViewType);
		BindD2DLayer();
		RegisterEvents();
	}

	private void RegisterEvents()
	{
		SizeChanged += VideoDisplayControl_SizeChanged;
		PreviewKeyDown += VideoDisplayControl_PreviewKeyDown;
		_videoDisplayControlVM.ShowFullScreen += VideoDisplayControlVM_ShowFullScreen;
	}

	private void VideoDisplayControlVM_ShowFullScreen(object sender, EventArgs e)
	{
		try
		{
			// Clearing the data context and layers detaches the shared layer set from this control
			// so the full-screen window can draw it, and unregistering stops a second full-screen
			// request while one is open.
			DataContext = null;
			D2dControl.Layers = null;
			UnRegisterEvents();
			_videoDisplayControlVM.SettingIcon = false;
			var bounds = System.Windows.Forms.Screen.FromHandle((new WindowInteropHelper(Application.Current.MainWindow)).Handle).Bounds;
			var fullScreenView = new FullScreenView(_videoDisplayControlVM.D2DLayers, _videoDisplayControlVM.Palette, _videoDisplayControlVM.Record)
			{
				Left = bounds.Left,
				Top = bounds.Top,
				Width = bounds.Width,
				Height = bounds.Height,
				WindowStartupLocation = WindowStartupLocation.Manual
			};
			// ShowDialog blocks until the window closes, and the finally block rebinds even if
			// building the window throws.
			fullScreenView.ShowDialog();
			
		}
		finally
		{
			ExitFullScreenMode();
		}
	}

	private void VideoDisplayControl_PreviewKeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key == Key.Delete)
		{
			_videoDisplayControlVM.OnDeleteFromKeyBoard();
		}
		if (e.Key == Key.A)
		{
			// Either Ctrl key together with A counts as select-all.
			if (  Keyboard.IsKeyDown(Key.LeftCtrl)||Keyboard.IsKeyDown(Key.RightCtrl))
			{
				_videoDisplayControlVM.OnSelectAllFromKeyBoard();
			}
		}
	}

	private void VideoDisplayControl_SizeChanged(object sender, SizeChangedEventArgs e)
	{
	}

	#region IPalette configuration

	public ViewConfiguration ViewConfiguration { get; set; }

	public void UpdateControlSetting()
	{
		//nop
	}

	#endregion 	

	private void UnRegisterEvents()
	{
		SizeChanged -= VideoDisplayControl_SizeChanged;
		PreviewKeyDown -= VideoDisplayControl_PreviewKeyDown;
		_videoDisplayControlVM.ShowFullScreen -= VideoDisplayControlVM_ShowFullScreen;
	}

	private void ExitFullScreenMode()
	{
		BindD2DLayer();
		RegisterEvents();
		_videoDisplayControlVM.SettingIcon = true;
	}

	public PaletteSettings GetPaletteSettings()
	{
		return _videoDisplayControlVM?.DisplaySettings?.PaletteSettings;
	}

	public RotationAndFlipInfo GetRotationAndFlipInformation()
	{
		// Only the image rotation from the display settings is copied into the returned info, and
		// the result is null when there are no display settings.
		return _videoDisplayControlVM?.DisplaySettings is not null ? new RotationAndFlipInfo(_videoDisplayControlVM.DisplaySettings.ImageRotation) : null;
	}

	public void SetPaletteSettings(PaletteSettings paletteSettings)
	{
		if (_videoDisplayControlVM?.DisplaySettings is not null)
		{
			_videoDisplayControlVM.UpdatePaletteSettings(paletteSettings);
		}
	}

	public void SetRotationAndFlipInformation(RotationAndFlipInfo rotationAndFlipInfo)
	{
		// A null info or missing display settings leaves the current rotation unchanged.
		if(_videoDisplayControlVM?.DisplaySettings is not null && rotationAndFlipInfo is not null)
		{
			_videoDisplayControlVM?.UpdateRotateInformation(rotationAndFlipInfo);
		}
	}

	private void BindD2DLayer()
	{
		// This runs at construction and again on leaving full screen, so the control always ends
		// up owning the layers.
		DataContext =_videoDisplayControlVM;
		D2dControl.Layers = _videoDisplayControlVM.D2DLayers;
		_videoDisplayControlVM.VisualElement = D2dControl;
	}

	#region Dispose
	public void Dispose()
	{
		// The flag makes repeated Dispose calls do nothing.
		if (!_disposed)
		{
			_disposed = true;
			UnRegisterEvents();
			_videoDisplayControlVM.Dispose();
			D2dControl.Dispose();
		}
	}
    #endregion

    public float GetDisplayScale()
    {
        // Falls back to a scale of 3 when there is no view model, no layer set or no thermal image
        // layer.
        return _videoDisplayControlVM?.D2DLayers?.GetLayer<ThermalImageLayer>()?.ScaleImageToDraw ?? 3;
    }
}

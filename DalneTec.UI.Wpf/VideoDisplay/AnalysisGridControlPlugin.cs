/*
 * Provides a video-display toolbar toggle that opens and closes a region-of-interest analysis pane
 * for one device. The icon's checked state drives the pane. Setting IsIconChecked calls ViewExist,
 * which either shows the pane through the view service or removes it and brings back the
 * display-control pane. The first read of IsIconChecked asks the view service whether such a pane
 * is already open for this device. That same read also subscribes to the service's add and remove
 * events, so panes opened or closed elsewhere update the icon. Dispose detaches those handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.Interfaces;
using DalneTec.UI.Wpf.Resources;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.VideoDisplay
{
	public class AnalysisGridControlPlugin : BindableBase, IVideoDisplayPlugin, IDisposable
	{
		private Visual _iconVisual;
		private Control _content;
		private ViewService _viewService;
		private readonly string _deviceName;
		private bool _isIconChecked;
		/// <summary>
		/// Resolved from the device name in ShowRoiAnalysisView, or taken from an already open pane
		/// found by CheckForOpenAnalysisView; empty means not yet known.
		/// </summary>
		private string _roiAnalysisViewID = string.Empty;
		/// <summary>
		/// True until the first read of IsIconChecked; nothing sets it back, so the open-pane check
		/// and event subscription run once.
		/// </summary>
		private bool _updateOpenStatusRequired = true;

		public bool IsIconEnabled { get; set; } = true;

		public AnalysisGridControlPlugin(string deviceName, bool utFlag = true)
		{
			_deviceName = deviceName;
			// With utFlag false no content or icon is built, so PluginContent and ToolbarIcon stay
			// null.
			if (!utFlag) return;
			InitializePluginContent();
		}

		public Visual ToolbarIcon => _iconVisual;

		public bool Visible { get; set; }

		public bool IsIconVisible
		{
			get => true;
			set { }
		}

		public PluginContentLocation ContentLocation => PluginContentLocation.None;

		public Control PluginContent => _content;

		public string DisplayControlViewId { get; set; }

		private void ShowRoiAnalysisView()
		{
			if (string.IsNullOrEmpty(_roiAnalysisViewID))
			{
				_roiAnalysisViewID = ViewConfiguration.GetSystemViewID(DisplayView.ROIAnalysisView, _deviceName);
			}
			// If ShowPane reports true the pane already exists and is shown; otherwise a
			// configuration is built from the ID, added as a view and then shown.
			if (_viewService?.ShowPane(_roiAnalysisViewID) == true) return;

			var roiAnalysisControlConfiguration = ViewConfiguration.CreateSystemFromViewId(_roiAnalysisViewID);
			if (roiAnalysisControlConfiguration == null) return;
			_viewService?.AddView(roiAnalysisControlConfiguration);
			_viewService?.ShowPane(roiAnalysisControlConfiguration.ViewId);
		}

		private void SubscribeToViewServices()
		{
			_viewService ??= ServiceLocator.Current.GetInstance<ViewService>();
			_viewService.AddViewsToPane += ViewService_AddViewsToPane;
			_viewService.RemoveViewFromPane += ViewService_RemoveViewFromPane;
		}

		private void ViewService_AddViewsToPane(ContentControl contentControl, ViewConfiguration viewConfiguration)
		{
			// Only ROI analysis panes of this plugin's device change the icon; setting
			// IsIconChecked also shows or removes the pane through ViewExist.
			if (viewConfiguration.ViewType != DisplayView.ROIAnalysisView || viewConfiguration.DeviceName != _deviceName)
				return;
			IsIconChecked = true;
		}

		private void ViewService_RemoveViewFromPane(ViewConfiguration viewConfiguration)
		{
			if (viewConfiguration.ViewType != DisplayView.ROIAnalysisView || viewConfiguration.DeviceName != _deviceName)
				return;
			IsIconChecked = false;
		}

		public IVideoDisplayPluginHost PluginHost { get; set; }

		public bool IsIconChecked
		{
			get
			{
				if (!_updateOpenStatusRequired) return _isIconChecked;

				// On the first read the open state comes from the view service rather than the
				// field, and Visible is aligned with it.
				_isIconChecked = CheckForOpenAnalysisView();
				_updateOpenStatusRequired = false;
				Visible = _isIconChecked;
				return _isIconChecked;
			}
			set
			{
				_isIconChecked = value;
				// ViewExist reads the getter rather than value; once the first read has happened
				// the getter returns the value just stored.
				ViewExist();
				RaisePropertyChanged(nameof(IsIconChecked));
			}
		}

		private bool CheckForOpenAnalysisView()
		{
			SubscribeToViewServices();
			var activeRoiAnalysisViews = _viewService?.GetActiveViewsByType(DisplayView.ROIAnalysisView);
			if (activeRoiAnalysisViews == null) return false;
			foreach (var configurableView in activeRoiAnalysisViews)
			{
				// Ordinal comparison; the first open pane for this device supplies the view ID
				// later used by RemoveAnalysisView.
				if (!configurableView.ViewConfiguration.DeviceName.Equals(_deviceName, StringComparison.Ordinal))
					continue;

				_roiAnalysisViewID = configurableView.ViewConfiguration.ViewId;
				return true;
			}

			return false;
		}

		private void ViewExist()
		{
			if (IsIconChecked)
			{
				ShowRoiAnalysisView();
				Visible = true;
			}
			else
			{
				RemoveAnalysisView();
			}
		}

		public void RemoveAnalysisView()
		{
			// Visible keeps this from removing a pane that the plugin has neither shown nor found
			// open.
			if (!Visible) return;
			// Remove analysis view
			_viewService?.RemovePane(_roiAnalysisViewID);
			// Bring back view controls
			_viewService?.ShowPane(DisplayControlViewId);
			Visible = false;
		}

		public string IconToolTip => StringResources.VideoControl_AnalysisToolTip;

		private void InitializePluginContent()
		{
			// Content is created first because the icon's style, glyph text and brush are looked
			// up from its resources.
			_content = new AnalysisGridControlPluginContent { DataContext = this };

			_iconVisual = new Viewbox
			{
				Child = new TextBlock
				{
					Style = _content.FindResource("PathMenuTextBlockGlyphStyle") as Style,
					Text = _content.FindResource("GlyphGrid") as string,
					Foreground = _content.FindResource("GrayClr") as SolidColorBrush,
				},
				Margin = new Thickness(5)
			};
		}

		public void OnNewFrame(ImageFrame frame)
		{
			// do nothing
		}

		public void Dispose()
		{
			// Handlers exist only once the first IsIconChecked read has resolved the view service.
			if (_viewService != null)
			{
				_viewService.AddViewsToPane -= ViewService_AddViewsToPane;
				_viewService.RemoveViewFromPane -= ViewService_RemoveViewFromPane;
			}
		}
	}
}

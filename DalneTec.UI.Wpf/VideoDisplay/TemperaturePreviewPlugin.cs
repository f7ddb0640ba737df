/*
 * Adds a temperature preview layer to the video display host, with no toolbar icon or panel
 * content of its own. It inserts the layer above the ROI edit layer whenever a host is assigned
 * and passes each new frame to it. It also keeps the layer's temperature units in step with the
 * display settings.
 */
using DalneTec.Common;
using DalneTec.Common.Imaging;
using DalneTec.UI.Wpf.D2D;
using DalneTec.UI.Wpf.Interfaces;
using System.Windows.Controls;
using System.Windows.Media;
using UiFontFamily = System.Windows.Media.FontFamily;
using DrawingFontFamily = System.Drawing.FontFamily;


namespace DalneTec.UI.Wpf.VideoDisplay
{
	internal class TemperaturePreviewPlugin : IVideoDisplayPlugin
	{
		private IVideoDisplayPluginHost _pluginHost;
		public bool IsIconEnabled { get; set; } = true;

		private readonly SettingsBase _settings;
		private readonly TemperatureValuePreviewLayer _previewLayer = new TemperatureValuePreviewLayer();

		public TemperaturePreviewPlugin(SettingsBase settingsBase)
		{
			_settings = settingsBase;
			// The layer draws its values in the generic monospace font.
			_previewLayer.FontFamily = DrawingFontFamily.GenericMonospace.Name.ToString();
		}

		public Visual ToolbarIcon => null;

		public PluginContentLocation ContentLocation => PluginContentLocation.None;

		public Control PluginContent => null;

		public bool IsIconChecked { get; set; }
		public bool IsIconVisible
		{
			get { return false; }
			set { }
		}

		public IVideoDisplayPluginHost PluginHost
		{
			get { return _pluginHost; }
			set
			{
				// The layer and the handler are detached before reassignment, so setting the same
				// or a new host does not add them twice; setting null simply detaches.
				_pluginHost?.DisplayLayers.Remove(_previewLayer);
				_settings.SettingChanged -= Settings_SettingChanged;

				_pluginHost = value;

				if (_pluginHost != null)
				{
					_previewLayer.Visible = true;
					_pluginHost.DisplayLayers.InsertAbove(_previewLayer, typeof(RoiViewEditLayer));

					_settings.SettingChanged += Settings_SettingChanged;

					// The units are copied at attach time because the handler only reacts to later
					// changes.
					this._previewLayer.DisplayUnits = _settings.DisplaySettings.TemperatureUnits;
				}
			}
		}

		public string IconToolTip { get { return "Temperature Preview"; } }

		public void Dispose()
		{
			// Dispose only removes the settings handler; the layer is removed by setting
			// PluginHost to null.
			_settings.SettingChanged -= Settings_SettingChanged;
		}

		public void OnNewFrame(ImageFrame frame)
		{
			_previewLayer.TemperatureFrame = frame;
		}

		private void Settings_SettingChanged(object sender, SettingChangedEventArgs e)
		{
			// Every setting change re-reads the units, whichever setting actually changed.
			_previewLayer.DisplayUnits = _settings.DisplaySettings.TemperatureUnits;
		}
	}
}

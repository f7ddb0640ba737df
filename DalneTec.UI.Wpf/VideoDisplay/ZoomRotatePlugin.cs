/*
 * Zoom and rotation plugin for the thermal video display. When it is given a host, it finds the
 * host's thermal image layer and puts the stored zoom rectangle, rotation and zoom level back onto
 * it. It then listens for zoom changes so they are written back to the display settings. It also
 * reuses or adds a zoom preview layer in the host. The panel's open state is kept in the settings'
 * ShowZoomPanel flag, and opening or closing the panel turns the preview and mouse-wheel zoom on
 * the thermal layer on or off.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using Prism.Commands;
using DalneTec.Common.Imaging;
using SharpDX;
using DalneTec.UI.Wpf.Interfaces;
using DalneTec.UI.Wpf.D2D;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Resources;
using DalneTec.Common.Settings;
using DalneTec.Common;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    internal sealed class ZoomRotatePlugin : VideoDisplayPluginWithContent
    {
        #region Constructors
        /// <summary>
        /// Builds the commands and the panel content. The content uses this plugin as its
        /// DataContext, so its bindings reach the commands and properties. The toolbar glyph's
        /// style, text and brush are looked up from the content's resources, and each `as` cast
        /// gives null if a resource is missing or is of another type.
        /// </summary>
        public ZoomRotatePlugin(VideoDisplayControlSettingsBase DisplaySettings, SettingsBase settingsBase)
        {
            _displaySettings = DisplaySettings;
            _settings = settingsBase;

            RotateRightCommand = new DelegateCommand(RotateRight);
            ZoomOutCommand = new DelegateCommand(ZoomOut);
            ZoomInCommand = new DelegateCommand(ZoomIn);
            RotateResetCommand = new DelegateCommand(ResetZoom);
            _pluginContent = new ZoomRotatePluginContent
            {
                DataContext = this
            };
            PluginContent = _pluginContent;
            var textBlock = new TextBlock
            {
                Style = _pluginContent.FindResource("PathMenuTextBlockGlyphStyle") as Style,
                Text = _pluginContent.FindResource("GlyphZoomIn") as string,
                Foreground = _pluginContent.FindResource("GrayClr") as SolidColorBrush
            };
            ToolbarIcon = new Viewbox { Child = textBlock, Margin = new Thickness(5) };
        }
        #endregion
        #region Properties

        public override bool IsIconVisible { get; set; } = true;

        public override bool IsIconEnabled { get; set; } = true;

        public override PluginContentLocation ContentLocation => PluginContentLocation.RightFloating;

        /// <summary>
        /// Reads and writes the ShowZoomPanel flag in the display settings rather than the base
        /// visibility, so the open state follows the settings object.
        /// </summary>
        public override bool IsIconChecked
        {
            get => _displaySettings.ShowZoomPanel;
            set
            {
                if (value)
                {
                    Visibility = Visibility.Visible;
                    _displaySettings.ShowZoomPanel = true;
                    ContentActivated();
                }
                else
                {
                    Visibility = Visibility.Collapsed;
                    _displaySettings.ShowZoomPanel = false;
                    ContentDeactivated();
                }
                RaisePropertyChanged("IsIconChecked");
            }
        }

        /// <summary>
        /// Assigning a host detaches from the previous thermal layer, attaches to the new host's
        /// thermal and preview layers, and applies the panel state again. A host without a thermal
        /// image layer throws. Setting null only detaches and returns.
        /// </summary>
        public override IVideoDisplayPluginHost PluginHost
        {
            get => _pluginHost;
            set
            {
                // The stored zoom rectangle is captured before any layer is touched. X and Y come
                // from the settings as ints, and width and height are narrowed to float.
                RectangleF zoomedLocation = new RectangleF(_displaySettings.ZoomX, _displaySettings.ZoomY, (float)_displaySettings.ZoomWidth, (float)_displaySettings.ZoomHeight);
                if (_thermalLayer != null)
                {
                    _thermalLayer.ZoomLevelChanged -= ThermalLayer_ZoomLevelChanged;
                    _thermalLayer.ZoomLocationChanged -= ThermalLayer_ZoomLocationChanged;
                }

                _pluginHost = value;
                if (_pluginHost != null)
                {
                    _thermalLayer = _pluginHost.DisplayLayers.GetLayer<ThermalImageLayer>() ?? throw new Exception("This plugin requires a thermal image layer in the host layer stack");
                    _thermalLayer.SetZoomProperties(zoomedLocation, _displaySettings.ImageRotation, _displaySettings.ZoomValue);

                    // Handlers are attached after SetZoomProperties, so any events that call
                    // raises do not reach the handlers that write back to the settings.
                    _thermalLayer.ZoomLevelChanged += ThermalLayer_ZoomLevelChanged;
                    _thermalLayer.ZoomLocationChanged += ThermalLayer_ZoomLocationChanged;
                }

                if (_pluginHost == null)
                {
                    return;
                }

                // If the host already has a preview layer, it is reused; otherwise any preview
                // layer this plugin held before is disposed, and a new visible one is added to the
                // host's layers.
                if (_pluginHost.DisplayLayers.GetLayer<ZoomPreviewLayer>() != null)
                {
                    _zoomPreviewLayer = _pluginHost.DisplayLayers.GetLayer<ZoomPreviewLayer>();
                }
                else
                {
                    _zoomPreviewLayer?.Dispose();

                    _zoomPreviewLayer = new ZoomPreviewLayer() { Visible = true };
                    _pluginHost.DisplayLayers.Add(_zoomPreviewLayer);
                }

                // Applies the open panel to the new layers, because earlier ContentActivated calls
                // returned early while no preview layer existed.
                if (_displaySettings.ShowZoomPanel)
                {
                    ContentActivated();
                }
            }
        }

        public override string IconToolTip => StringResources.VideoControl_ZoomTooltip;

        #endregion

        #region Visibility
        /// <summary>
        /// Hides the base Visibility and uses the same ShowZoomPanel flag, so assigning it also
        /// stores the panel state.
        /// </summary>
        public Visibility Visibility
        {
            get => _displaySettings.ShowZoomPanel ? Visibility.Visible : Visibility.Collapsed;
            set
            {
                _displaySettings.ShowZoomPanel = (value == Visibility.Visible);
                RaisePropertyChanged("Visibility");
            }
        }
        #endregion Visibility

        #region Bindable Properties
        public int ZoomedPercentageValue
        {
            // Zoom level as a truncated percentage; for example, 1.257 becomes 125. It reads the
            // thermal layer directly, so a host must have been assigned first.
            get => (int)(_thermalLayer.ZoomLevel * 100.0f);
        }
        public int RotateAngle
        {
            // The rotation enum's underlying value is exposed as the angle. UpdateZoomInformation
            // and RotateRight convert between it and the stored int, so the two must keep the same
            // numbers.
            get => (int)_thermalLayer.ImageRotation;
        }
        public bool IsRotateEnabled
        {
            // Rotation is enabled only outside basic mode.
            get => !_settings.ApplicationSettings.IsBasicMode;
        }
        #endregion Bindable Properties

        #region command properties        
        public ICommand RotateRightCommand { get; private set; }
        public ICommand RotateResetCommand { get; private set; }
        public ICommand ZoomOutCommand { get; private set; }
        public ICommand ZoomInCommand { get; private set; }
        #endregion command properties
        #region Methods
        protected override void ContentActivated()
        {
            // The preview layer is set only in the PluginHost setter, after a thermal layer was
            // found, so passing this check also means the thermal layer exists.
            if (_zoomPreviewLayer == null)
            {
                return;
            }

            // Shows the preview at full opacity and lets the mouse wheel zoom the thermal image
            // while the panel is open.
            _zoomPreviewLayer.ShowPreview = true;
            _zoomPreviewLayer.FadedZoomLevel = -0.2f;
            _zoomPreviewLayer.Opacity = 1.0f;

            _thermalLayer.AllowMouseWheelZoom = true;
        }

        protected override void ContentDeactivated()
        {
            if (_zoomPreviewLayer == null)
            {
                return;
            }
            _zoomPreviewLayer.ShowPreview = false;
            _thermalLayer.AllowMouseWheelZoom = false;
        }

        public override void OnNewFrame(ImageFrame frame)
        {
        }

        /// <summary>
        /// Only detaches the zoom handlers, so the thermal layer stops calling into this plugin.
        /// </summary>
        public override void Dispose()
        {
            if (_thermalLayer != null)
            {
                _thermalLayer.ZoomLevelChanged -= ThermalLayer_ZoomLevelChanged;
                _thermalLayer.ZoomLocationChanged -= ThermalLayer_ZoomLocationChanged;
            }
        }
        /// <summary>
        /// Applies a rotation given from outside to the thermal layer and the settings, then
        /// notifies bindings. Unlike RotateRight, it leaves the zoom unchanged. It does nothing
        /// before a host is set.
        /// </summary>
        internal void UpdateZoomInformation(RotationAndFlipInfo rotationAndFlipInfo)
        {
            if (_thermalLayer == null)
            {
                return;
            }

            _thermalLayer.ImageRotation = (ThermalImageLayer.ImageRotations)(int)rotationAndFlipInfo.RotationAngle;
            _displaySettings.ImageRotation = rotationAndFlipInfo.RotationAngle;
            RaisePropertyChanged("RotateAngle");
        }
        private void ZoomOut()
        {
            // The null-conditional call makes the zoom commands do nothing before a host is
            // assigned.
            _thermalLayer?.ZoomAtViewCentre(-1);
        }

        private void ZoomIn()
        {
            _thermalLayer?.ZoomAtViewCentre(1);
        }

        private void RotateRight()
        {
            if (_thermalLayer == null)
            {
                return;
            }

            // Moves to the next rotation in the order 0, 90, 180, 270 and then back to 0; any
            // other value is left unchanged.
            switch (_thermalLayer.ImageRotation)
            {
                case ThermalImageLayer.ImageRotations.Rotation0:
                    _thermalLayer.ImageRotation = ThermalImageLayer.ImageRotations.Rotation90;
                    break;
                case ThermalImageLayer.ImageRotations.Rotation90:
                    _thermalLayer.ImageRotation = ThermalImageLayer.ImageRotations.Rotation180;
                    break;
                case ThermalImageLayer.ImageRotations.Rotation180:
                    _thermalLayer.ImageRotation = ThermalImageLayer.ImageRotations.Rotation270;
                    break;
                case ThermalImageLayer.ImageRotations.Rotation270:
                    _thermalLayer.ImageRotation = ThermalImageLayer.ImageRotations.Rotation0;
                    break;
            }

            // After rotating, the new rotation is stored and the zoom is reset before bindings are
            // told the angle changed.
            _displaySettings.ImageRotation = (int)_thermalLayer.ImageRotation;
            ResetZoom();
            RaisePropertyChanged("RotateAngle");
        }

        private void ResetZoom()
        {
            _thermalLayer?.ResetZoom();
        }

        private void ThermalLayer_ZoomLevelChanged(ThermalImageLayer layer, float zoomLevel)
        {
            // Stores the layer's current ZoomLevel, read from the layer rather than from the event
            // argument, and refreshes the percentage binding.
            _displaySettings.ZoomValue = _thermalLayer.ZoomLevel;
            RaisePropertyChanged("ZoomedPercentageValue");
        }

        private void ThermalLayer_ZoomLocationChanged(ThermalImageLayer layer, RectangleF zoomedLocation)
        {
            // X and Y are truncated to ints for the settings, so 12.7 becomes 12; width and height
            // are stored without truncation.
            _displaySettings.ZoomX = (int)zoomedLocation.X;
            _displaySettings.ZoomY = (int)zoomedLocation.Y;
            _displaySettings.ZoomWidth = zoomedLocation.Width;
            _displaySettings.ZoomHeight = zoomedLocation.Height;
        }
        #endregion Methods

        #region Private Fields
        /// <summary>
        /// Display settings holding the stored panel flag, zoom rectangle, zoom level and rotation.
        /// </summary>
        private readonly VideoDisplayControlSettingsBase _displaySettings;

        private readonly SettingsBase _settings;

        private readonly ZoomRotatePluginContent _pluginContent;

        private IVideoDisplayPluginHost _pluginHost;

        private ThermalImageLayer _thermalLayer;
        private ZoomPreviewLayer _zoomPreviewLayer;
        #endregion Private Fields
    }
}

/*
 * Marks each frame's minimum and maximum pixel on the thermal image. When the host is assigned,
 * the plugin reuses a MinMaxMarkerLayer already in the host's layer stack or inserts a new one
 * above the ThermalImageLayer. The icon's checked state is stored in the shared display settings
 * as ShowHighLowMarks and mirrored onto the layer's visibility. OnNewFrame turns the frame
 * metadata's flat min/max indices into pixel coordinates for the layer. PluginHost must be set
 * before IsIconChecked or OnNewFrame is used, because both dereference _minMaxLayer, which is null
 * until then.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using DalneTec.Common.Imaging;
using DalneTec.UI.Wpf.Interfaces;
using DalneTec.UI.Wpf.D2D;
using DalneTec.UI.Wpf.DisplaySettings;


namespace DalneTec.UI.Wpf.VideoDisplay
{
    internal class MinMaxMarkerPlugin : IVideoDisplayPlugin
    {
        readonly Visual _iconVisual;
        IVideoDisplayPluginHost _pluginHost;
        private MinMaxMarkerLayer _minMaxLayer;

        private readonly VideoDisplayControlSettingsBase _displaySettings;

        public Visual ToolbarIcon => _iconVisual;
        public PluginContentLocation ContentLocation => PluginContentLocation.None;
        public Control PluginContent => null;

        public bool IsIconChecked
        {
            get
            {
                // Reading the property also pushes the stored setting onto the layer, so a
                // ShowHighLowMarks value changed elsewhere takes effect here.
                _minMaxLayer.Visible = _displaySettings.ShowHighLowMarks;
                return _displaySettings.ShowHighLowMarks;
            }
            set
            {
                // Writes through to the settings object shared from the constructor, so the choice
                // outlives this plugin instance.
                _displaySettings.ShowHighLowMarks = value;
                _minMaxLayer.Visible = value;
            }
        }

        public IVideoDisplayPluginHost PluginHost
        {
            get => _pluginHost;
            set
            {
                _pluginHost = value;
                // Reusing an existing layer keeps a second plugin, or a repeated assignment, from
                // stacking duplicate marker layers.
                if (_pluginHost.DisplayLayers.GetLayer<MinMaxMarkerLayer>() != null)
                {                    
                    _minMaxLayer = _pluginHost.DisplayLayers.GetLayer<MinMaxMarkerLayer>();
                }
                else if(_pluginHost.DisplayLayers.GetLayer<ThermalImageLayer>() != null)
                {
                    // Disposes a layer created earlier by this plugin before it is replaced on a
                    // new host.
                    _minMaxLayer?.Dispose();
                    _minMaxLayer = new MinMaxMarkerLayer();
                    _pluginHost.DisplayLayers.InsertAbove(_minMaxLayer, typeof(ThermalImageLayer));
                }
                else
                {
                    // Hosts with neither layer are rejected. A null host fails earlier, on the
                    // DisplayLayers access.
                    throw new Exception("Requires a ThermalImageLayer in the display stack");
                }                
            }
        }

        public string IconToolTip => Resources.StringResources.VideoControl_MarkMinMaxTooltip;

        public bool IsIconVisible { get; set; } = true;
        public bool IsIconEnabled { get; set; } = true;

        public MinMaxMarkerPlugin(VideoDisplayControlSettingsBase DisplaySettings, bool isBasicMode = false)
        {
            _displaySettings = DisplaySettings;

            if (isBasicMode)
            {
                IsIconEnabled = false;
            }

            // A plus-shaped outline in a 50×50 box. It is frozen so both paths can share one
            // geometry.
            var diamondGeometry = Geometry.Parse("M17,0 L33,0 33,17 50,17 50,33 33,33 33,50 17,50 17,33 0,33 0,17 17,17 z");
            diamondGeometry.Freeze();
            var path = new Path
            {
                Data = diamondGeometry,
                Fill = Brushes.Black,
                Stroke = Brushes.WhiteSmoke,
                StrokeThickness = .5,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Width = 15,
                Height = 15,
                Stretch = Stretch.Fill
            };

            // Same shape with fill and stroke swapped, aligned bottom-right. Stacked in a 30-wide
            // panel, the two shapes are scaled to the toolbar size by the Viewbox.
            var path2 = new Path
            {
                Data = diamondGeometry,
                Fill = Brushes.WhiteSmoke,
                Stroke = Brushes.Black,
                StrokeThickness = .5,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                Width = 15,
                Height = 15,
                Stretch = Stretch.Fill
            };

            var diamonds = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Width = 30
            };
            diamonds.Children.Add(path);
            diamonds.Children.Add(path2);

            var icon = new Viewbox
            {
                Child = diamonds,
                Margin = new System.Windows.Thickness(5),
            };

            _iconVisual = icon;
        }        

        public void Dispose()
        {
        }

        public void OnNewFrame(ImageFrame frame)
        {
            
            int minIndex = frame.MetaData.MinIndex;
            int maxIndex = frame.MetaData.MaxIndex;

            //offset into the image.
            SharpDX.Point min = new SharpDX.Point();
            // Row-major indexing with integer division. For example, with FrameWidth 320 and index
            // 1000, Y = 3 and X = 1000 − 960 = 40. A FrameWidth of 0 throws DivideByZeroException.
            min.Y = minIndex / frame.MetaData.FrameWidth;
            min.X = minIndex - (min.Y * frame.MetaData.FrameWidth);

            SharpDX.Point max = new SharpDX.Point();
            max.Y = maxIndex / frame.MetaData.FrameWidth;
            max.X = maxIndex - (max.Y * frame.MetaData.FrameWidth);

            // A new MinMaxPoint is assigned on every frame, whether or not the layer is currently
            // visible.
            _minMaxLayer.MinMaxPoints = new MinMaxPoint(min, max);
        }
    }
}

/*
 * Provides a toolbar-only plugin that asks the host to show a device's video full screen. It has
 * no overlay content location and ignores frames. Checking the icon raises FullScreenButtonClick,
 * which carries the device name given at construction. The constructor stores that name and then
 * calls InitializePluginContent, which builds the icon from resources looked up through a new
 * UserControl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DalneTec.Common.Imaging;
using DalneTec.UI.Wpf.Interfaces;
using DalneTec.UI.Wpf.VideoDisplay.Events;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    internal sealed class FullScreenViewPlugin : IVideoDisplayPlugin
    {
        private Visual _iconVisual;

        public event EventHandler<FullScreenButtonClickEventArgs> FullScreenButtonClick;
        private Control _content;
        private readonly string _deviceName;

        public bool IsIconVisible { get; set; } = true;
        public bool IsIconEnabled { get; set; } = true;


        /// <summary>
        /// Basic mode only disables the icon. IsIconVisible stays true, so the button is still
        /// shown, just greyed out.
        /// </summary>
        public FullScreenViewPlugin(string deviceName, bool isBasicMode = false)
        {
            _deviceName = deviceName;

            if (isBasicMode)
            {
                IsIconEnabled = false;
            }

            InitializePluginContent();
        }

        public Visual ToolbarIcon => _iconVisual;

        public string IconToolTip => Resources.StringResources.ShowFullScreen;

        public PluginContentLocation ContentLocation => PluginContentLocation.None;

        public Control PluginContent => _content;

        private bool _isIconChecked = false;
        public bool IsIconChecked
        {
            get => _isIconChecked;
            set
            {
                _isIconChecked = value;
                // The event is raised only on a transition to true. Setting false just records the
                // state. Setting true again raises the event again, because there is no check
                // against the previous value.
                if (_isIconChecked)
                {
                    FullScreenButtonClick?.Invoke(this, new FullScreenButtonClickEventArgs(_deviceName));
                }
            }
        }

        public IVideoDisplayPluginHost PluginHost { get; set; }

        public void Dispose()
        {
        }

        public void OnNewFrame(ImageFrame frame)
        {
            //Nothing to do
        }

        void InitializePluginContent()
        {
            // This UserControl serves as the resource-lookup anchor for FindResource. Each 'as'
            // cast yields null if a resource exists under that key but has a different type.
            _content = new UserControl();

            var contentIcon = new Viewbox()
            {
                Child = new TextBlock()
                {
                    Style = _content.FindResource("PathMenuTextBlockGlyphStyle") as Style,
                    Text = _content.FindResource("GlyphFullScreen") as string,
                    Foreground = _content.FindResource("GrayClr") as SolidColorBrush
                },
                Margin = new Thickness(5)
            };            
            _iconVisual = contentIcon;
        }
    }
}

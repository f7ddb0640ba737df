using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Interfaces;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    /// <summary>
    /// Toolbar plugin showing the camera's detector alarm and NUC inhibit state, which the display
    /// takes from the device's tags; it draws nothing over the video and is hidden in playback.
    /// </summary>
    internal sealed class CameraControlPlugin : IVideoDisplayPlugin
    {
        private readonly TextBlock _icon;
        private AlarmStatus _detectorAlarmStatus;

        public CameraControlPlugin(VideoDisplayControlSettingsBase displaySettings, SettingsBase settingsBase, bool isPlayback)
        {
            IsIconVisible = !isPlayback;
            _icon = new TextBlock { Text = StringResources.Camera, Margin = new Thickness(5) };
        }

        public Visual ToolbarIcon => _icon;

        public string IconToolTip => IsNucInhibited ? StringResources.VideoControl_NUCInhibit : StringResources.Camera;

        public PluginContentLocation ContentLocation => PluginContentLocation.None;

        public Control PluginContent => null;

        public bool IsIconChecked { get; set; }

        public bool IsIconVisible { get; set; }

        public bool IsIconEnabled { get; set; } = true;

        public IVideoDisplayPluginHost PluginHost { get; set; }

        public bool IsNucInhibited { get; private set; }

        /// <summary>
        /// Any detector alarm state other than Normal shows the icon in red.
        /// </summary>
        public AlarmStatus DetectorAlarmStatus
        {
            get => _detectorAlarmStatus;
            set
            {
                _detectorAlarmStatus = value;
                _icon.Dispatcher.BeginInvoke(() => _icon.Foreground = value == AlarmStatus.Normal ? SystemColors.ControlTextBrush : Brushes.Red);
            }
        }

        public void UpdateNUCInhibitFromTag(bool nucInhibit)
        {
            IsNucInhibited = nucInhibit;
        }

        public void OnNewFrame(ImageFrame frame)
        {
        }

        public void Dispose()
        {
        }
    }
}

using System;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.Views.AssetMonitor;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    /// <summary>
    /// One camera tile of the asset monitor: the video display control of a device's view.
    /// </summary>
    public class AssetMonitorCameraView : BindableBase, IDisposable
    {
        private bool _isMaximized;

        public AssetMonitorCameraView(ViewConfiguration config)
        {
            CameraName = config.DeviceName;
            Content = new AssetMonitorVideoDisplayControl(config);
        }

        public string CameraName { get; }

        public AssetMonitorVideoDisplayControl Content { get; }

        public bool IsMaximized
        {
            get => _isMaximized;

            set
            {
                _isMaximized = value;
                RaisePropertyChanged();
            }
        }

        public void Dispose()
        {
            Content.Dispose();
        }
    }
}

/*
 * Hosts the analysis grid for the device and view named in its ViewConfiguration, creating an
 * AnalysisGridControlVM as its DataContext and disposing it once when the view is disposed.
 */
using System;
using System.Windows.Controls;
using DalneTec.Common;
using DalneTec.Common.Settings;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    public partial class AnalysisGridControlView : UserControl, IDisposable, IConfigurableView
    {
        private bool _disposed;
        private AnalysisGridControlVM _roiAnalysisControlVM;

        public AnalysisGridControlView(ViewConfiguration viewConfig)
        {
            ViewConfiguration = viewConfig;
            InitializeComponent();
            _roiAnalysisControlVM = new AnalysisGridControlVM(ViewConfiguration.DeviceName, ViewConfiguration.ViewId);
            DataContext = _roiAnalysisControlVM;
        }

        public ViewConfiguration ViewConfiguration { get; set; }


        //  Clean up.
        public void Dispose()
        {
            // Repeat calls do nothing; the view model reference is cleared after disposal.
            if (_disposed) return;
            _disposed = true;
            _roiAnalysisControlVM?.Dispose();
            _roiAnalysisControlVM = null;
        }

        /// <summary>
        /// Nothing is done here; the view model saves its column settings in its own Dispose.
        /// </summary>
        public void UpdateControlSetting()
        {
            // Do nothing
        }
    }
}

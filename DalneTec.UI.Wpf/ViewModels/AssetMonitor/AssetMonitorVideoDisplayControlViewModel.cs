/*
 * Adapts the base video display view model for asset monitoring. Construction turns on high/low
 * marks, hides the isotherm panel and resolves the shared AcquisitionMonitor. Each video frame
 * first pushes a snapshot of the current display settings to that monitor and then continues
 * through the base class. Initialise keeps min/max shown on every ROI and applies it again
 * whenever the ROI configuration reports a change, until Dispose unsubscribes. A "FrameMax" tag
 * for this device becomes a formatted temperature string in FrameMax.
 */
using System;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.AssetMonitor;
using DalneTec.Processors.Applications.AssetMonitor;
using DalneTec.Tags;
using DalneTec.UI.Wpf.Converters;
using CommonServiceLocator;
using FrameDisplay = DalneTec.Common.Settings.AssetMonitor.FrameDisplay;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public class AssetMonitorVideoDisplayControlViewModel : VideoDisplayControlViewModel, IObserver<Tag>
    {
        private bool _isMaximized;
        private string _frameMax;
        /// <summary>
        /// Resolved once through the service locator; it receives this view's display settings on
        /// every frame.
        /// </summary>
        private readonly AcquisitionMonitor _monitor;

        public AssetMonitorVideoDisplayControlViewModel(string deviceName, string viewId) :
            base(deviceName, viewId)
        {
            _displaySettings.ShowHighLowMarks = true;
            PaletteViewModel.HideIsothermPanel = true;

            _monitor = ServiceLocator.Current.GetInstance<AcquisitionMonitor>();
        }

        public string FrameMax
        {
            get { return _frameMax; }
            set
            {
                _frameMax = value;
                RaisePropertyChanged("FrameMax");
            }
        }

        public bool IsMaximized
        {
            get { return _isMaximized; }
            set
            {
                _isMaximized = value;

                // Leaving the maximized state closes the ROI, palette, zoom and analysis panels;
                // setting it to true leaves them as they were.
                if (!_isMaximized)
                {
                    ShowRoiPanel = false;
                    ShowPalettePanel = false;
                    ShowZoomPanel = false;
                    ShowAnalysis = false;
                }

                RaisePropertyChanged("IsMaximized");
            }
        }

        /// <summary>
        /// Must run once RoiConfiguration is set; each call adds another subscription to its change
        /// event.
        /// </summary>
        public void Initialise()
        {
            foreach (RegionOfInterest roi in RoiConfiguration.Rois)
            {
                roi.ShowRoiMinMax = true;
            }

            RoiConfiguration.RoiConfigurationChanged += OnRoiConfigurationChanged;
        }

        public override void OnVideoUpdate(string serverName, ImageFrame frame)
        {
            // This runs before the base call, so the monitor holds the display state in effect for
            // this frame under the given server name.
            _monitor.UpdateFrameDisplay(serverName, GetFrameDisplaySettings());

            base.OnVideoUpdate(serverName, frame);
        }

        private FrameDisplay GetFrameDisplaySettings()
        {
            return new FrameDisplay(
                _displaySettings.ImageRotation,
                _displaySettings.ImageTransformX, _displaySettings.ImageTransformY,
                _displaySettings.IsXFlipped, _displaySettings.IsYFlipped,
                _displaySettings.ZoomValue,
                _displaySettings.ZoomX, _displaySettings.ZoomY,
                _displaySettings.ZoomWidth, _displaySettings.ZoomHeight,
                _displaySettings.PaletteSettings.SelectedPalette,
                _displaySettings.PaletteSettings.PaletteRangeMin,
                _displaySettings.PaletteSettings.PaletteRangeMax,
                _displaySettings.PaletteSettings.IsPaletteInverted);
        }

        private void OnRoiConfigurationChanged(object sender, RoiConfigurationChangedEventArgs e)
        {
            // The handler is detached while the flags are set and reattached afterwards, so if
            // setting ShowRoiMinMax raises RoiConfigurationChanged, the handler does not re-enter
            // itself.
            RoiConfiguration.RoiConfigurationChanged -= OnRoiConfigurationChanged;

            foreach (RegionOfInterest roi in RoiConfiguration.Rois)
            {
                roi.ShowRoiMinMax = true;
            }

            RoiConfiguration.RoiConfigurationChanged += OnRoiConfigurationChanged;
        }

        public void OnNext(Tag tag)
        {
            // Only this device's FrameMax tag is formatted, as a temperature with the "G15"
            // format; every tag, this one included, still goes to the base class.
            if (DeviceName == tag.Id.DeviceName && tag.Id.TagName == "FrameMax")
            {
                FrameMax = MetricToDisplayUnitConverter.ConvertMetric(
                    tag.GetValue<double>(), true, DisplayDataType.Temperature, null, null, "G15");
            }

            base.OnNext(tag);
        }

        public override void Dispose()
        {
            if (RoiConfiguration != null)
            {
                RoiConfiguration.RoiConfigurationChanged -= OnRoiConfigurationChanged;
            }

            base.Dispose();
        }
    }
}

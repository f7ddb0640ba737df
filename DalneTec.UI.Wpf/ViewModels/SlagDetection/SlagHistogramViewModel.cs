/*
 * Shows a histogram of apparent temperature for slag detection results, with two cursor ranges
 * that mark the steel and slag bands. The constructor reads the slag settings for live or playback
 * use and draws the ranges from them. It also subscribes to setting changes so the ranges follow
 * later edits, and Dispose removes that subscription. Frames reach the histogram through
 * UpdateResults, which also keeps the selected region and the temperature correction in step with
 * the latest results.
 */
using DalneTec.Common.Settings.SlagDetection;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;
using DalneTec.Devices.Api;
using DalneTec.Processors.Applications.SlagDetection;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Views.SlagDetection;

namespace DalneTec.UI.Wpf.ViewModels.SlagDetection
{
    public sealed class SlagHistogramViewModel : HistogramViewModel, ISlagResultsViewModel
    {
        /// <summary>
        /// Live or playback settings key, fixed at construction; setting-change events for any
        /// other key are ignored.
        /// </summary>
        private string _settingsName;
        private SlagSettings _slagSettings;
        /// <summary>
        /// Stays null until the device lookup, SetTemperatureCorrection or the first results supply
        /// a correction.
        /// </summary>
        private TemperatureCorrection _correction;

        protected override bool UsesVideoServerDataSource
        {
            get { return false; }
        }

        public SlagHistogramViewModel(string viewId, string viewName, bool isPlaybackView = false)
            : base(viewId, viewName)
        {
            _settingsName = isPlaybackView
                ? SlagSettings.PlaybackSettingsName
                : SlagSettings.SettingsName;
            
            // Settings are parsed before UpdateHistogramSettings below, which reads their range
            // bounds and colours.
            _slagSettings = SlagSettings.FromString(ru.ApplicationSettings.GetSetting(_settingsName).Value);

            ShowAnotherAxis = true;
            ShowSettings = false;

            DeviceService deviceService = CommonServiceLocator.ServiceLocator.Current.GetInstance<DeviceService>();
            // Looking up a correction needs both the service and a selected server; otherwise it
            // is left for UpdateResults to fill.
            if (deviceService != null && SelectedServer != null)
            {
                _correction = deviceService.GetTemperatureCorrection(SelectedServer.Name);
            }

            UpdateHistogramSettings();

            ru.ApplicationSettings.SettingChanged += ApplicationSettings_SettingChanged;
            ShowDataSource = false;
        }

        public string AxisTitle
        {
            get { return StringResources.Histogram_Apparent_Temperature; }
        }

        public SlagSettings SlagSettingsObj
        {
            get { return _slagSettings; }
        }

        public TemperatureCorrection Correction
        {
            get { return _correction; }
        }

        public void SetTemperatureCorrection(TemperatureCorrection temperatureCorrection)
        {
            _correction = temperatureCorrection;
            RaisePropertyChanged(nameof(Correction));
        }

        public override void Dispose()
        {
            // Detaching the handler stops the settings store from holding this instance and
            // calling it after disposal.
            ru.ApplicationSettings.SettingChanged -= ApplicationSettings_SettingChanged;

            base.Dispose();
        }

        /// <summary>
        /// Left empty because frames come in through UpdateResults rather than a video receiver.
        /// </summary>
        protected override void SetVideoReceiver()
        {
        }

        private void ApplicationSettings_SettingChanged(object sender, Common.SettingChangedEventArgs e)
        {
            // Only changes to this view's own settings key trigger a reload and a redraw of the
            // ranges.
            if (e.SettingName == _settingsName)
            {
                _slagSettings = SlagSettings.FromString(ru.ApplicationSettings.GetSetting(_settingsName).Value);
                UpdateHistogramSettings();
            }
        }

        /// <summary>
        /// Rebuilds both cursor ranges from the current settings. The slag range start closes the
        /// steel range and opens the slag range. With steel start 1200, slag start 1500 and slag
        /// end 1800, the steel cursor spans 1200 to 1500 and the slag cursor spans 1500 to 1800.
        /// </summary>
        private void UpdateHistogramSettings()
        {
            _histogramDisplaySettings.IsShowRangesEnabled = false;
            _histogramDisplaySettings.ShowCursor = true;
            _histogramDisplaySettings.FirstRangeLabel = StringResources.SlagHistogramSettings_SteelRange;
            _histogramDisplaySettings.ShowFirstCursor = true;
            int steelTempRangeStart = _slagSettings.DetectionSettings.ApparentSteelTempRangeStart;
            int slagTempRangeStart = _slagSettings.DetectionSettings.ApparentSlagTempRangeStart;
            _histogramDisplaySettings.CursorMin[0] = steelTempRangeStart;
            _histogramDisplaySettings.CursorMax[0] = slagTempRangeStart;
            _histogramDisplaySettings.MarkerColor[0] = _slagSettings.DisplaySettings.SteelColor;
            _histogramDisplaySettings.SecondRangeLabel = StringResources.SlagHistogramSettings_SlagRange;
            _histogramDisplaySettings.ShowSecondCursor = true;
            _histogramDisplaySettings.CursorMin[1] = slagTempRangeStart;
            _histogramDisplaySettings.CursorMax[1] = _slagSettings.DetectionSettings.ApparentSlagTempRangeEnd;
            _histogramDisplaySettings.MarkerColor[1] = _slagSettings.DisplaySettings.SlagColor;
            // The cursor arrays are changed in place, so change notifications are raised by name
            // to make the bindings re-read them.
            RaisePropertyChanged(nameof(CursorMin));
            RaisePropertyChanged(nameof(CursorMax));
            RaisePropertyChanged(nameof(MarkerColor));
        }

        public void UpdateResults(SlagResults results)
        {
            if (results.DetectionRegion != null)
            {
                // A new selection is built only when the region differs, so repeated results for
                // the same region keep the current selection.
                if (SelectedRoi == null || SelectedRoi.RegionOfInterest != results.DetectionRegion)
                {
                    SelectedRoi = new RoiSelection(results.DetectionRegion);
                    _activeRoi = results.DetectionRegion;
                }
            }

            // A correction already set from the device or SetTemperatureCorrection takes
            // precedence; results only fill an empty one.
            if (_correction == null)
            {
                _correction = results.TemperatureCorrection;
                RaisePropertyChanged(nameof(Correction));
            }

            StartHistogramUpdate(results.DetectionFrame);
        }
    }
}

/*
 * Coordinates the child view models of a slag-detection overview screen. Each public Initialize
 * method keeps the DataContext view model of a view control and loads default settings into it
 * only when the display settings hold no saved entry for that control's ViewId. Results from the
 * slag processor's NewResultsAvailable event go to the live gauges, progress bar and histogram,
 * and the alarm flag and total percentages are copied into properties. Play or pause changes from
 * either video view model are marshalled onto the UI dispatcher to drive the live trend, and on a
 * live device a pause raises OnTapEnd. The overview's own layout strings are saved under the view
 * id in Dispose, before handlers are detached and children disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Processors.Applications.SlagDetection;
using DalneTec.UI.Wpf.Resources;
using System.Windows.Media;
using DalneTec.Common.Settings.SlagDetection;
using DalneTec.UI.Wpf.Views.SlagDetection;
using DalneTec.UI.Wpf.Views;
using DalneTec.Devices.Api;
using System.Windows;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;

namespace DalneTec.UI.Wpf.ViewModels.SlagDetection
{
    /// <summary>
    /// Holds both live and playback child view models. Only the live ones named in the result
    /// handler receive processor results. The playback ones are stored here and configured only
    /// where an Initialize method exists for them.
    /// </summary>
    public class SlagOverviewControlViewModel : MessageViewModel
    {
        #region Fields
        private SlagVideoDisplayControlViewModel _slagVideoControlViewModel;
        private SlagPlayBackVideoControlViewModel _slagVideoPlaybackControlViewModel;
        private TrendControlViewModel _slagTrendControlViewModel;
        private TrendControlViewModel _slagTrendControlViewModelPlayback;
        private SimpleValueControlViewModel _simpleValueViewModelTotalSlagPercent;
        private SimpleValueControlViewModel _simpleValueViewModelTotalSteelPercent;
        private SimpleValueControlViewModel _simpleValueViewModelTotalSlagPercentPlayback;
        private SimpleValueControlViewModel _simpleValueViewModelTotalSteelPercentPlayback;
        private SimpleValueControlViewModel _simpleValueViewModelTapTemperature;
        private SimpleValueControlViewModel _simpleValueViewModelTapTemperaturePlayback;
        private SimpleValueControlViewModel _simpleValueViewModelTapNumber;
        private SimpleValueControlViewModel _simpleValueViewModelSteelTemperature;
        private SlagLiveGridViewControlViewModel _userDataGridViewModel;
        /// <summary>
        /// Live gauges fed by the result handler. The playback gauges below are configured and
        /// disposed, but this class never passes results to them.
        /// </summary>
        private SlagGaugeControlViewModel _gaugeControlViewModelSlagPercent;
        private SlagGaugeControlViewModel _gaugeControlViewModelSteelPercent;
        private SlagGaugeControlViewModel _gaugeControlViewModelSlagPercentPlayback;
        private SlagGaugeControlViewModel _gaugeControlViewModelSteelPercentPlayback;
        private SlagHistogramViewModel _histogramControlViewModelSteelSlag;
        private SlagHistogramViewModel _histogramControlViewModelSteelSlagPlayback;
        /// <summary>
        /// Key under which this overview's own settings are read in the constructor and written
        /// back by SaveDisplaySettings and UpdateControlSetting.
        /// </summary>
        private readonly string _viewId;
        /// <summary>
        /// The reference is readonly, but the contents change: the two layout properties write into
        /// this object, and its AsString form is what gets saved.
        /// </summary>
        private readonly DisplaySettings.SlagOverviewControlSettings _slagOverviewSettings;
        private readonly string _deviceName;
        private readonly SlagSettings _slagSettings;
        /// <summary>
        /// Last correction handed to the live histogram. The result handler compares it by
        /// reference, so only a new object triggers an update, not an edited one.
        /// </summary>
        private DalneTec.Common.TemperatureProcessing.TemperatureCorrections.TemperatureCorrection _temperatureCorrection;
        private readonly SlagDetectionTagConfiguration _slagTagIds;
        private readonly SlagDetectionProcessorNew _slagProcessor;
        /// <summary>
        /// True for every device name except the exact, case-sensitive string SDSPlayer. It gates
        /// the trend timer and tap-end handling in the play/pause handler.
        /// </summary>
        private readonly bool _isLiveDevice;
        private readonly VideoService _videoService;
        private ViewConfiguration _viewConfiguration;
        private SlagProgressBarControlViewModel _slagProgressBarControlviewModel;
        private SlagProgressBarControlViewModel _slagProgressBarControlViewModelForPlayback;
        private bool _alarmStatus;
        #endregion
        /// <summary>
        /// Raised from TapEnded. The play/pause handler calls TapEnded on a live device when the
        /// status turns false, and other callers may also call it directly.
        /// </summary>
        public event EventHandler OnTapEnd;
        #region Constructor
        /// <summary>
        /// Order matters here. ViewConfiguration must be set before its DeviceName is read. The
        /// processor event is subscribed last, so the handler cannot run before the settings and
        /// tag configuration fields are filled.
        /// </summary>
        public SlagOverviewControlViewModel(ViewConfiguration viewConfiguration, SlagDetectionProcessorNew slagProcessor)
        {
            // Resolved from the global service locator. It is used later to look up the video
            // server for the histogram by device name.
            _videoService = CommonServiceLocator.ServiceLocator.Current.GetInstance<VideoService>();
            ViewConfiguration = viewConfiguration;
            _viewId = viewConfiguration.ViewId;

            // Load application settings.
            _slagSettings = SlagSettings.FromString(ru.ApplicationSettings.GetSetting(SlagSettings.SettingsName).Value);

            _deviceName = ViewConfiguration.DeviceName;
            _isLiveDevice = _deviceName != "SDSPlayer";
            _slagProcessor = slagProcessor;
            // Every default tag id used by the Initialize helpers is looked up in this
            // configuration by SlagDetectionTagId.
            _slagTagIds = _slagProcessor.TagConfiguration;


            // Parses the saved overview settings for _viewId, which hold the live and playback
            // layout strings exposed as properties below.
            _slagOverviewSettings = DisplaySettings.SlagOverviewControlSettings.FromString(ru.DisplaySettings.GetControlSetting(_viewId).Value);


            // Removed again in Dispose. Until then the processor keeps this object reachable
            // through the handler delegate.
            _slagProcessor.NewResultsAvailable += SlagProcessor_NewResultsAvailable;
        }
        #endregion
        #region Properties
        public ViewConfiguration ViewConfiguration
        {
            get { return _viewConfiguration; }
            set
            {
                _viewConfiguration = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Live trend. The play/pause handler sets its IsPlaying flag and, on a live device, starts
        /// or stops its timer.
        /// </summary>
        public TrendControlViewModel SlagTrendControlViewModel
        {
            get
            { return _slagTrendControlViewModel; }
            set
            {
                _slagTrendControlViewModel = value;
                RaisePropertyChanged();
            }
        }

        public TrendControlViewModel SlagTrendControlViewModelPlayback
        {
            get { return _slagTrendControlViewModelPlayback; }
            set
            {
                _slagTrendControlViewModelPlayback = value;
                RaisePropertyChanged();
            }
        }

        public SlagVideoDisplayControlViewModel SlagVideoControlViewModel
        {
            get
            { return _slagVideoControlViewModel; }
            set
            {
                _slagVideoControlViewModel = value;
                RaisePropertyChanged();
            }
        }

        public SlagPlayBackVideoControlViewModel SlagVideoPlaybackControlViewModel
        {
            get
            { return _slagVideoPlaybackControlViewModel; }
            set
            {
                _slagVideoPlaybackControlViewModel = value;
                RaisePropertyChanged();
            }
        }
        public SimpleValueControlViewModel SimpleValueViewModelTotalSlagPercent
        {
            get
            {
                return _simpleValueViewModelTotalSlagPercent;
            }
            set
            {
                _simpleValueViewModelTotalSlagPercent = value;
                RaisePropertyChanged();
            }
        }

        public SimpleValueControlViewModel SimpleValueViewModelTotalSlagPercentPlayback
        {
            get { return _simpleValueViewModelTotalSlagPercentPlayback; }
            set { _simpleValueViewModelTotalSlagPercentPlayback = value; RaisePropertyChanged(); }
        }

        public SimpleValueControlViewModel SimpleValueViewModelTotalSteelPercent
        {
            get
            {
                return _simpleValueViewModelTotalSteelPercent;
            }
            set
            {
                _simpleValueViewModelTotalSteelPercent = value;
                RaisePropertyChanged();
            }
        }

        public SimpleValueControlViewModel SimpleValueViewModelTapTemperature
        {
            get
            {
                return _simpleValueViewModelTapTemperature;
            }
            set
            {
                _simpleValueViewModelTapTemperature = value;
                RaisePropertyChanged();
            }
        }

        public SimpleValueControlViewModel SimpleValueViewModelSteelTemperature
        {
            get
            {
                return _simpleValueViewModelSteelTemperature;
            }
            set
            {
                _simpleValueViewModelSteelTemperature = value;
                RaisePropertyChanged();
            }
        }

        public SlagLiveGridViewControlViewModel UserDataGridViewModel
        {
            get
            {
                return _userDataGridViewModel;
            }
            set
            {
                _userDataGridViewModel = value;
                RaisePropertyChanged();
            }
        }

        public SimpleValueControlViewModel SimpleValueViewModelTapNumber
        {
            get
            {
                return _simpleValueViewModelTapNumber;
            }
            set
            {
                _simpleValueViewModelTapNumber = value;
                RaisePropertyChanged();
            }
        }

        public SimpleValueControlViewModel SimpleValueViewModelTotalSteelPercentPlayback
        {
            get { return _simpleValueViewModelTotalSteelPercentPlayback; }
            set { _simpleValueViewModelTotalSteelPercentPlayback = value; RaisePropertyChanged(); }
        }

        public SlagGaugeControlViewModel GaugeControlViewModelSlagPercent
        {
            get
            {
                return _gaugeControlViewModelSlagPercent;
            }
            set
            {
                _gaugeControlViewModelSlagPercent = value;
                RaisePropertyChanged();
            }
        }

        public SlagGaugeControlViewModel GaugeControlViewModelSlagPercentPlayback
        {
            get
            {
                return _gaugeControlViewModelSlagPercentPlayback;
            }
            set
            {
                _gaugeControlViewModelSlagPercentPlayback = value;
                RaisePropertyChanged();
            }
        }

        public SlagGaugeControlViewModel GaugeControlViewModelSteelPercent
        {
            get
            {
                return _gaugeControlViewModelSteelPercent;
            }
            set
            {
                _gaugeControlViewModelSteelPercent = value;
                RaisePropertyChanged();
            }
        }

        public SlagGaugeControlViewModel GaugeControlViewModelSteelPercentPlayback
        {
            get
            {
                return _gaugeControlViewModelSteelPercentPlayback;
            }
            set
            {
                _gaugeControlViewModelSteelPercentPlayback = value;
                RaisePropertyChanged();
            }
        }
        public SlagHistogramViewModel HistogramControlViewModelSteelSlag
        {
            get
            {
                return _histogramControlViewModelSteelSlag;
            }
            set
            {
                _histogramControlViewModelSteelSlag = value;
                RaisePropertyChanged();
            }
        }

        public SlagHistogramViewModel HistogramControlViewModelSteelSlagPlayback
        {
            get
            {
                return _histogramControlViewModelSteelSlagPlayback;
            }
            set
            {
                _histogramControlViewModelSteelSlagPlayback = value;
                RaisePropertyChanged();
            }
        }


        public SimpleValueControlViewModel SimpleValueViewModelTapTemperaturePlayback
        {
            get
            {
                return _simpleValueViewModelTapTemperaturePlayback;
            }
            set
            {
                _simpleValueViewModelTapTemperaturePlayback = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Writes straight into the settings object. The new layout reaches the display settings
        /// only when SaveDisplaySettings or UpdateControlSetting serializes that object.
        /// </summary>
        public string LiveLayoutConfiguration
        {
            get
            {
                return _slagOverviewSettings.LiveLayoutConfiguration;
            }
            set
            {
                _slagOverviewSettings.LiveLayoutConfiguration = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Same path as LiveLayoutConfiguration, applied to the playback layout string.
        /// </summary>
        public string PlaybackLayoutConfiguration
        {
            get
            {
                return _slagOverviewSettings.PlaybackLayoutConfiguration;
            }
            set
            {
                _slagOverviewSettings.PlaybackLayoutConfiguration = value;
                RaisePropertyChanged();
            }
        }

        public SlagProgressBarControlViewModel SlagProgressBarControlViewModel
        {
            get { return _slagProgressBarControlviewModel; }
            set
            {
                _slagProgressBarControlviewModel = value;
                RaisePropertyChanged();
            }
        }

        public SlagProgressBarControlViewModel SlagProgressBarControlViewModelForPlayback
        {
            get { return _slagProgressBarControlViewModelForPlayback; }
            set
            {
                _slagProgressBarControlViewModelForPlayback = value;
                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// Set from each processor result. The setter does not compare values, so it raises change
        /// notification every time, even when the value is unchanged.
        /// </summary>
        public bool AlarmStatus
        {
            get { return _alarmStatus; }
            set
            {
                _alarmStatus = value;
                RaisePropertyChanged();

            }
        }
        /// <summary>
        /// Plain auto-properties without change notification. They hold the totals from the most
        /// recent processor result and stay at zero until the first one arrives.
        /// </summary>
        public double TotalSteel { get; set; }
        public double TotalSlag { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Same update as SaveDisplaySettings, but skipped when there are no settings, and
        /// without reassigning DisplaySettings.
        /// </summary>
        internal void UpdateControlSetting()
        {
            // The null-conditional guards only ru itself; when ru is null, nothing is written.
            ru?.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewId, _slagOverviewSettings.AsString()));
        }

        /// <summary>
        /// Serializes the overview settings and replaces the entry stored under _viewId. Dispose
        /// calls this first, so layout edits made through the properties are kept.
        /// </summary>
        private void SaveDisplaySettings()
        {
            ru.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewId, _slagOverviewSettings.AsString()));
            // Hands the same, now updated, object back to DisplaySettings so that whatever its
            // assignment does runs again. UpdateControlSetting leaves out this step.
            ru.DisplaySettings = ru.DisplaySettings;
        }

        /// <summary>
        /// Runs on whatever thread raises the processor event. It forwards one results object to
        /// four live child view models and then copies three values into properties.
        /// </summary>
        private void SlagProcessor_NewResultsAvailable(SlagDetectionProcessorNew processor, SlagResults results)
        {
            // Update the temperature corrections when changed.
            if (!ReferenceEquals(_temperatureCorrection, results.TemperatureCorrection))
            {
                _temperatureCorrection = results.TemperatureCorrection;
                UpdateTemperatureCorrections();
            }

            // send the results to the viewmodels
            (GaugeControlViewModelSlagPercent as ISlagResultsViewModel)?.UpdateResults(results);
            (GaugeControlViewModelSteelPercent as ISlagResultsViewModel)?.UpdateResults(results);
            (SlagProgressBarControlViewModel as ISlagResultsViewModel)?.UpdateResults(results);
            (HistogramControlViewModelSteelSlag as ISlagResultsViewModel)?.UpdateResults(results);

            AlarmStatus = results.AlarmStatus;
            TotalSteel = results.TotalSteelPercentage;
            TotalSlag = results.TotalSlagPercentage;

        }

        /// <summary>
        /// Skips null, so a missing correction never clears the histogram's current one. It also
        /// does nothing until the live histogram has been initialized.
        /// </summary>
        private void UpdateTemperatureCorrections()
        {
            if (_temperatureCorrection != null)
            {
                HistogramControlViewModelSteelSlag?.SetTemperatureCorrection(_temperatureCorrection);
            }
        }
        /// <summary>
        /// Returns the slag percentage tag followed by the steel percentage tag as the default
        /// trend series, both read from the processor's tag configuration.
        /// </summary>
        internal List<TagId> CreateTrendControlTags(string deviceName)
        {
            return new List<TagId>
            {
                _slagTagIds[SlagDetectionTagId.SlagPercentage],
                _slagTagIds[SlagDetectionTagId.SteelPercentage]
            };
        }

        /// <summary>
        /// Requires the control's DataContext to be a SlagVideoDisplayControlViewModel. Otherwise
        /// the as-cast yields null and the subscription on the next line throws.
        /// </summary>
        public void InitializeLiveVideoControl(VideoDisplayControl viewConfig)
        {
            SlagVideoControlViewModel = viewConfig.DataContext as SlagVideoDisplayControlViewModel;
            // Shares the play/pause handler with the playback video view model; Dispose removes
            // both subscriptions.
            SlagVideoControlViewModel.PlayOrPauseChanged += SlagVideoControlViewModel_PlayOrPauseChanged;

            // if not delay is configured, make sure the temperature correction is accurate for the current frame.
            _temperatureCorrection = SlagVideoControlViewModel.GetTemperatureCorrection();
            // Unlike the result handler, this path assigns the correction even when it is null, in
            // which case the histogram keeps whatever it had.
            UpdateTemperatureCorrections();
        }

        /// <summary>
        /// When a recording finishes loading, DBRecordingListVM_PlaybackFileLoaded points the live
        /// histogram at the device's video server. The live histogram must therefore be initialized
        /// before a file loads.
        /// </summary>
        public void InitializeVideoPlaybackControl(VideoPlayBackControl viewConfig)
        {
            SlagVideoPlaybackControlViewModel = viewConfig.DataContext as SlagPlayBackVideoControlViewModel;
            SlagVideoPlaybackControlViewModel.PlayOrPauseChanged += SlagVideoControlViewModel_PlayOrPauseChanged;
            SlagVideoPlaybackControlViewModel.DBRecordingListVM.PlaybackFileLoaded += DBRecordingListVM_PlaybackFileLoaded;
        }

        /// <summary>
        /// Pattern shared by the Initialize methods below: keep the control's view model, then
        /// apply defaults only when the display settings hold no entry for that control's ViewId. A
        /// saved user configuration is never overwritten here.
        /// </summary>
        public void InitializeLiveTrendViewControl(TrendControl viewConfig)
        {
            SlagTrendControlViewModel = viewConfig.DataContext as TrendControlViewModel;

            if (!ru.DisplaySettings.ContainsControl(viewConfig.ViewConfiguration.ViewId))
            {
                var tagIds = CreateTrendControlTags(_deviceName);
                SlagTrendControlViewModel.SetTags(tagIds);
            }
        }

        /// <summary>
        /// A histogram without saved settings gets the video server for this overview's device; a
        /// saved one keeps its stored server.
        /// </summary>
        public void InitializeLiveHistogramControl(HistogramControl viewConfig)
        {
            HistogramControlViewModelSteelSlag = viewConfig.DataContext as SlagHistogramViewModel;
            if (!ru.DisplaySettings.ContainsControl(viewConfig.ViewConfiguration.ViewId))
            {
                HistogramControlViewModelSteelSlag.SelectedServer = _videoService.GetVideoServer(_deviceName);
            }
        }

        public void InitializeLiveSimpleSteelControl(SimpleValueControl viewConfig)
        {
            SimpleValueViewModelTotalSteelPercent = viewConfig.DataContext as SimpleValueControlViewModel;
            if (!ru.DisplaySettings.ContainsControl(viewConfig.ViewConfiguration.ViewId))
            {
                InitializeSimpleSteelControl(SimpleValueViewModelTotalSteelPercent);
            }
        }

        /// <summary>
        /// The inner call resolves to the internal overload because its argument is a
        /// SimpleValueControlViewModel rather than a SimpleValueControl. The steel temperature,
        /// user data grid and tap number pairs resolve the same way.
        /// </summary>
        public void InitializeTapTemperatureControl(SimpleValueControl viewConfig)
        {
            SimpleValueViewModelTapTemperature = viewConfig.DataContext as SimpleValueControlViewModel;
            if (!ru.DisplaySettings.ContainsControl(viewConfig.ViewConfiguration.ViewId))
            {
                InitializeTapTemperatureControl(SimpleValueViewModelTapTemperature);
            }
        }

        public void InitializeSteelTemperatureControl(SimpleValueControl viewConfig)
        {
            SimpleValueViewModelSteelTemperature = viewConfig.DataContext as SimpleValueControlViewModel;
            if (!ru.DisplaySettings.ContainsControl(viewConfig.ViewConfiguration.ViewId))
            {
                InitializeSteelTemperatureControl(SimpleValueViewModelSteelTemperature);
            }
        }

        public void InitializeUserDataGridControl(LiveGridViewControl viewConfig)
        {
            UserDataGridViewModel = viewConfig.DataContext as SlagLiveGridViewControlViewModel;

            if (!ru.DisplaySettings.ContainsControl(viewConfig.ViewConfiguration.ViewId))
            {
                InitializeUserDataGridControl(UserDataGridViewModel);
            }
        }

        /// <summary>
        /// Five user data tags in fixed order, 1 to 5. They are passed to the grid as its default
        /// selection in this order.
        /// </summary>
        internal List<TagId> CreateUserDataGridControlTags()
        {
            List<TagId> tagIds = new List<TagId>
            {
                _slagTagIds[SlagDetectionTagId.UserDataTag1],
                _slagTagIds[SlagDetectionTagId.UserDataTag2],
                _slagTagIds[SlagDetectionTagId.UserDataTag3],
                _slagTagIds[SlagDetectionTagId.UserDataTag4],
                _slagTagIds[SlagDetectionTagId.UserDataTag5]
            };

            return tagIds;
        }

        public void InitializeTapNumberControl(SimpleValueControl viewConfig)
        {
            SimpleValueViewModelTapNumber = viewConfig.DataContext as SimpleValueControlViewModel;
            if (!ru.DisplaySettings.ContainsControl(viewConfig.ViewConfiguration.ViewId))
            {
                InitializeTapNumberControl(SimpleValueViewModelTapNumber);
            }
        }

        public void InitializeLiveSimpleSlagControl(SimpleValueControl viewConfig)
        {
            SimpleValueViewModelTotalSlagPercent = viewConfig.DataContext as SimpleValueControlViewModel;
            if (!ru.DisplaySettings.ContainsControl(viewConfig.ViewConfiguration.ViewId))
            {
                InitializeSimpleSlagControl(SimpleValueViewModelTotalSlagPercent);
            }
        }

        /// <summary>
        /// The slag and steel gauges get different defaults. The steel gauge shows only a low
        /// alarm, and the slag gauge shows only a high alarm.
        /// </summary>
        public void InitializeLiveSteelGaugeControl(GaugeControl viewConfig)
        {
            GaugeControlViewModelSteelPercent = viewConfig.DataContext as SlagGaugeControlViewModel;
            if (!ru.DisplaySettings.ContainsControl(viewConfig.ViewConfiguration.ViewId))
            {
                InitializeSteelGauge(GaugeControlViewModelSteelPercent);
            }
        }

        public void InitializeLiveSlagGaugeControl(GaugeControl viewConfig)
        {
            GaugeControlViewModelSlagPercent = viewConfig.DataContext as SlagGaugeControlViewModel;
            if (!ru.DisplaySettings.ContainsControl(viewConfig.ViewConfiguration.ViewId))
            {
                InitializeSlagGauge(GaugeControlViewModelSlagPercent);
            }
        }

        /// <summary>
        /// The playback slag gauge reuses the live slag defaults, but it receives no processor
        /// results from this class.
        /// </summary>
        public void InitializePlaybackSlagGaugeControl(GaugeControl viewConfig)
        {
            GaugeControlViewModelSlagPercentPlayback = viewConfig.DataContext as SlagGaugeControlViewModel;
            if (!ru.DisplaySettings.ContainsControl(viewConfig.ViewConfiguration.ViewId))
            {
                InitializeSlagGauge(GaugeControlViewModelSlagPercentPlayback);
            }
        }
        /// <summary>
        /// Steel defaults use a 0 to 100 range with both upper thresholds at 100. The steel alarm
        /// threshold from application settings goes into MinMinUpperThreshold, and the low alarm is
        /// the only alarm shown. Example: with a steel threshold of 80, MinMinUpperThreshold is 80
        /// while both upper thresholds stay at 100.
        /// </summary>
        internal void InitializeSteelGauge(GaugeControlViewModel gaugeControlViewModel)
        {
            DisplaySettings.GaugeControlSettings gaugeControlSettings = new()
            {
                MaxRange = 100,
                TagId = _slagTagIds[SlagDetectionTagId.SteelPercentage],
                Title = StringResources.SlagDisplay_SteelPercentage,
                MaxUpperThreshold = (int)(100.0),
                NormalUpperThreshold = (int)(100.0),
                MinMinUpperThreshold = _slagSettings.DetectionSettings.AlarmThresholdForSteel,
                AlarmColor = new SolidColorBrush(_slagSettings.DisplaySettings.ThresholdIndicatorColor),
                ShowSetPoint = false,
                ShowHighestRecordedMarker = false,
                ShowLowestRecordedMarker = false,
                ShowHighAlarm = false,
                ShowHighWarning = false,
                ShowLowAlarm = true,
                ShowLowWarning = false,
                RoundDigits = 1,
                IsHighAlarmsEnabled = false,
                IsHighWarningEnabled = false,
                IsLowWarningEnabled = false
            };

            // a new config is created but the viewmodel updates it's own to match the inputs.
            gaugeControlViewModel.LoadGaugeSettings(gaugeControlSettings);
        }
        /// <summary>
        /// Slag defaults set MaxUpperThreshold to the slag alarm threshold cast to int; if the
        /// setting is fractional, the cast drops the fraction toward zero, so 12.7 becomes 12. Both
        /// lower thresholds are 0 and only the high alarm is shown.
        /// </summary>
        internal void InitializeSlagGauge(GaugeControlViewModel gaugeControlViewModel)
        {
            DisplaySettings.GaugeControlSettings gaugeControlSettings = new()
            {
                MaxRange = 100,

                TagId = _slagTagIds[SlagDetectionTagId.SlagPercentage],
                Title = StringResources.SlagDisplay_SlagPercentage,
                MaxUpperThreshold = (int)(_slagSettings.DetectionSettings.AlarmThresholdForSlag),

                MinUpperThreshold = (int)(0.0),
                MinMinUpperThreshold = (int)(0.0),
                AlarmColor = new SolidColorBrush(_slagSettings.DisplaySettings.ThresholdIndicatorColor),
                ShowSetPoint = false,
                ShowHighestRecordedMarker = false,
                ShowLowestRecordedMarker = false,
                ShowHighAlarm = true,
                ShowHighWarning = false,
                ShowLowAlarm = false,
                ShowLowWarning = false,
                RoundDigits = 1,
                IsLowAlarmsEnabled = false,
                IsHighWarningEnabled = false,
                IsLowWarningEnabled = false
            };

            // a new config is created but the viewmodel updates it's own to match the inputs.
            gaugeControlViewModel.LoadGaugeSettings(gaugeControlSettings);
        }

        /// <summary>
        /// The slag and steel totals share layout and one decimal place. They take their text
        /// colors from the slag and steel colors in the application display settings.
        /// </summary>
        internal void InitializeSimpleSlagControl(SimpleValueControlViewModel simpleValueControlViewModel)
        {
            DisplaySettings.SimpleValueControlSettings simpleValueControlSettings = new()
            {
                SelectedTagId = _slagTagIds[SlagDetectionTagId.TotalSlagPercentage],
                DisplayTitle = StringResources.SDS_TotalSlagPercent,
                ShowDisplayTitle = true,
                TextColor = new SolidColorBrush(_slagSettings.DisplaySettings.SlagColor),
                RoundDigits = 1
            };

            // a new config is created but the viewmodel updates it's own to match the inputs.
            simpleValueControlViewModel.LoadSettings(simpleValueControlSettings);
        }

        internal void InitializeSimpleSteelControl(SimpleValueControlViewModel simpleValueControlViewModel)
        {
            DisplaySettings.SimpleValueControlSettings simpleValueControlSettings = new()
            {
                SelectedTagId = _slagTagIds[SlagDetectionTagId.TotalSteelPercentage],
                DisplayTitle = StringResources.SDS_TotalSteelPercent,
                ShowDisplayTitle = true,
                TextColor = new SolidColorBrush(_slagSettings.DisplaySettings.SteelColor),
                RoundDigits = 1
            };

            // a new config is created but the viewmodel updates it's own to match the inputs.
            simpleValueControlViewModel.LoadSettings(simpleValueControlSettings);
        }

        /// <summary>
        /// The temperature and tap number controls take their brushes from application resources by
        /// key. The cast to Brush throws if a key holds a value that is not a brush.
        /// </summary>
        internal void InitializeTapTemperatureControl(SimpleValueControlViewModel simpleValueControlViewModel)
        {
            DisplaySettings.SimpleValueControlSettings simpleValueControlSettings = new()
            {
                SelectedTagId = _slagTagIds[SlagDetectionTagId.TapTemperature],
                DisplayTitle = StringResources.SDS_TapTemperature_Title,
                ShowDisplayTitle = true,
                TextColor = (Brush)Application.Current.Resources["MarkerBrush"],
                TextBackgroundColor = (Brush)Application.Current.Resources["SimpleValueWhiteSmokeBrush"],
                RoundDigits = 1
            };

            // a new config is created but the viewmodel updates it's own to match the inputs.
            simpleValueControlViewModel.LoadSettings(simpleValueControlSettings);

        }

        internal void InitializeSteelTemperatureControl(SimpleValueControlViewModel simpleValueControlViewModel)
        {
            DisplaySettings.SimpleValueControlSettings simpleValueControlSettings = new()
            {
                SelectedTagId = _slagTagIds[SlagDetectionTagId.SteelTemperature],
                DisplayTitle = StringResources.SDS_SteelTemperature_Title,
                ShowDisplayTitle = true,
                TextColor = (Brush)Application.Current.Resources["MarkerBrush"],
                TextBackgroundColor = (Brush)Application.Current.Resources["SimpleValueWhiteSmokeBrush"],
                RoundDigits = 1
            };

            // a new config is created but the viewmodel updates it's own to match the inputs.
            simpleValueControlViewModel.LoadSettings(simpleValueControlSettings);

        }

        /// <summary>
        /// Only the tag list is set. Every other grid setting keeps whatever a new
        /// LiveGridControlSettings holds.
        /// </summary>
        internal void InitializeUserDataGridControl(SlagLiveGridViewControlViewModel userDataGridControlViewModel)
        {
            var tagIds = CreateUserDataGridControlTags();

            DisplaySettings.LiveGridControlSettings liveGridControlSettings = new()
            {
                SelectedTagIds = tagIds
            };

            // a new config is created but the viewmodel updates it's own to match the inputs.
            userDataGridControlViewModel.LoadLiveGridSettings(liveGridControlSettings);

        }
        /// <summary>
        /// RoundDigits is 0, so the tap number shows without decimals, unlike the one decimal place
        /// of the other simple values.
        /// </summary>
        internal void InitializeTapNumberControl(SimpleValueControlViewModel simpleValueControlViewModel)
        {
            DisplaySettings.SimpleValueControlSettings simpleValueControlSettings = new()
            {
                SelectedTagId = _slagTagIds[SlagDetectionTagId.TapNumber],
                DisplayTitle = StringResources.SDS_TapNumberSimpleValue,
                ShowDisplayTitle = true,
                TextColor = (Brush)Application.Current.Resources["MarkerBrush"],
                TextBackgroundColor = (Brush)Application.Current.Resources["SimpleValueWhiteSmokeBrush"],
                RoundDigits = 0
            };

            // a new config is created but the viewmodel updates it's own to match the inputs.
            simpleValueControlViewModel.LoadSettings(simpleValueControlSettings);
        }

        /// <summary>
        /// Unlike the other Initialize methods, this one has no saved-settings check. The view
        /// model is stored in SlagProgressBarControlViewModel whatever isLive is, and that property
        /// is the one the result handler feeds.
        /// </summary>
        public void InitializeProgressBarControl(ProgressBarControl viewConfig, bool isLive)
        {
            SlagProgressBarControlViewModel = viewConfig.DataContext as SlagProgressBarControlViewModel;
            SlagProgressBarControlViewModel.IsLive = isLive;
        }

        #endregion
        /// <summary>
        /// Uses _deviceName from the view configuration, so the server lookup matches the device
        /// this overview was built for.
        /// </summary>
        internal void DBRecordingListVM_PlaybackFileLoaded(object sender, EventArgs e)
        {
            // if the video file has loaded, the server and device should be available to build the remote video url for histogram controls.
            HistogramControlViewModelSteelSlag.SelectedServer = _videoService.GetVideoServer(_deviceName);
        }
        /// <summary>
        /// Shared by the live and playback video view models, and tapStatus is copied into the
        /// trend's IsPlaying. Dispatcher.Invoke runs the body synchronously on the UI thread. If
        /// Application.Current is null, the whole body is skipped.
        /// </summary>
        internal void SlagVideoControlViewModel_PlayOrPauseChanged(bool tapStatus)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                try
                {
                    SlagTrendControlViewModel.DisplayManager.IsPlaying = tapStatus;

                    // On a playback device the trend only tracks IsPlaying: its timer is not
                    // started or stopped, and no tap end is raised.
                    if (_isLiveDevice)
                    {
                        SlagTrendControlViewModel.StartOrStopTimer(tapStatus);

                        // Example: a live device reporting false stops the trend timer and then
                        // raises OnTapEnd.
                        if (!tapStatus)
                        {
                            TapEnded();
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including an uninitialized trend view model, is logged here and
                    // not rethrown, so the code raising the event does not see it.
                    ErrorLogService.Error(GetType(), "Error in setting trend from overview", e);
                }
            });
        }

        public void TapEnded()
        {
            OnTapEnd?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Saves settings before anything is torn down. It then detaches the handlers this class
        /// added, so the processor and video view models stop calling into it. Finally it disposes
        /// the child view models it holds.
        /// </summary>
        public override void Dispose()
        {
            SaveDisplaySettings();

            // Checked for null because the video controls may never have been initialized.
            if (_slagVideoControlViewModel != null)
            {
                _slagVideoControlViewModel.PlayOrPauseChanged -= SlagVideoControlViewModel_PlayOrPauseChanged;
                _slagVideoControlViewModel.Dispose();
            }

            if (_slagProcessor != null)
            {
                _slagProcessor.NewResultsAvailable -= SlagProcessor_NewResultsAvailable;
            }

            if (_slagVideoPlaybackControlViewModel != null)
            {
                _slagVideoPlaybackControlViewModel.PlayOrPauseChanged -= SlagVideoControlViewModel_PlayOrPauseChanged;
                _slagVideoPlaybackControlViewModel.Dispose();
            }

            // Null-conditional disposal covers children whose Initialize method was never called.
            _slagTrendControlViewModel?.Dispose();
            _slagTrendControlViewModelPlayback?.Dispose();
            _simpleValueViewModelTotalSlagPercent?.Dispose();
            _simpleValueViewModelTotalSlagPercentPlayback?.Dispose();
            _simpleValueViewModelTotalSteelPercent?.Dispose();
            _simpleValueViewModelTotalSteelPercentPlayback?.Dispose();
            _gaugeControlViewModelSlagPercent?.Dispose();
            _gaugeControlViewModelSlagPercentPlayback?.Dispose();
            _gaugeControlViewModelSteelPercent?.Dispose();
            _gaugeControlViewModelSteelPercentPlayback?.Dispose();
            _histogramControlViewModelSteelSlag?.Dispose();
            _histogramControlViewModelSteelSlagPlayback?.Dispose();

            // Base disposal runs last, after every child listed above.
            base.Dispose();
        }
    }
}

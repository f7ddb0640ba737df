/*
 * Shows either the steel or the slag percentage from SlagResults on a gauge and derives the
 * gauge's alarm thresholds and colors from the slag settings. The data view type chooses both what
 * is shown and which stored setting is used, the live one or the playback one. Settings are read
 * from ru.ApplicationSettings at construction and again on every SettingChanged event, which
 * rebuilds thresholds, brushes and alarm directions. UpdateSettings maps gauge edits back to alarm
 * thresholds and stores them, and the alarm state comes from the last results passed to
 * UpdateResults.
 */
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings.SlagDetection;
using DalneTec.Processors.Applications.SlagDetection;
using DalneTec.Tags;
using DalneTec.UI.Wpf.Views.SlagDetection;

namespace DalneTec.UI.Wpf.ViewModels.SlagDetection
{
    public class SlagGaugeControlViewModel : GaugeControlViewModel, ISlagResultsViewModel
    {
        private SlagSettings _slagSettings;
        private string _settingsName;
        private DataViewType _dataViewType;
        private bool _alarm;

        /// <summary>
        /// UpdateViewByDataType must run first, because it chooses the setting name read on the
        /// next line. The constructor loads _slagSettings but does not apply thresholds or colors;
        /// the SettingChanged handler does that. Warning bands are switched off and the data source
        /// is locked.
        /// </summary>
        public SlagGaugeControlViewModel(string viewId, DataViewType dataViewType) : base(viewId)
        {
            _dataViewType = dataViewType;
            UpdateViewByDataType();
            _slagSettings = SlagSettings.FromString(ru.ApplicationSettings.GetSetting(_settingsName).Value);
            ru.ApplicationSettings.SettingChanged += ApplicationSettings_SettingChanged;
            _displaySettings.IsLowWarningEnabled = _displaySettings.IsHighWarningEnabled = false;
            AllowDataSourceChange = false;
            ShowWarningIndicator = false;
        }

        /// <summary>
        /// Reloads the settings on any setting change without checking which one changed. For steel
        /// views a slag alarm becomes a low alarm at 100 minus the slag threshold, and a steel
        /// alarm a high alarm at the steel threshold; slag views do the opposite. Default view
        /// types update only the alarm and warning colors.
        /// </summary>
        private void ApplicationSettings_SettingChanged(object sender, Common.SettingChangedEventArgs e)
        {
            _slagSettings = SlagSettings.FromString(ru.ApplicationSettings.GetSetting(_settingsName).Value);
            if (_dataViewType == DataViewType.LiveSteel || _dataViewType == DataViewType.PlaybackSteel)
            {
                TextColor = new System.Windows.Media.SolidColorBrush(_slagSettings.DisplaySettings.SteelColor);
                if (_slagSettings.DetectionSettings.IsSlagAlarm)
                {
                    ValidateAndUpdateMinMaxThreshold( _slagSettings.DetectionSettings.AlarmThresholdForSlag);
                    UpdateGaugeAlarms(false, true);
                }
                else
                {
                    ValidateAndUpdateMaxMinThreshold(_slagSettings.DetectionSettings.AlarmThresholdForSteel);
                    UpdateGaugeAlarms(true, false);
                }
            }
            else if (_dataViewType == DataViewType.LiveSlag || _dataViewType == DataViewType.PlaybackSlag)
            {
                TextColor = new System.Windows.Media.SolidColorBrush(_slagSettings.DisplaySettings.SlagColor);
                if (_slagSettings.DetectionSettings.IsSlagAlarm)
                {
                    ValidateAndUpdateMaxMinThreshold(_slagSettings.DetectionSettings.AlarmThresholdForSlag);
                    UpdateGaugeAlarms(true, false);
                }
                else
                {
                    ValidateAndUpdateMinMaxThreshold(_slagSettings.DetectionSettings.AlarmThresholdForSteel);
                    UpdateGaugeAlarms(false, true);
                }
            }

            AlarmColor = new System.Windows.Media.SolidColorBrush(_slagSettings.DisplaySettings.ThresholdIndicatorColor);
            WarningColor = new System.Windows.Media.SolidColorBrush(_slagSettings.DisplaySettings.WarningThresholdIndicatorColor);

            // Each brush is frozen when WPF allows it, making it unmodifiable and usable from
            // other threads; new brushes are created on every call, so brushes handed out earlier
            // are not affected.
            if (TextColor.CanFreeze)
            {
                TextColor.Freeze();
            }
            if (AlarmColor.CanFreeze)
            {
                AlarmColor.Freeze();
            }
            if (WarningColor.CanFreeze)
            {
                WarningColor.Freeze();
            }

            // Copies the recalculated values into the display settings.
            UpdateGaugeSettings();
        }

        private void UpdateGaugeAlarms(bool showHighAlarm, bool showLowAlarm)
        {
            // Chained assignment: the public flag and both display settings flags all receive the
            // same value.
            ShowHighAlarm = _displaySettings.IsHighAlarmsEnabled = _displaySettings.ShowHighAlarm = showHighAlarm;
            ShowLowAlarm = _displaySettings.IsLowAlarmsEnabled = _displaySettings.ShowLowAlarm = showLowAlarm;
        }

        /// <summary>
        /// Used for low alarms. The lowest band edge becomes the complement of the threshold, and
        /// when any other edge is at or below it, the edges are respaced one apart above it.
        /// Example: threshold 30 gives MinMin 70, and if Max was 60 the edges become Min 71, Normal
        /// 72 and Max 73. A threshold of 0 pushes Max to 103.
        /// </summary>
        private void ValidateAndUpdateMinMaxThreshold(int alarmThreshold)
        {
            MinMinUpperThreshold = 100 - alarmThreshold;
            if (MaxUpperThreshold <= MinMinUpperThreshold || NormalUpperThreshold <= MinMinUpperThreshold || MinUpperThreshold <= MinMinUpperThreshold)
            {
                MaxUpperThreshold = MinMinUpperThreshold + 3;
                NormalUpperThreshold = MinMinUpperThreshold + 2;
                MinUpperThreshold = MinMinUpperThreshold + 1;
            }
        }

        /// <summary>
        /// Used for high alarms. Max becomes the threshold itself, and when any lower edge reaches
        /// it, those edges are respaced below it. Example: threshold 80 with MinMin at 85 gives
        /// MinMin 77, Min 78 and Normal 79.
        /// </summary>
        private void ValidateAndUpdateMaxMinThreshold(int alarmThreshold)
        {
            MaxUpperThreshold = alarmThreshold;
            if (MinMinUpperThreshold >= MaxUpperThreshold || MinUpperThreshold >= MaxUpperThreshold || NormalUpperThreshold >= MaxUpperThreshold)
            {
                MinMinUpperThreshold = MaxUpperThreshold - 3;
                MinUpperThreshold = MaxUpperThreshold - 2;
                NormalUpperThreshold = MaxUpperThreshold - 1;
            }
        }

        private void UpdateGaugeSettings()
        {
            _displaySettings.TextColor = TextColor;
            _displaySettings.MinUpperThreshold = MinUpperThreshold;
            _displaySettings.MinMinUpperThreshold = MinMinUpperThreshold;
            _displaySettings.NormalUpperThreshold = NormalUpperThreshold;
            _displaySettings.MaxUpperThreshold = MaxUpperThreshold;
            _displaySettings.AlarmColor = AlarmColor;
            _displaySettings.WarningColor = WarningColor;
            // Warning bands are forced off on every update; only alarm bands are used here.
            _displaySettings.IsHighWarningEnabled = false;
            _displaySettings.IsLowWarningEnabled = false;
            UpdateAlarmColor();
        }

        /// <summary>
        /// Live types read SlagSettings.SettingsName and playback types
        /// SlagSettings.PlaybackSettingsName; any other value leaves _settingsName unset.
        /// </summary>
        private void UpdateViewByDataType()
        {
            switch (_dataViewType)
            {
                case DataViewType.LiveSteel:
                case DataViewType.LiveSlag:
                case DataViewType.LiveDefault:
                    _settingsName = SlagSettings.SettingsName;
                    break;

                case DataViewType.PlaybackSteel:
                case DataViewType.PlaybackSlag:
                case DataViewType.PlaybackDefault:
                    _settingsName = SlagSettings.PlaybackSettingsName;
                    break;
            }
        }

        /// <summary>
        /// Tags are ignored; in this class Value is set from UpdateResults.
        /// </summary>
        public override void OnNext(Tag tag)
        {
           
        }

        /// <summary>
        /// Reverses the handler's mapping. A low alarm edge becomes a threshold again by taking its
        /// complement, so MinMin 70 stores 30, while a high alarm edge is stored as it is. The text
        /// color is kept as the steel or slag color. The whole SlagSettings string is then written
        /// under this view's setting name.
        /// </summary>
        public override void UpdateSettings(GaugeSettingsViewModel vm)
        {
            base.UpdateSettings(vm);
            if (_dataViewType == DataViewType.LiveSteel || _dataViewType == DataViewType.PlaybackSteel)
            {
                _slagSettings.DisplaySettings.SteelColor = (TextColor as System.Windows.Media.SolidColorBrush).Color;
                if (_slagSettings.DetectionSettings.IsSlagAlarm)
                {
                    _slagSettings.DetectionSettings.AlarmThresholdForSlag = 100 - vm.MinMinUpperThreshold;
                }
                else
                {
                    _slagSettings.DetectionSettings.AlarmThresholdForSteel = vm.MaxUpperThreshold;
                }
            }
            else if (_dataViewType == DataViewType.LiveSlag || _dataViewType == DataViewType.PlaybackSlag)
            {
                _slagSettings.DisplaySettings.SlagColor = (TextColor as System.Windows.Media.SolidColorBrush).Color;
                if (_slagSettings.DetectionSettings.IsSlagAlarm)
                {
                    _slagSettings.DetectionSettings.AlarmThresholdForSlag = vm.MaxUpperThreshold;
                }
                else
                {
                    _slagSettings.DetectionSettings.AlarmThresholdForSteel = 100 - vm.MinMinUpperThreshold;
                }
            }

            ru.ApplicationSettings.UpdateSetting(new Common.Settings.SimpleConfiguration(_settingsName, _slagSettings.AsString()));
            // Assigns ApplicationSettings to itself so that its setter runs again after the
            // update.
            ru.ApplicationSettings = ru.ApplicationSettings;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Removes the subscription added in the constructor.
            ru.ApplicationSettings.SettingChanged -= ApplicationSettings_SettingChanged;
        }

        protected override bool IsAlarmActive()
        {
            // Reflects the alarm status from the last UpdateResults call and is false until
            // results arrive.
            return _alarm;
        }

        void ISlagResultsViewModel.UpdateResults(SlagResults results)
        {
            // The alarm status is stored for every view type, but default view types leave Value
            // unchanged.
            _alarm = results.AlarmStatus;
            if (_dataViewType == DataViewType.LiveSteel || _dataViewType == DataViewType.PlaybackSteel)
            {
                Value = results.SteelPercentage;
            }
            else if (_dataViewType == DataViewType.LiveSlag || _dataViewType == DataViewType.PlaybackSlag)
            {
                Value = results.SlagPercentage;
            }
        }
    }
}

/*
 * Shows live samples of the tags chosen in the view's settings, one series per tag. A
 * DispatcherTimer, running only while the display manager is playing, drains the sample queue of
 * each tag into its series and trims samples older than the display period. Choosing tags, through
 * SetTags or the settings dialog, rebuilds every series and saves the settings at once. Dispose
 * stops the timer and saves them again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.DisplaySettings;
using Prism.Commands;
using SciChart.Charting.Model.DataSeries;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// Live trend of the selected tags: each refresh moves the samples the display manager has
    /// collected into one series per tag. The settings are kept under the view's id.
    /// </summary>
    public class TrendControlViewModel : MessageViewModel
    {
        private readonly string _viewId;
        private TrendControlSettings _displaySettings;
        private readonly DispatcherTimer _timer;

        public TrendControlViewModel(DataDisplayManager displayManager, string viewId)
        {
            _viewId = viewId;
            DisplayManager = displayManager;
            _displaySettings = TrendControlSettings.FromString(ru.DisplaySettings.GetControlSetting(_viewId).Value);
            TrendSettingsCommand = new DelegateCommand(OnShowSettings);
            // The refresh rate is read once, so later changes to RefreshRateMS do not alter this
            // interval.
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(DisplayManager.RefreshRateMS) };
            _timer.Tick += (s, e) => UpdateSeries();
            DisplayManager.PlayPauseChanged += (s, e) => StartOrStopTimer(DisplayManager.IsPlaying);
            // Series are built before the timer may start, so the first tick has them.
            SetTags(_displaySettings.SelectedTagIds);
            StartOrStopTimer(DisplayManager.IsPlaying);
        }

        public DataDisplayManager DisplayManager { get; }

        public ObservableCollection<TrendLineRenderableSeriesViewModel> TrendSeries { get; } = new ObservableCollection<TrendLineRenderableSeriesViewModel>();

        public ICommand TrendSettingsCommand { get; }

        public IDialogService TrendSettingsDialog { get; set; }

        public IDialogService ExceptionWindowDialog { get; set; }

        /// <summary>
        /// Shows the given tags, one series each, and asks the display manager to collect them.
        /// </summary>
        public void SetTags(List<TagId> tagIds)
        {
            _displaySettings.SelectedTagIds = tagIds;
            // The display manager gets a copy, so later changes to either list do not reach the
            // other.
            DisplayManager.TagList = tagIds.ToList();
            // Every series is replaced, so a changed selection starts all lines empty.
            TrendSeries.Clear();
            foreach (var tagId in tagIds)
            {
                TrendSeries.Add(new TrendLineRenderableSeriesViewModel(tagId, _displaySettings));
            }
            // Saved on every call, including the one from the constructor.
            UpdateControlSetting();
        }

        public void StartOrStopTimer(bool start)
        {
            if (start)
            {
                _timer.Start();
            }
            else
            {
                _timer.Stop();
            }
        }

        internal void UpdateControlSetting()
        {
            ru?.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewId, _displaySettings.AsString()));
        }

        /// <summary>
        /// Appends the queued samples of each tag and drops those older than the display period.
        /// </summary>
        private void UpdateSeries()
        {
            foreach (var series in TrendSeries)
            {
                // A tag with no queue yet is skipped, including its trimming.
                if (!DisplayManager.TagsById.TryGetValue(series.TagId, out var tags))
                {
                    continue;
                }
                // The cast requires an XyDataSeries<DateTime, float>; any other type throws
                // InvalidCastException on the tick.
                var dataSeries = (XyDataSeries<DateTime, float>)series.DataSeries;
                // Dequeuing consumes the samples, so each is appended once; invalid ones are
                // removed and dropped.
                while (tags.TryDequeue(out var tag))
                {
                    if (tag.IsValid)
                    {
                        dataSeries.Append(tag.TimeStamp, (float)tag.Value);
                    }
                }
                var oldest = DateTime.Now - _displaySettings.DisplayPeriod;
                // Trimming stops at the first point inside the period. With a 60 s period and
                // ascending X values, every point stamped more than 60 s before now is removed.
                while (dataSeries.Count > 0 && dataSeries.XValues[0] < oldest)
                {
                    dataSeries.RemoveAt(0);
                }
                series.CalculateAnalysisValues();
            }
        }

        private void OnShowSettings()
        {
            try
            {
                var viewModel = new TrendSettingsViewModel();
                viewModel.UpdateFromSettings(_displaySettings);
                if (TrendSettingsDialog.ShowDialog(viewModel, new object[] { }) == true)
                {
                    var settings = viewModel.ReadAsSettings();
                    // The series settings are carried over from the current settings, replacing
                    // whatever ReadAsSettings produced for them.
                    settings.SeriesSettings = _displaySettings.SeriesSettings;
                    _displaySettings = settings;
                    // Settings are replaced before SetTags, so the new series are built with them.
                    SetTags(settings.SelectedTagIds);
                }
            }
            catch (Exception ex)
            {
                ExceptionWindowDialog.ShowDialog(new ExceptionWindowViewModel(ex));
            }
        }

        public override void Dispose()
        {
            // The timer stops first so no tick runs after disposal.
            _timer.Stop();
            UpdateControlSetting();
            base.Dispose();
        }
    }
}

/*
 * Loads a logged CSV file through the display manager and turns each tag of its logging list into
 * one line series, coloured and shown as the view's settings say. AutoScaleY, MinY and MaxY read
 * and write the settings object directly, and the settings dialog edits this view model itself.
 * Settings are saved when the dialog is accepted and again on Dispose.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.Converters;
using DalneTec.UI.Wpf.DisplaySettings;
using Microsoft.Win32;
using Prism.Commands;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// Trend of a logged file: the file is read into the display manager and each of its tags
    /// becomes one series, in the colour and visibility kept for it. The settings are kept under
    /// the view's id.
    /// </summary>
    public class HistoricalTrendControlViewModel : MessageViewModel
    {
        private readonly string _viewId;
        private readonly HistoricalTrendControlSettings _displaySettings;

        public HistoricalTrendControlViewModel(DataDisplayManager displayManager, string viewId)
        {
            _viewId = viewId;
            DisplayManager = displayManager;
            // The stored control setting of this view is parsed once here; later changes stay in
            // _displaySettings until UpdateControlSetting writes them back.
            _displaySettings = HistoricalTrendControlSettings.FromString(ru.DisplaySettings.GetControlSetting(_viewId).Value);
            OpenFileCommand = new DelegateCommand(OnOpenFile);
            TrendSettingsCommand = new DelegateCommand(OnShowSettings);
        }

        public DataDisplayManager DisplayManager { get; }

        public ObservableCollection<LineRenderableSeriesViewModel> TrendSeries { get; } = new ObservableCollection<LineRenderableSeriesViewModel>();

        public string LoggedListFile { get; private set; }

        public ICommand OpenFileCommand { get; }

        public ICommand TrendSettingsCommand { get; }

        public IDialogService TrendSettingsDialog { get; set; }

        public IDialogService ExceptionWindowDialog { get; set; }

        public bool AutoScaleY
        {
            get => _displaySettings.AutoScaleY;
            set => _displaySettings.AutoScaleY = value;
        }

        public double MinY
        {
            get => _displaySettings.MinY;
            set => _displaySettings.MinY = value;
        }

        public double MaxY
        {
            get => _displaySettings.MaxY;
            set => _displaySettings.MaxY = value;
        }

        /// <summary>
        /// Reads the logged file and shows one series per tag, its values in display units.
        /// </summary>
        public void LoadFile(string file)
        {
            // Read first, so a failing file throws before LoggedListFile or TrendSeries change;
            // OnOpenFile catches it.
            DisplayManager.ReadCSVFile(file);
            LoggedListFile = file;
            TrendSeries.Clear();
            // A tag with no entries in LoggingTagsById still gets a series, left empty.
            foreach (TagId tagId in DisplayManager.LoggingTagList)
            {
                var dataSeries = new XyDataSeries<DateTime, double> { SeriesName = tagId.ToString() };
                if (DisplayManager.LoggingTagsById.TryGetValue(tagId, out var tags))
                {
                    foreach (var tag in tags)
                    {
                        // Invalid samples are left out of the series rather than plotted.
                        if (tag.IsValid)
                        {
                            dataSeries.Append(tag.TimeStamp, MetricToDisplayUnitConverter.Convert(tag.Value, tag.DataContext));
                        }
                    }
                }

                TrendSeries.Add(new LineRenderableSeriesViewModel
                {
                    DataSeries = dataSeries,
                    Stroke = _displaySettings.GetSeriesColor(tagId),
                    IsVisible = _displaySettings.GetIsShowing(tagId)
                });
            }

            // Only LoggedListFile needs this; TrendSeries raises its own collection change
            // notifications.
            RaisePropertyChanged(nameof(LoggedListFile));
        }

        internal void UpdateControlSetting()
        {
            // When ru is null the null-conditional skips the save.
            ru?.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewId, _displaySettings.AsString()));
        }

        private void OnOpenFile()
        {
            // The filter shows only files ending in .csv.
            var dialog = new OpenFileDialog { Filter = "CSV (*.csv)|*.csv" };
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    LoadFile(dialog.FileName);
                }
                catch (Exception ex)
                {
                    ExceptionWindowDialog.ShowDialog(new ExceptionWindowViewModel(ex));
                }
            }
        }

        private void OnShowSettings()
        {
            // The dialog receives this view model, so its edits land in _displaySettings through
            // AutoScaleY, MinY and MaxY.
            if (TrendSettingsDialog.ShowDialog(this, new object[] { }) == true)
            {
                UpdateControlSetting();
                // An empty property name refreshes every binding, which picks up the new axis
                // values.
                RaisePropertyChanged(string.Empty);
            }
        }

        public override void Dispose()
        {
            // Settings are saved on disposal so changes made since the last accepted dialog are
            // kept.
            UpdateControlSetting();
            base.Dispose();
        }
    }
}

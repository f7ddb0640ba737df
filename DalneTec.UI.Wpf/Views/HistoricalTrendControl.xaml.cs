/*
 * Hosts a SciChart trend chart, a chart overview and a GridControl for historical data. All three
 * are driven by a HistoricalTrendControlViewModel created for the configured view id. The
 * constructor gives the grid its own GridControlViewModel from the same DataDisplayManager and
 * wires dialog services into the trend view model. Expander events collapse or restore the
 * analysis row and the right column, remembering the size each had before collapsing. Opening the
 * right expander loads CSV data into the grid only when the logged list file has changed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Tags;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Themes;
using DalneTec.UI.Wpf.ViewModels;
using SciChart.Charting;
using SciChart.Charting.Visuals;


namespace DalneTec.UI.Wpf.Views
{
    public partial class HistoricalTrendControl : UserControl, IConfigurableView, IDisposable
    {
        #region Private

        private bool _disposed;

        private HistoricalTrendControlViewModel _viewModel;

        /// <summary>
        /// Null until the analysis expander first collapses, so the first expand keeps the height
        /// set in XAML.
        /// </summary>
        private GridLength? _lastHeight;

        /// <summary>
        /// Same role as _lastHeight, for the right column.
        /// </summary>
        private GridLength? _lastWidth;

        private DataDisplayManager _displayManager;

        #endregion Private

        #region Constructor and Destructor

        public HistoricalTrendControl(DataDisplayManager displayManager, ViewConfiguration viewConfiguration)
        {
            this.InitializeComponent();

            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);

            _displayManager = displayManager;
            _viewModel = new HistoricalTrendControlViewModel(displayManager, viewConfiguration.ViewId);

            // Setting the grid's ViewModel immediately builds its columns and subscribes it to
            // column changes.
            this.TrendGridControl.ViewModel = new GridControlViewModel(displayManager, true);

            // The view model opens the settings and exception windows through these services.
            _viewModel.TrendSettingsDialog = new DialogService<HistoricalTrendSettingsWindow>();
            _viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();

            this.DataContext = _viewModel;
            this.ViewConfiguration = viewConfiguration;

            // The chart theme is chosen once, here in the constructor. The Light theme gets BrightSpark and
            // every other theme gets SciChartv4Dark, for both the chart and its overview.
            if (ThemeController.CurrentTheme == ThemeStyle.Light)
            {
                ThemeManager.SetTheme(this.TrendChart, "BrightSpark");
                ThemeManager.SetTheme(this.TrendChartOverview, "BrightSpark");
            }
            else
            {
                ThemeManager.SetTheme(this.TrendChart, "SciChartv4Dark");
                ThemeManager.SetTheme(this.TrendChartOverview, "SciChartv4Dark");
            }
        }

        #endregion Constructor and Destructor

        #region Public Properties

        public HistoricalTrendControlViewModel ViewModel => _viewModel;

        #endregion Public Properties

        #region IConfigurableView

        public ViewConfiguration ViewConfiguration { get; set; }

        #endregion IConfigurableView

        #region UI Events
        /// <param name="e">Event Arguments</param>
        private void RadExpander_Expanded(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            if (_lastHeight.HasValue)
            {
                this.AnalysisRow.Height = _lastHeight.Value;
            }

            this.Splitter.Visibility = Visibility.Visible;
        }

        /// <param name="e">Event Arguments</param>
        private void RadExpander_Collapsed(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            // The current height, including any size the user dragged with the splitter, is saved
            // so the next expand restores it.
            _lastHeight = this.AnalysisRow.Height;
            this.Splitter.Visibility = Visibility.Hidden;

            // A default GridLength is Auto sizing, so the row no longer keeps its expanded size
            // while collapsed.
            this.AnalysisRow.Height = new GridLength();
        }

        /// <param name="e">Event Arguments</param>
        private void Expander_Expanded(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            // Comparing file names avoids reloading the grid when the same logged file is already
            // shown. FileName is recorded only after ShowCSVData has run.
            if (this.TrendGridControl.ViewModel.FileName != _viewModel.LoggedListFile)
            {
                this.TrendGridControl.ViewModel.ShowCSVData();
                this.TrendGridControl.ViewModel.FileName = _viewModel.LoggedListFile;
            }

            if (_lastWidth.HasValue)
            {
                RightColumn.Width = _lastWidth.Value;
            }

            this.RightSplitter.Visibility = Visibility.Visible;
        }

        /// <param name="e">Event Arguments</param>
        private void Expander_Collapsed(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            _lastWidth = RightColumn.Width;
            this.RightSplitter.Visibility = Visibility.Hidden;

            // Auto width, mirroring what RadExpander_Collapsed does for the analysis row.
            RightColumn.Width = new GridLength();
        }
        #endregion UI Events

        #region Public Function

        public void Dispose()
        {
            // The guard makes a second Dispose a no-op, and it also runs the grid's own Dispose
            // only once.
            if (!_disposed)
            {
                _disposed = true;

                if (_viewModel != null)
                {
                    _viewModel.Dispose();
                    _viewModel = null;
                }

                this.TrendGridControl?.Dispose();
                this.TrendGridControl = null;
            }
        }

        /// <summary>
        /// The null-conditional makes this a no-op after Dispose has cleared the view model.
        /// </summary>
        public void UpdateControlSetting()
        {
            this._viewModel?.UpdateControlSetting();
        }
        #endregion Public Function
    }
}

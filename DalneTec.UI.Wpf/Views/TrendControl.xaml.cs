/*
 * Hosts a trend chart view. Each constructor stores the display manager and view configuration,
 * takes or builds a TrendControlViewModel, then runs one shared initialization. That
 * initialization loads the markup, wires a grid view model, dialog services and chart themes,
 * binds the view model and subscribes the display manager to the tag store. Expander handlers
 * collapse and restore a bottom row and a right column. Dispose releases the subscription and the
 * view model once.
 */
using CommonServiceLocator;
using DalneTec.Common.Settings;
using DalneTec.Tags;
using DalneTec.UI.Wpf.Themes;
using DalneTec.UI.Wpf.ViewModels;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using SciChart.Charting;
using System.Windows.Media.Imaging;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for TrendControl.xaml
    /// </summary>
    public partial class TrendControl : UserControl, IConfigurableView, IDisposable, IReportableView
    {
        /// <summary>
        /// Handle returned by TagStore.Subscribe; Dispose disposes it and clears it.
        /// </summary>
        private IDisposable _unsubscriber;
        private bool _disposed = false;
        private TrendControlViewModel _viewModel;
        public TrendControlViewModel ViewModel => _viewModel;

        public ViewConfiguration ViewConfiguration { set; get; }
        /// <summary>
        /// Row height and column width are saved when the two expanders collapse. They stay null
        /// until the first collapse, so an expand before any collapse keeps the current size.
        /// </summary>
        private GridLength? _lastHeight;
        private GridLength? _lastWidth;
        private TagStore _tagStore;
        private DataDisplayManager _displayManager;

        public TrendControl(DataDisplayManager displayManager, ViewConfiguration viewConfig)
        {
            _displayManager = displayManager;
            ViewConfiguration = viewConfig;
            // Builds its own view model from the display manager and the configured view id.
            _viewModel = new TrendControlViewModel(displayManager, viewConfig.ViewId);
            Initialize();
        }

        /// <summary>
        /// The supplied view model must be non-null, because Initialize sets dialog services on it;
        /// Dispose later disposes it too.
        /// </summary>
        public TrendControl(DataDisplayManager displayManager, ViewConfiguration viewConfig, TrendControlViewModel trendControlViewModel)
        {
            _displayManager = displayManager;
            ViewConfiguration = viewConfig;
            _viewModel = trendControlViewModel;
            Initialize();
        }

        private void Initialize()
        {
            // The markup must load first so the named elements used below exist.
            InitializeComponent();
            // Gives bindings in this control the current culture for number and date formatting.
            this.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
            this.TrendGridControl.ViewModel = new GridControlViewModel(_displayManager);
            // Dialog services are attached before the view model becomes the DataContext.
            SetDialogWindows();
            this.DataContext = _viewModel;
            SetTheme();
            SubscribeForTagUpdates();
        }

        private void RadExpander_Expanded(object sender, RadRoutedEventArgs e)
        {
            if (_lastHeight.HasValue)
            {
                AnalysisRow.Height = _lastHeight.Value;
            }
            Splitter.Visibility = Visibility.Visible;
        }

        private void RadExpander_Collapsed(object sender, RadRoutedEventArgs e)
        {
            // Remembers the user's height, for example a splitter-dragged 200 pixels, so expanding
            // restores 200 rather than the markup default. The row then shrinks to zero and its
            // splitter is hidden.
            _lastHeight = AnalysisRow.Height;
            Splitter.Visibility = Visibility.Collapsed;
            AnalysisRow.Height = new GridLength(0);
        }
        
        private void Expander_Expanded(object sender, RadRoutedEventArgs e)
        {
            if (_lastWidth.HasValue)
            {
                RightColumn.Width = _lastWidth.Value;
            }
            RightSplitter.Visibility = Visibility.Visible;
        }

        private void Expander_Collapsed(object sender, RadRoutedEventArgs e)
        {
            _lastWidth = RightColumn.Width;
            RightSplitter.Visibility = Visibility.Collapsed;
            RightColumn.Width = new GridLength(0);
        }

        public void Dispose()
        {
            // Repeat calls return here, so the subscription and the view model are disposed at
            // most once.
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (_unsubscriber != null)
            {
                _unsubscriber.Dispose();
                _unsubscriber = null;
            }

            if (_viewModel != null)
            {
                _viewModel.Dispose();
                // Nulling the view model turns later UpdateControlSetting calls into no-ops.
                _viewModel = null;
            }
        }

        public BitmapSource GetBitmapSource()
        {
            try
            {
                // Any export failure yields null, so callers must handle a missing image.
                return TrendChart.ExportToBitmapSource();
            }
            catch (Exception)
            {
                return null;
            }
        }
        
        public void UpdateControlSetting()
        {
            _viewModel?.UpdateControlSetting();
        }

        private void SetDialogWindows()
        {
            _viewModel.TrendSettingsDialog = new DialogService<TrendSettingsWindow>();
            _viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
        }

        private void SetTheme()
        {
            // Any theme other than Light gets the dark chart theme, and the choice is made once
            // during construction.
            if (ThemeController.CurrentTheme == ThemeStyle.Light)
            {
                ThemeManager.SetTheme(TrendChart, "BrightSpark");
                ThemeManager.SetTheme(TrendChartOverview, "BrightSpark");
            }
            else
            {
                ThemeManager.SetTheme(TrendChart, "SciChartv4Dark");
                ThemeManager.SetTheme(TrendChartOverview, "SciChartv4Dark");
            }
        }

        void SubscribeForTagUpdates()
        {
            // The tag store comes from the global service locator, not from the constructor.
            var tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            _unsubscriber = tagStore.Subscribe(_displayManager);
        }
    }
}

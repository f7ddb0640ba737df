/*
 * Hosts a SciChart profile line chart bound to a ProfileLineViewModel created for this view's id,
 * gives the view model its dialog services, and offers chart export and a settings refresh. A
 * collapsible side panel remembers its column width when collapsed and restores it when expanded.
 * Dispose releases the view model, after which UpdateControlSetting does nothing.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.Themes;
using DalneTec.UI.Wpf.ViewModels;
using SciChart.Charting;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ProfileLineControl.xaml
    /// </summary>
    public partial class ProfileLineControl : UserControl, IConfigurableView, IDisposable, IReportableView
    {
        private ProfileLineViewModel? _viewModel;
        private bool _disposed;
        private GridLength? _lastWidth;

        public ProfileLineControl(ViewConfiguration viewConfig)
        {
            ViewConfiguration = viewConfig;
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
            // The view model is created and set as DataContext before InitializeComponent, so XAML
            // bindings find it as the elements are built.
            _viewModel = new ProfileLineViewModel(viewConfig.ViewId);
            DataContext = _viewModel;
            InitializeComponent();
            _viewModel.ProfileSettingsDialog=new DialogService<ProfileSettingsWindow>();
            _viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();

            // The chart theme follows the application theme only at construction time.
            if (ThemeController.CurrentTheme == ThemeStyle.Light)
            {
                ThemeManager.SetTheme(ProfileLineChart, "BrightSpark");
            }
            else
            {
                ThemeManager.SetTheme(ProfileLineChart, "SciChartv4Dark");
            }
        }

        public ViewConfiguration ViewConfiguration { get; set; }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                if (_viewModel is not null)
                {
                    _viewModel.Dispose();
                    _viewModel = null;
                }
            }
        }

        private void Expander_Collapsed(object sender, RadRoutedEventArgs e)
        {
            // Saves the current column width for Expander_Expanded to restore, then sets the
            // column to the default GridLength.
            _lastWidth = RightColumn.Width;
            RightSplitter.Visibility = Visibility.Hidden;
            RightColumn.Width = new GridLength();
        }

        private void Expander_Expanded(object sender, RadRoutedEventArgs e)
        {
            // If the panel was never collapsed, there is no saved width and the column keeps its
            // current size.
            if (_lastWidth.HasValue)
            {
                RightColumn.Width = _lastWidth.Value;
            }
            RightSplitter.Visibility = Visibility.Visible;
        }

        public System.Windows.Media.Imaging.BitmapSource GetBitmapSource()
        {
            try
            {
                // Any export failure returns null, so callers must handle a missing image.
                return ProfileLineChart.ExportToBitmapSource();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void UpdateControlSetting()
        {
            if (_viewModel != null)
            {
                _viewModel.UpdateControlSetting();
            }
        }
    }
}

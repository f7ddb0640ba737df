/*
 * Code-behind for a configurable live grid view bound to a LiveGridViewControlViewModel, which is
 * either built from the configuration's ViewId or passed in. Both constructors equip the view
 * model with dialog services for the settings and exception windows. The view keeps its
 * ViewConfiguration, forwards setting updates to the view model, and disposes the view model once.
 */
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DalneTec.Common;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for LiveGridViewControl.xaml
    /// </summary>
    public partial class LiveGridViewControl : UserControl, IConfigurableView
    {
        /// <summary>
        /// Makes Dispose idempotent: a second call does nothing.
        /// </summary>
        private bool _disposed = false;
        private LiveGridViewControlViewModel _viewModel;

        public LiveGridViewControl(ViewConfiguration viewConfig)
        {
            InitializeComponent();
            Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
            // Only the ViewId reaches a newly created view model; the full configuration stays on
            // the view.
            _viewModel = new LiveGridViewControlViewModel(viewConfig.ViewId);
            _viewModel.SettingsDialog = new DialogService<LiveGridSettingsWindow>();
            _viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            DataContext = _viewModel;
            this.ViewConfiguration = viewConfig;
        }

        /// <summary>
        /// Reuses a given view model, but its SettingsDialog and ExceptionWindowDialog are replaced
        /// with new services.
        /// </summary>
        public LiveGridViewControl(ViewConfiguration viewConfig, LiveGridViewControlViewModel viewModel)
        {
            InitializeComponent();
            Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
            _viewModel = viewModel;
            _viewModel.SettingsDialog = new DialogService<LiveGridSettingsWindow>();
            _viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            DataContext = _viewModel;
            this.ViewConfiguration = viewConfig;
        }

        public LiveGridViewControlViewModel ViewModel => _viewModel;

        public ViewConfiguration ViewConfiguration { get; set; }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                if (_viewModel != null)
                {
                    _viewModel.Dispose();
                    // After disposal the field is null, so ViewModel returns null and
                    // UpdateControlSetting does nothing.
                    _viewModel = null;
                }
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

/*
 * Builds its own view model and gives it two dialog services, one for log configuration and one
 * for trigger configuration. That instance becomes the data context, so the XAML bindings and
 * callers using ViewModel share it.
 */
using System.Windows.Controls;
using DalneTec.UI.Wpf.ViewModels;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for DataLoggingRibbonGroup.xaml
    /// </summary>
    public partial class DataLoggingRibbonGroup
    {
        /// <summary>
        /// Created once in the constructor and never replaced; the read-only ViewModel property
        /// exposes this same instance.
        /// </summary>
        private DataLoggingRibbonGroupViewModel _viewModel;

        public DataLoggingRibbonGroup()
        {
            InitializeComponent();

            _viewModel = new DataLoggingRibbonGroupViewModel();
            _viewModel.LogGroupConfigurationWindowDialog =
                new DialogService<LogConfigurationWindow>();
            _viewModel.TriggerConfigurationWindowDialog =
                new DialogService<TriggerConfigurationWindow>();

            DataContext = _viewModel;
        }

        public DataLoggingRibbonGroupViewModel
            ViewModel
        {
            get { return _viewModel; }
        }
    }
}

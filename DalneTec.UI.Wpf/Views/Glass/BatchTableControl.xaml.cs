/*
 * Hosts a batch table view built from a ViewConfiguration: the constructor stores the
 * configuration, creates a BatchTableControlViewModel from its ViewId and makes it the
 * DataContext. Dispose is guarded by a flag so it runs only once, and it disposes and drops the
 * view model. After that, UpdateControlSetting does nothing and ViewModel returns null.
 */
using DalneTec.Common;
using DalneTec.UI.Wpf.ViewModels.Glass;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views.Glass
{
    /// <summary>
    /// Interaction logic for BatchTableControl.xaml
    /// </summary>
    public partial class BatchTableControl : IConfigurableView, System.IDisposable
    {
        private BatchTableControlViewModel _viewModel;
        private bool _disposed = false;

        public BatchTableControl(DalneTec.Common.Settings.ViewConfiguration viewConfiguration)
        {
            InitializeComponent();
            // Applies the current culture's language to the element tree so bound values are
            // formatted for that culture.
            base.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
            this.ViewConfiguration = viewConfiguration;
            _viewModel = new BatchTableControlViewModel(this.ViewConfiguration.ViewId);
            DataContext = _viewModel;
        }
        public DalneTec.Common.Settings.ViewConfiguration ViewConfiguration
        {
            get;
            set;
        }
        public BatchTableControlViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }
        public void UpdateControlSetting()
        {
            _viewModel?.UpdateControlSetting();
        }
        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                if (_viewModel != null)
                {
                    _viewModel.Dispose();
                    _viewModel = null;
                }
            }
        }
    }
}

/*
 * Hosts a simple value view described by a ViewConfiguration. Both constructors store the
 * configuration and a view model, then run Initialize. The view model is either built from the
 * configuration's ViewId or passed in. Initialize wires the settings and exception dialogs onto
 * the view model and binds it as DataContext. Dispose releases the view model once, and
 * UpdateControlSetting forwards to it while it exists.
 */
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.ViewModels;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for SimpleValueControl.xaml
    /// </summary>
    public partial class SimpleValueControl : UserControl, IConfigurableView
    {
        SimpleValueControlViewModel _viewModel;

        #region Constructor

        public SimpleValueControl(ViewConfiguration viewConfig)
        {
            ViewConfiguration = viewConfig;
            _viewModel = new SimpleValueControlViewModel(viewConfig.ViewId);
            Initialize();
        }

        /// <summary>
        /// The supplied view model is used as given; it must not be null, because Initialize
        /// assigns dialog services onto it.
        /// </summary>
        public SimpleValueControl(ViewConfiguration viewConfig, SimpleValueControlViewModel viewModel)
        {
            ViewConfiguration = viewConfig;
            _viewModel = viewModel;
            Initialize();
        }

        #endregion

        #region Properties

        public ViewConfiguration ViewConfiguration { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// The _disposed flag makes repeated calls harmless. Clearing _viewModel afterwards turns
        /// UpdateControlSetting into a no-op.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                if(_viewModel != null)
                {
                    _viewModel.Dispose();
                    _viewModel = null;
                }                
            }
        }

        public void UpdateControlSetting()
        {
            if(_viewModel != null)
            {
                _viewModel.UpdateControlSetting();
            }
        }
        #endregion

        #region Private Methods

        void SetDialogWindows()
        {
            _viewModel.SettingsDialog = new DialogService<SimpleValueSettingsWindow>();
            _viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
        }

        void Initialize()
        {
            InitializeComponent();
            // Setting Language makes WPF bindings in this control format numbers and dates with
            // the user's current culture rather than the default en-US.
            this.Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
            SetDialogWindows();
            // DataContext is assigned last, so bindings first see a view model that already has
            // its dialog services.
            this.DataContext = _viewModel;
        }

        #endregion

        #region Members

        bool _disposed = false;

        #endregion
    }
}

/*
 * Hosts a simple value input view. The configuring constructor builds the view model from the
 * ViewId, gives it settings and exception dialog services, and binds it as DataContext. The
 * parameterless constructor only loads the XAML and culture, leaving ViewModel and
 * ViewConfiguration null. In that state Dispose and UpdateControlSetting do nothing.
 */
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for SimpleValueInputControl.xaml
    /// </summary>
    public partial class SimpleValueInputControl : UserControl, IConfigurableView
    {
        #region Constructor
        public SimpleValueInputControl(ViewConfiguration viewConfig)
        {
            InitializeComponent();
            this.Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
            _viewModel = new SimpleValueInputControlViewModel(viewConfig.ViewId);
            _viewModel.SettingsDialog = new DialogService<SimpleValueInputSettingsWindow>();
            _viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            this.DataContext = _viewModel;
            ViewConfiguration = viewConfig;
        }

        /// <summary>
        /// No view model is created here, so nothing is bound until a DataContext is set from
        /// outside.
        /// </summary>
        public SimpleValueInputControl()
        {
            InitializeComponent();
            this.Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        }
        #endregion

        /// <summary>
        /// This is null after Dispose or when the parameterless constructor was used.
        /// </summary>
        public SimpleValueInputControlViewModel ViewModel
        {
            get { return _viewModel; }
        }
        #region Properties

        public ViewConfiguration ViewConfiguration { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Disposal runs only once, guarded by _disposed. It drops the view model so later calls
        /// skip it.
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

        #region Members

        bool _disposed = false;
        SimpleValueInputControlViewModel _viewModel;

        #endregion
    }
}

/*
 * Opens the module configuration popup through the view model when the user presses on the popup
 * area or clicks the IO module read-path button, and keeps the popup requested on mouse-up once it
 * has been opened. The view model is assigned from outside through ViewModel, which also makes it
 * the DataContext. Every handler returns early while no view model is set.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using DalneTec.UI.Wpf.ViewModels;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for StatusToolbarControl.xaml
    /// </summary>
    public partial class StatusToolbarControl : UserControl
    {
        private StatusToolbarControlViewModel _viewModel;
        /// <summary>
        /// Set by mouse-down and by the read-path click. No code here sets it back to false, so
        /// once it is set, every later mouse-up also sets ShowConfigureModuleWindowPopup to true.
        /// </summary>
        private bool _isOpened = false;

        public StatusToolbarControl()
        {
            InitializeComponent();
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        public StatusToolbarControlViewModel ViewModel
        {
            get { return _viewModel; }
            set { _viewModel = value; DataContext = _viewModel; }
        }

    
        private void ConfigureModuleWindowPopUp_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_viewModel == null)
                return;

            if (_isOpened)
            {
                _viewModel.ShowConfigureModuleWindowPopup = true;
            }
            else
            {
                _viewModel.ShowConfigureModuleWindowPopup = false;
            }
        }

        private void ConfigureModuleWindowPopUp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_viewModel == null)
                return;

            _isOpened = true;
            _viewModel.ShowConfigureModuleWindowPopup = true;
            _viewModel.LoadModuleConfigurationWindow();
        }

       
  

        private void IOmoduleReadPathButton_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel == null)
                return;

            _isOpened = true;
            _viewModel.ShowConfigureModuleWindowPopup = true;
            _viewModel.LoadModuleConfigurationWindow();
        }




    }
}

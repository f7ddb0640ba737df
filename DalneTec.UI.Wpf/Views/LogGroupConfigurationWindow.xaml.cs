/*
 * Dialog window whose DialogResult comes either from its OK and Cancel buttons or from its view
 * model. On Loaded it reads the view model from DataContext, gives it an exception dialog service
 * and handles its CloseRequest event, whose argument becomes the DialogResult before closing.
 */
using System.Windows;
using System.Globalization;
using System.Windows.Markup;
using DalneTec.UI.Wpf.ViewModels;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for LogGroupConfigurationWindow.xaml
    /// </summary>
    public partial class LogGroupConfigurationWindow
    {
        private LogGroupConfigurationWindowViewModel _viewModel;

        public LogGroupConfigurationWindow()
        {
            InitializeComponent();

            Language = 
                     XmlLanguage.GetLanguage(
                     CultureInfo.CurrentCulture.Name);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// DataContext must be set before the window loads, as DialogService does before
        /// ShowDialog; if it is null, the view model gets no dialog service or close handler.
        /// </summary>
        private void RadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                // A direct cast, so a data context of any other type throws here.
                _viewModel = (LogGroupConfigurationWindowViewModel)DataContext;

                _viewModel.ExceptionWindowDialog =
                    new DialogService<ExceptionWindow>();
                
                _viewModel.CloseRequest += (obj, eventArgs) =>
                {
                    DialogResult = eventArgs;
                    Close();
                };
            }
        }
    }
}

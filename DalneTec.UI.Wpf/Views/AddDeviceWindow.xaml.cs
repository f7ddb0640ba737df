/*
 * Add-device dialog whose view model comes from the caller through DataContext; on load it is
 * given an exception dialog service and a close-request handler.
 */
using System.Windows;
using DalneTec.UI.Wpf.ViewModels;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for AddDeviceWindow.xaml
    /// </summary>
    public partial class AddDeviceWindow
    {
        private AddDeviceViewModel _viewModel;

        public AddDeviceWindow()
        {
            InitializeComponent();
            this.Language =
                System.Windows.Markup.XmlLanguage.GetLanguage(
                    System.Globalization.CultureInfo.CurrentCulture.Name);
        }

        private void RadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                _viewModel = (AddDeviceViewModel)DataContext;
                _viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
                // The view model ends the dialog by raising CloseRequest; its bool becomes
                // DialogResult, so the caller of ShowDialog sees the outcome.
                _viewModel.CloseRequest += (object obj, bool eventArgs) =>
                {
                    DialogResult = eventArgs;
                    Close();
                };
            }
        }
    }
}

/*
 * Add-view dialog that takes its view model from DataContext when loaded, supplies an exception
 * dialog service and closes with the DialogResult the view model reports through CloseRequest.
 */
using DalneTec.UI.Wpf.ViewModels;
using System.Windows;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for AddViewWindow.xaml
    /// </summary>
    public partial class AddViewWindow
    {
        private AddViewWindowViewModel _viewModel;
        public AddViewWindow()
        {
            InitializeComponent();
            this.Language =
                System.Windows.Markup.XmlLanguage.GetLanguage(
                    System.Globalization.CultureInfo.CurrentCulture.Name);
        }

        /// <summary>
        /// Wiring waits for Loaded so a DataContext assigned after construction is used; with no
        /// DataContext the window gets no close handler.
        /// </summary>
        private void RadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                _viewModel = (AddViewWindowViewModel)DataContext;
                _viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
                _viewModel.CloseRequest += (object obj, bool eventArgs) =>
                {
                    DialogResult = eventArgs;
                    Close();
                };
            }
        }
    }
}

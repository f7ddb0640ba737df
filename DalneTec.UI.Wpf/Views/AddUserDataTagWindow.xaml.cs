/*
 * Dialog for adding a user data tag, wired to its view model on load like the other add dialogs,
 * with the query expression re-evaluated whenever its text or the tag or source selection changes.
 * Closing stops the view model's timer and disposes it.
 */
using DalneTec.UI.Wpf.ViewModels;
using System.Windows.Controls;
using System.Windows;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for AddUserDataTagWindow.xaml
    /// </summary>
    public partial class AddUserDataTagWindow
    {
        private AddUserDataTagWindowViewModel _viewModel;

        public AddUserDataTagWindow()
        {
            InitializeComponent();
            // Picks up a DataContext already set by the XAML; Loaded reads it again and completes
            // the wiring.
            _viewModel = (AddUserDataTagWindowViewModel)this.DataContext;
            this.Language =
                System.Windows.Markup.XmlLanguage.GetLanguage(
                    System.Globalization.CultureInfo.CurrentCulture.Name);
        }

        private void RadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                _viewModel = (AddUserDataTagWindowViewModel)DataContext;
                _viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
                _viewModel.CloseRequest += (object obj, bool eventArgs) =>
                {
                    DialogResult = eventArgs;
                    Close();
                };
            }
        }

        private void QueryExpressionString_Changed(object sender, TextChangedEventArgs e)
        {
            _viewModel.EvaluateQueryExpressionString();
        }

        private void cmbTags_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _viewModel.EvaluateQueryExpressionString();
        }

        private void cmbSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _viewModel.EvaluateQueryExpressionString();
        }

        /// <summary>
        /// Stops the view model's timer first, then disposes it and drops the reference.
        /// </summary>
        private void RadWindow_Closed(object sender, WindowClosedEventArgs e)
        {
            _viewModel.StopTimer();
            _viewModel?.Dispose();
            _viewModel = null;
        }
    }
}

/*
 * Creates its own view model as the data context, then closes as an accepted dialog only when OK
 * finds no errors, while Cancel closes without setting a result. Both buttons dispose the view
 * model when they close the window.
 */
using DalneTec.UI.Wpf.ViewModels;

namespace DalneTec.UI.Wpf.Views
{
    public partial class PasswordManagementWindow
    {
        public PasswordManagementWindow()
        {
            //Initialize the view model
            DataContext = new PasswordManagementWindowViewModel();

            InitializeComponent();
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        }

        private PasswordManagementWindowViewModel ViewModel => DataContext as PasswordManagementWindowViewModel;

        #region - Events -
        private void OKButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A false result from CheckforErrors lets the dialog close as accepted; otherwise the
            // window stays open with its current input.
            if (!ViewModel.CheckforErrors())
            {
                DialogResult = true;
                Close();
                ViewModel?.Dispose();
            }
        }

        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel?.Dispose();
            Close();
        }
        #endregion
    }
}

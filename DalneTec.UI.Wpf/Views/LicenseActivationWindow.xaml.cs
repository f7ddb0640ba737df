/*
 * Activation dialog that registers a custom masked-input token for the type and formats by the
 * current culture. It relays view model message requests to message boxes. On each DataContext
 * change it detaches the old MessageViewModel and attaches the new one. Both request kinds open
 * the same box, centered on this window with no cancel button. The button handler closes the
 * dialog with a true result.
 */
using System.CodeDom.Compiler;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DalneTec.UI.Wpf.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.MaskedInput.Tokens;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for LicenseActivationWindow.xaml
    /// </summary>
    public partial class LicenseActivationWindow : RadWindow
    {
        /// <summary>
        /// A static constructor runs once, before the type is first used, so the token rule is
        /// added to the shared TokenLocator once rather than for every window.
        /// </summary>
        static LicenseActivationWindow()
        {
            TokenLocator.AddCustomValidationRule(new CompanyCodeToken());

        }
        public LicenseActivationWindow()
        {
            InitializeComponent();

            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
            DataContextChanged += LicenseActivationWindow_DataContextChanged;
        }
        private void LicenseActivationWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching first stops a replaced view model from still raising message boxes on this
            // window.
            if (e.OldValue is MessageViewModel oldViewModel)
            {
                oldViewModel.MessageBoxRequest -= OnMessageBoxRequest;
                oldViewModel.WindowAlertRequest -= OnWindowAlertRequest;
            }

            if (e.NewValue is MessageViewModel newViewModel)
            {
                newViewModel.MessageBoxRequest += OnMessageBoxRequest;
                newViewModel.WindowAlertRequest += OnWindowAlertRequest;
            }
        }
        private void OnMessageBoxRequest(object sender, string message)
        {
            ShowMessageBox(message);
        }

        private void OnWindowAlertRequest(object sender, string message)
        {
            ShowMessageBox(message);
        }

        private void ShowMessageBox(string message)
        {
            // Show the RadMessageBox here
            RadMessageBox messageBox = new RadMessageBox
            {
                Owner = this,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                CancelButtonVisibility = System.Windows.Visibility.Collapsed
            };

            messageBox.DisplayDialog(message);
        }
        private void RadButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}

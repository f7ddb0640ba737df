/*
 * Code-behind for a Telerik window that creates its own license view model. It gives the view
 * model dialog services for the exception and activation windows. Message requests from the view
 * model appear as modal message boxes centered on this window.
 */
using DalneTec.UI.Wpf.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for LicenseManagerWindow.xaml
    /// </summary>
    public partial class LicenseManagerWindow : RadWindow
    {
        public LicenseManagerWindow()
        {
            Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
            InitializeComponent();
            // The view model is created here rather than supplied, and the assignment after
            // InitializeComponent replaces any DataContext set in XAML.
            var lwvm = new LicenseWindowViewModel();
            lwvm.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            lwvm.LicenseActivationDialog = new DialogService<LicenseActivationWindow>();
            lwvm.MessageBoxRequest += (sender, e) => ShowMessageBox(e);
            DataContext = lwvm;
        }

        private void RadButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ShowMessageBox(string message)
        {
            // Owner together with CenterOwner places the box over this window; the Cancel button
            // is collapsed.
            var messageWind = new RadMessageBox
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                CancelButtonVisibility = Visibility.Collapsed,
            };
            messageWind.DisplayDialog(message);
        }
    }
}

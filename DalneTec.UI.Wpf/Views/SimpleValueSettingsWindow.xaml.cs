/*
 * RadWindow dialog for simple value settings. OK closes it with DialogResult true only when a
 * SimpleValueSettingsViewModel DataContext passes ValidateSettings. Cancel always closes it with
 * false.
 */
using DalneTec.UI.Wpf.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for SimpleValueSettingsWindow.xaml
    /// </summary>
    public partial class SimpleValueSettingsWindow : RadWindow
    {
        public SimpleValueSettingsWindow()
        {
            InitializeComponent();
            this.Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as SimpleValueSettingsViewModel;
            // If validation fails or the DataContext is missing or of another type, OK does
            // nothing and the window stays open.
            if (viewModel != null && viewModel.ValidateSettings())
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}

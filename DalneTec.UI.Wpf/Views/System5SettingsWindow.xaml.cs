/*
 * A dialog that creates its own System5SettingsWindowViewModel as DataContext. OK and Cancel set
 * DialogResult to true or false before closing, and that value is what the caller of the dialog
 * receives.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using DalneTec.UI.Wpf.ViewModels;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for System5SettingsWindow.xaml
    /// </summary>
    public partial class System5SettingsWindow
    {
        public System5SettingsWindow()
        {
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
            InitializeComponent();
            DataContext = new System5SettingsWindowViewModel();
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
    }
}

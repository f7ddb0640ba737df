/*
 * Modal settings window that reports its outcome through DialogResult. OK sets it to true and
 * Cancel to false, and each then closes the window, so the ShowDialog call that opened it returns
 * that value.
 */
using System.Windows;
using System.Globalization;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views.SlagDetection
{
    /// <summary>
    /// Interaction logic for SlagRoiSettingsWindow.xaml
    /// </summary>
    public partial class SlagRoiSettingsWindow
    {
        public SlagRoiSettingsWindow()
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
    }
}

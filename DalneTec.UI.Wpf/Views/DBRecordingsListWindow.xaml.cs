/*
 * Sets the window's Language from the current culture, so bindings in its XAML format values for
 * the user's locale, then loads the markup; the close button only closes the window.
 */
using DalneTec.DALTATO.Common;
using System.Windows;
using System.Globalization;
using System.Windows.Markup;
using DalneTec.UI.Wpf.ViewModels;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for DBRecordingsListWindow.xaml
    /// </summary>
    public partial class DBRecordingsListWindow
    {
        public DBRecordingsListWindow()
        {
            Language =
                     XmlLanguage.GetLanguage(
                     CultureInfo.CurrentCulture.Name);
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

/*
 * Dialog window for trend settings that gives its bindings the current culture before loading its
 * markup. OK closes it with a true dialog result and Cancel with false, and neither checks any
 * input.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for TrendSettingsWindow.xaml
    /// </summary>
    public partial class TrendSettingsWindow : Telerik.Windows.Controls.RadWindow
    {
        public TrendSettingsWindow()
        {
            this.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
            InitializeComponent();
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

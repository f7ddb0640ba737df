/*
 * Settings window whose buttons close it with a result: OK sets DialogResult to true and Cancel to
 * false, so a caller showing it as a dialog gets that value back.
 */
using System.CodeDom.Compiler;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for LiveGridSettingsWindow.xaml
    /// </summary>
    public partial class LiveGridSettingsWindow : RadWindow
    {

        public LiveGridSettingsWindow()
        {
            InitializeComponent();
            // Set after InitializeComponent, so it replaces any Language set in the XAML.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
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

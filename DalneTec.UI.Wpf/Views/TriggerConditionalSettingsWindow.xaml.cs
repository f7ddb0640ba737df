/*
 * Dialog window for trigger conditions that closes with a true result only when its DataContext is
 * a TriggerConditionalSettingsViewModel whose ValidateSettings returns true. Cancel always closes
 * with false.
 */
using System.Windows.Controls;
using System.Windows;
using Telerik.Windows.Controls;
using DalneTec.UI.Wpf.ViewModels;
using System.Globalization;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for TriggerConditionalSettingsWindow.xaml
    /// </summary>
    public partial class TriggerConditionalSettingsWindow : Telerik.Windows.Controls.RadWindow
    {
        public TriggerConditionalSettingsWindow()
        {
            InitializeComponent();
            this.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // A failed validation, or any other DataContext, leaves the window open with no result
            // set.
            if (this.DataContext is TriggerConditionalSettingsViewModel vm && vm.ValidateSettings())
            {
                DialogResult = true;
                Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}

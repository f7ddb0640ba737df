/*
 * Closes a configuration window from its close button, sizing it to at most 90% of the primary
 * screen height and formatting its bindings in the user's culture.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    public partial class TriggerConfigurationWindow : RadWindow
    {
        public TriggerConfigurationWindow()
        {
            InitializeComponent();
            // Set after InitializeComponent, so it overrides any MaxHeight from the markup; on a
            // 1080-pixel screen the cap is 972.
            this.MaxHeight = SystemParameters.PrimaryScreenHeight * 0.9;
            // WPF bindings format numbers and dates as en-US unless Language is set, so this
            // applies the current culture.
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

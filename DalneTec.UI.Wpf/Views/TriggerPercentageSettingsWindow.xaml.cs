/*
 * Hosts a percentage-settings dialog that reports accept or cancel through DialogResult. OK closes
 * the window only when the view model in DataContext validates its settings.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using DalneTec.UI.Wpf.ViewModels;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    public partial class TriggerPercentageSettingsWindow : RadWindow
    {
        public TriggerPercentageSettingsWindow()
        {
            InitializeComponent();
            
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        /// <summary>
        /// If DataContext is not a TriggerPercentageSettingsViewModel, or validation fails, the
        /// window stays open and DialogResult is left unset.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Validate the settings before closing
            if (DataContext is TriggerPercentageSettingsViewModel viewModel)
            {
                if (viewModel.ValidateSettings())
                {
                    // The caller of ShowDialog reads this true value as acceptance.
                    DialogResult = true;
                    Close();
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel skips validation and always closes with a false result.
            DialogResult = false;
            Close();
        }
    }
}

/*
 * Shows a dialog for editing gauge settings and formats its values in the current culture. OK
 * closes with DialogResult true only when the GaugeSettingsViewModel in DataContext passes
 * ValidateSettings; Cancel always closes with false.
 */
using System.Windows;
using System.Globalization;
using Telerik.Windows.Controls;
using System.Windows.Markup;
using DalneTec.UI.Wpf.ViewModels;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for GaugeSettingsWindow.xaml
    /// </summary>
    public partial class GaugeSettingsWindow : RadWindow
    {
        public GaugeSettingsWindow()
        {
            InitializeComponent();
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            GaugeSettingsViewModel viewModel = DataContext as GaugeSettingsViewModel;
            // If DataContext is not a GaugeSettingsViewModel or validation fails, OK does nothing
            // and the window stays open.
            if (viewModel is not null && viewModel.ValidateSettings())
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

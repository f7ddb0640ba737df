using Telerik.Windows.Controls;
using System.Windows;
using DalneTec.UI.Wpf.ViewModels;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for AddReportItemSettingsWindow.xaml
    /// </summary>
    public partial class AddReportItemSettingsWindow : RadWindow
    {
        public AddReportItemSettingsWindow()
        {
            InitializeComponent();
            this.Language =
                System.Windows.Markup.XmlLanguage.GetLanguage(
                    System.Globalization.CultureInfo.CurrentCulture.Name);
        }

        private void OKButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // DialogResult is set only when the settings validate; if they are invalid, the window
            // stays open so the user can correct them.
            var dataContext = this.DataContext as AddReportItemSettingsViewModel;
            if (dataContext != null)
            {
                bool validSettings = dataContext.ValidateSettings();
                if (validSettings)
                {
                    this.DialogResult = true;
                    this.Close();
                }
            }
        }

        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}

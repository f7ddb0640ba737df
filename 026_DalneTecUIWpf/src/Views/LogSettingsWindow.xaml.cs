using System.CodeDom.Compiler;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using DalneTec.UI.Wpf.ViewModels;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for LogSettingsWindow.xaml
    /// </summary>
    public partial class LogSettingsWindow : RadWindow
    {
        public LogSettingsWindow()
        {
            InitializeComponent();
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Set before validation, so a failed check leaves true in place while the window stays
            // open.
            DialogResult = true;
            if (DataContext is LogSettingsViewModel viewModel)
            {
                // Invalid settings keep the window open for correction.
                if (viewModel.ValidateSettings())
                {
                    Close();
                }
            }
            else
            {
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

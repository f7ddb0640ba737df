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
            // Set only when the window closes, so a failed check leaves no result in place while the
            // window stays open.
            if (DataContext is LogSettingsViewModel viewModel)
            {
                // Invalid settings keep the window open for correction.
                if (viewModel.ValidateSettings())
                {
                    DialogResult = true;
                    Close();
                }
            }
            else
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

using System.Globalization;
using System.Windows;
using System.Windows.Markup;

using DalneTec.UI.Wpf.ViewModels;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for CalculatedImageSettingsWindow.xaml
    /// </summary>
    public partial class CalculatedImageSettingsWindow
    {
        public CalculatedImageSettingsWindow()
        {
            InitializeComponent();
            // The element language follows the current culture so bindings format numbers and
            // dates the way the user expects; without it WPF formats with en-US.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
            Loaded += (s, e) =>
            {
                if (DataContext is CalculatedImageSettingsViewModel viewModel)
                {
                    // Subscribed on every Loaded, so a window that loads again adds a second
                    // handler.
                    viewModel.CloseRequest += Convolution_CloseRequest;
                }
            };
        }

        /// <summary>
        /// Handles the CloseRequest event of the ViewModel
        /// Closes this subwindow and sets the dialog result.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The dialog result to set.</param>
        private void Convolution_CloseRequest(object sender, bool e)
        {
            DialogResult = e;
            Close();
        }
    }
}

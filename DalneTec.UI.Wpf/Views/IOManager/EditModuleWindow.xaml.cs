/*
 * Shows a module edit window whose DataContext is supplied from outside. The close handler is
 * wired in OnLoaded because the DataContext is only known by then.
 */
using DalneTec.UI.Wpf.ViewModels;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views.IOManager
{
    public partial class EditModuleWindow : RadWindow
    {
        public EditModuleWindow()
        {
            InitializeComponent();

            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A DataContext that is not a MessageViewModel, or one assigned after loading, leaves
            // the window with no close handler.
            if (DataContext is MessageViewModel viewModel)
            {
                viewModel.CloseRequest += (o, r) =>
                {
                    DialogResult = r;
                    Close();
                };
            }
        }
    }
}

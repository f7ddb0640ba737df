/*
 * Shows a pair edit window with an externally supplied DataContext. If it is a MessageViewModel
 * when the window loads, its CloseRequest sets the dialog result and closes the window.
 */
using DalneTec.UI.Wpf.ViewModels;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views.IOManager
{
    public partial class EditPairWindow : RadWindow
    {
        public EditPairWindow()
        {
            InitializeComponent();

            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is MessageViewModel viewModel)
            {
                viewModel.CloseRequest += (o, r) =>
                {
                    // The request's argument becomes the result that the caller who opened this
                    // window sees.
                    DialogResult = r;
                    Close();
                };
            }
        }
    }
}

/*
 * Code-behind for a Telerik dialog window. It sets its display language from the current culture
 * and, once loaded, closes itself with whatever result its view model reports through
 * CloseRequest.
 */
using DalneTec.UI.Wpf.ViewModels;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ImportOldImageProSettings.xaml
    /// </summary>
    public partial class ImportOldImageProSettings : RadWindow
    {
        public ImportOldImageProSettings()
        {
            InitializeComponent();
            Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        }

        private void RadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The view model is read from DataContext only when the window loads, so it must be
            // assigned before then; any other type leaves no close handler attached.
            var dvm = (DataContext as ImportOldImageProSettingsViewModel);
            if (dvm != null)
            {
                dvm.CloseRequest += (obj, eventArgs) =>
                {
                    // The event argument becomes DialogResult before Close, so ShowDialog's caller
                    // receives the view model's result.
                    DialogResult = eventArgs;
                    Close();
                };
            }
            DataContext = dvm;
        }

    }
}

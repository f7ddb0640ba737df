/*
 * Dialog code-behind that creates its own GeneralSettingsViewModel with an exception dialog
 * service and closes with the result the view model sends through CloseRequest.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using Telerik.Windows.Controls;
using DalneTec.UI.Wpf.ViewModels.AssetMonitor;

namespace DalneTec.UI.Wpf.Views.AssetMonitor
{
    public partial class GeneralSettingsWindow : RadWindow
    {
        public GeneralSettingsWindow()
        {
            DataContext = new GeneralSettingsViewModel { ExceptionWindowDialog = new DialogService<ExceptionWindow>() };

            InitializeComponent();

            // Uses the current culture for XAML formatting instead of WPF's default en-US
            // language.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
            Loaded += (s, e) =>
            {
                var vm = DataContext as GeneralSettingsViewModel;
                if (vm != null)
                {
                    vm.CloseRequest += (o, r) =>
                    {
                        DialogResult = r;
                        Close();
                    };
                }
            };
        }
    }
}

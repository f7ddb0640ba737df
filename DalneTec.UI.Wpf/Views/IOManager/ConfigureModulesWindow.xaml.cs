/*
 * Code-behind for a Telerik dialog window that builds its own view model, gives it an exception
 * dialog service, binds to it, and closes itself with whatever result the view model reports
 * through its close request event.
 */
using System.Windows;
using DalneTec.UI.Wpf.ViewModels.IOManager;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views.IOManager
{
    /// <summary>
    /// Interaction logic for ConfigureModulesWindow.xaml
    /// </summary>
    public partial class ConfigureModulesWindow : RadWindow
    {
        public ConfigureModulesWindow()
        {
            var vm = new ConfigureModulesViewModel { ExceptionWindowDialog = new DialogService<ExceptionWindow>() };
            vm.CloseRequest += (o, e) =>
            {
                // The event argument becomes DialogResult before Close, so whoever opened the
                // window can read the outcome.
                DialogResult = e;
                Close();
            };
            // DataContext is set before InitializeComponent, so XAML bindings find the view model
            // as they load.
            DataContext = vm;

            InitializeComponent();

            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        }
    }
}

/*
 * Shows the group configuration dialog. Its view model gets services for opening the group editor
 * and the exception window, and is set as DataContext before InitializeComponent so the first
 * bindings find it.
 */
using System.Windows;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Controls;
using DalneTec.UI.Wpf.ViewModels.AssetMonitor;

namespace DalneTec.UI.Wpf.Views.AssetMonitor
{
    /// <summary>
    /// Interaction logic for ConfigureGroupsWindow.xaml
    /// </summary>
    public partial class ConfigureGroupsWindow : RadWindow
    {
        public ConfigureGroupsWindow()
        {
            var vm = new ConfigureGroupsViewModel();
            vm.EditGroupWindowDialog = new DialogService<EditGroupWindow>();
            vm.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            this.DataContext = vm;

            InitializeComponent();
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
            // After loading, a close request from the view model sets DialogResult to its value
            // and closes the window.
            Loaded += (s, e) =>
            {
                var model = this.DataContext as ConfigureGroupsViewModel;
                if (model != null)
                {
                    model.CloseRequest += (o, r) =>
                    {
                        DialogResult = r;
                        this.Close();
                    };
                }
            };
        }
    }
}

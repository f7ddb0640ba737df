/*
 * Hosts a module browser that gives its Root element a new BrowseModulesViewModel, leaving the
 * control's own DataContext to its parent. SelectedModule is a bindable dependency property with
 * no change callback, so this class never pushes it into the view model.
 */
using DalneTec.Devices.IOModules.Information;
using DalneTec.UI.Wpf.ViewModels.IOManager;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views.IOManager
{
    public partial class BrowseModulesControl : UserControl
    {
        public static readonly DependencyProperty SelectedModuleProperty =
            DependencyProperty.Register("SelectedModule", typeof(IModuleDetails), typeof(BrowseModulesControl), new FrameworkPropertyMetadata(null));

        public IModuleDetails SelectedModule
        {
            get { return (IModuleDetails)GetValue(SelectedModuleProperty); }
            set { SetValue(SelectedModuleProperty, value); }
        }

        public BrowseModulesControl()
        {
            InitializeComponent();
            // Uses the current culture for formatting in bindings.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);

            Root.DataContext = new BrowseModulesViewModel();
        }
    }
}

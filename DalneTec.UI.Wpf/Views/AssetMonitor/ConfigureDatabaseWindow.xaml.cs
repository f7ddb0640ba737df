/*
 * Code-behind for a settings dialog that creates its own ConfigureDatabaseViewModel with an
 * exception dialog service, mirrors the password between view model and PasswordBox, and closes
 * with the result the view model's CloseRequest sends.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using Telerik.Windows.Controls;
using DalneTec.UI.Wpf.ViewModels.AssetMonitor;

namespace DalneTec.UI.Wpf.Views.AssetMonitor
{
    public partial class ConfigureDatabaseWindow : RadWindow
    {
        public ConfigureDatabaseWindow()
        {
            DataContext = new ConfigureDatabaseViewModel {ExceptionWindowDialog = new DialogService<ExceptionWindow>()};

            InitializeComponent();

            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
            Loaded += (s, e) =>
            {
                var vm = DataContext as ConfigureDatabaseViewModel;
                if (vm != null)
                {
                    // PasswordBox.Password cannot be bound, so it is copied in here and copied
                    // back in the PasswordChanged handler; this assignment raises that handler
                    // once.
                    PasswordBox.Password = vm.Password;
                    vm.CloseRequest += (o, r) =>
                    {
                        DialogResult = r;
                        Close();
                    };
                }
            };

            PasswordBox.PasswordChanged += (s, e) =>
            {
                var vm = DataContext as ConfigureDatabaseViewModel;
                if (vm != null)
                {
                    vm.Password = PasswordBox.Password;
                }
            };
        }
    }
}

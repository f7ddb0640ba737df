/*
 * Shows the alarm configuration dialog. Its view model gets an exception dialog service and is set
 * as DataContext before the XAML loads, and the window closes with the result the view model
 * sends.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Globalization;
using Telerik.Windows.Controls;
using DalneTec.UI.Wpf.ViewModels.AssetMonitor;

namespace DalneTec.UI.Wpf.Views.AssetMonitor
{
    /// <summary>
    /// Interaction logic for ConfigureAlarmsWindow.xaml
    /// </summary>
    public partial class ConfigureAlarmsWindow : RadWindow
    {
        #region Constructor
        public ConfigureAlarmsWindow()
        {
            var cms = new ConfigureAlarmsViewModel();
            cms.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            this.DataContext = cms;
            InitializeComponent();
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
            // Subscribes to CloseRequest once the window has loaded. DialogResult is set from the
            // request before Close, so the caller sees that value.
            Loaded += (s, e) =>
            {
                var vm = this.DataContext as ConfigureAlarmsViewModel;
                if (vm != null)
                {
                    vm.CloseRequest += (o, r) =>
                    {
                        DialogResult = r;
                        this.Close();
                    };
                }
            };
        }
        #endregion
    }
}

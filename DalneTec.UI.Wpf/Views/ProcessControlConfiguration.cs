/*
 * A process-control configuration window bound to its own ProcessControlConfigurationViewModel. It
 * closes with the result the view model sends through CloseRequest, and the view model refreshes
 * only while the window is open.
 */
using DalneTec.UI.Wpf.ViewModels.ProcessControl;
using System.Windows;
using System.Globalization;
using System.Windows.Markup;
using Telerik.Windows.Controls;
using DalneTec.Common;
using System.Windows.Forms;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ProcessControlConfiguration.xaml
    /// </summary>
    public partial class ProcessControlConfiguration : RadWindow
    {
        private ProcessControlConfigurationViewModel _vm;

        public ProcessControlConfiguration()
        {
            InitializeComponent();
            var vm = new ProcessControlConfigurationViewModel();
            this.DataContext = vm;
            vm.CloseRequest += (obj, eventArgs) =>
            {
                this.DialogResult = eventArgs;
                this.Close();
            };
            // Caps the window at 90% of the primary screen height, so a screen 1080 high allows at
            // most 972.
            MaxHeight = SystemParameters.PrimaryScreenHeight * 0.9;
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
            vm.StartRefresh();
            _vm = vm;
        }

        protected override bool OnClosing()
        {
            // Stops the refresh started in the constructor before the view model is disposed.
            _vm.StopRefresh();
            _vm.Dispose();
            return base.OnClosing();
        }
    }
}

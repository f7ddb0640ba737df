/*
 * Code-behind for a Telerik dialog window that creates its view model, closes with the result the
 * view model sends through its close request event, and caps its height to the primary screen.
 */
using System.Windows;
using DalneTec.UI.Wpf.ViewModels.IOManager;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views.IOManager
{
    /// <summary>
    /// Interaction logic for ConfigurePairsWindow.xaml
    /// </summary>
    public partial class ConfigurePairsWindow : RadWindow
    {
        public ConfigurePairsWindow()
        {
            // The exception dialog service is set here, so the view model can show errors in an
            // exception window.
            var vm = new ConfigurePairsViewModel { ExceptionWindowDialog = new DialogService<ExceptionWindow>() };
            vm.CloseRequest += (o, e) =>
            {
                DialogResult = e;
                Close();
            };
            DataContext = vm;
            // Limits the window to 90% of the primary screen height; on a screen 1080 units high,
            // MaxHeight is 972.
            MaxHeight = System.Windows.SystemParameters.PrimaryScreenHeight * 0.9;
            InitializeComponent();

            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        }
    }
}

/*
 * Builds a Modbus configuration dialog around a new ConfigureModbusViewModel that carries an
 * exception dialog service. The window closes itself when the view model raises CloseRequest.
 */
using Telerik.Windows.Controls;
using System.Globalization;
using System.Windows.Markup;
using DalneTec.UI.Wpf.ViewModels.IOManager;

namespace DalneTec.UI.Wpf.Views.IOManager
{
    public partial class ConfigureModbusWindow : RadWindow
    {
        public ConfigureModbusWindow()
        {
            var viewModel = new ConfigureModbusViewModel()
            {
                ExceptionWindowDialog = new DialogService<ExceptionWindow>()
            };

            viewModel.CloseRequest += (o, e) =>
            {
                // The event argument becomes the DialogResult that the caller who opened the
                // window reads.
                DialogResult = e;
                Close();
            };

            InitializeComponent();
            DataContext = viewModel;
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }
    }
}

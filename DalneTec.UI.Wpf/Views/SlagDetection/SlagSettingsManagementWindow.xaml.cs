/*
 * Dialog that builds its own SlagSettingsManagementWindowViewModel, closes with the result the
 * view model requests, and hands it dialog services for the open/save window and the exception
 * window.
 */
using System.Windows;
using DalneTec.UI.Wpf.ViewModels.SlagDetection;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views.SlagDetection;

public partial class SlagSettingsManagementWindow
{
    public SlagSettingsManagementWindow()
    {
        InitializeComponent();
        Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);

        var viewModel = new SlagSettingsManagementWindowViewModel();
        viewModel.CloseRequest += (sender, args) =>
        {
            DialogResult = args;
            Close();
        };
        viewModel.OpenSaveSettingsWindow = new DialogService<SlagSettingsOpenSaveWindow>();
        viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
        // DataContext is set last, once the close handler and the services are in place.
        DataContext = viewModel;
    }
}

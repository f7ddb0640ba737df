/*
 * Code-behind for a settings dialog that, once loaded, takes its view model from DataContext,
 * refreshes its device list and handles the view model's requests. Messages are shown in a
 * RadMessageBox centred on the application's main window, and a close request sets DialogResult
 * and closes the window.
 */
using System.Windows;
using DalneTec.UI.Wpf.ViewModels;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
/// Interaction logic for MediaStreamSettingsWindow.xaml
/// </summary>
public partial class MediaStreamSettingsWindow
{
    public MediaStreamSettingsWindow()
    {
        InitializeComponent();
    }

    private void MediaStreamSettingsWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // The DataContext is set outside this class, and when it is not a
        // MediaStreamSettingsViewModel the cast gives null and nothing is wired up.
        var vm = DataContext as MediaStreamSettingsViewModel;

        if (vm != null)
        {
            vm.RefreshDeviceList();

            vm.MessageBoxRequest += ViewModel_MessageBoxRequest;

            vm.CloseRequest += this.OnCloseRequest;
        }
    }

    private void ViewModel_MessageBoxRequest(object sender, string e)
    {
        var dlg = new RadMessageBox
        {
            Owner = Application.Current.MainWindow,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            CancelButtonVisibility = Visibility.Collapsed
        };
        dlg.DisplayDialog(e);
    }

    private void OnCloseRequest(object? sender, bool e)
    {
        // The view model's flag becomes the dialog result before the window closes.
        DialogResult = e;
        Close();
    }
}

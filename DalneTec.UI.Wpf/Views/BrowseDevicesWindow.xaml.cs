/*
 * A RadWindow that creates its own BrowseDevicesViewModel and wires its dialog services, message
 * requests and close request before loading the XAML. It loads device configurations once the
 * window has loaded. A message request shows a message box owned by the window, and a close
 * request closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using DalneTec.UI.Wpf.ViewModels;


namespace DalneTec.UI.Wpf.Views;
/// <summary>
/// Interaction logic for BrowseDevicesWindow.xaml
/// </summary>
public partial class BrowseDevicesWindow : Telerik.Windows.Controls.RadWindow
{

    #region Class Data Members
    private readonly BrowseDevicesViewModel _viewModel;
    #endregion

    #region Constructor
    public BrowseDevicesWindow()
    {
        _viewModel = new BrowseDevicesViewModel(false);

        _viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
        _viewModel.MessageBoxRequest += (sender, e) => { ShowMessageBox(e); };
        _viewModel.AddDeviceWindowDialog = new DialogService<AddDeviceWindow>();
        _viewModel.CloseRequest += (obj, eventArgs) => { this.Close(); };
        // The DataContext is set before InitializeComponent, so bindings declared in XAML resolve
        // against this view model from the start.
        this.DataContext = _viewModel;

        this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);

        InitializeComponent();
    }

    #endregion

    #region Event Handling
    private void ShowMessageBox(string message)
    {
        var radMsgBox = new RadMessageBox
        {
            Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            CancelButtonVisibility = Visibility.Collapsed
        };

        radMsgBox.DisplayDialog(message);
    }
    private void RadWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // Loading waits for the window to be shown, and the dialog services assigned in the
        // constructor are already available to it.
        _viewModel.LoadDeviceConfigurations();
    }

    private void RadWindow_Unloaded(object sender, RoutedEventArgs e)
    {
        _viewModel.MessageBoxRequest -= (a, b) => { ShowMessageBox(b); };

        _viewModel.CloseRequest -= (obj, eventArgs) => { this.Close(); };
    }
    #endregion
}

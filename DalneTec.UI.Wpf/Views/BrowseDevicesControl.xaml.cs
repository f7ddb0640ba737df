/*
 * A user control that takes its BrowseDevicesViewModel from its DataContext rather than creating
 * one. On load it keeps that view model, subscribes to its message requests and gives it dialog
 * services for exception and add-device windows. On unload it drops the message subscription, and
 * each requested message appears in a RadMessageBox owned by this control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalneTec.UI.Wpf.ViewModels;

namespace DalneTec.UI.Wpf.Views;
/// <summary>
/// Interaction logic for BrowseDevicesControl.xaml
/// </summary>
public partial class BrowseDevicesControl : UserControl
{
    #region Class Data Members
    /// <summary>
    /// Set only in the Loaded handler when the DataContext is a BrowseDevicesViewModel; otherwise
    /// it stays null, which the Unloaded handler checks.
    /// </summary>
    private BrowseDevicesViewModel _viewModel;
    #endregion

    #region Constructor
    public BrowseDevicesControl()
    {
        InitializeComponent();

        // Bindings in this control then format numbers and dates by the user's current culture
        // rather than the WPF default language.
        this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
    }
    #endregion

    #region Event Handling
    private void ShowMessageBox(string message)
    {
        // The box is centered on this control and its cancel button is collapsed.
        var radMsgBox = new RadMessageBox
        {
            Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            CancelButtonVisibility = Visibility.Collapsed
        };

        radMsgBox.DisplayDialog(message);
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is BrowseDevicesViewModel viewModel)
        {
            _viewModel = viewModel;

            // Paired with the removal in Unloaded, so the view model stops raising messages into
            // this control once it leaves the visual tree.
            _viewModel.MessageBoxRequest += OnMessageBoxRequest;
            _viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            _viewModel.AddDeviceWindowDialog = new DialogService<AddDeviceWindow>();
        }
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        if (_viewModel != null)
        {
            _viewModel.MessageBoxRequest -= OnMessageBoxRequest;
        }
    }

    private void OnMessageBoxRequest(object sender, string message)
    {
        ShowMessageBox(message);
    }

    private void ConnectedDeviceGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
    }

    #endregion

    #region Member Methods

    #endregion
}

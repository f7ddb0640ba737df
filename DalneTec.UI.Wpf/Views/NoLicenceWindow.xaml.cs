using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using DalneTec.UI.Wpf.ViewModels;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
/// No License Message Box
/// </summary>
public partial class NoLicenceWindow : IDisposable
{
    // Reference to the viewmodel
    private readonly NoLicenseWindowViewModel _viewModel;

    /// <summary>
    /// The language is set before InitializeComponent, so bindings that format values use the
    /// current culture from the start.
    /// </summary>
    public NoLicenceWindow(NoLicenseWindowViewModel viewModel)
    {
        Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        InitializeComponent();

        // A null view model is rejected before any event is subscribed, so the handlers are never
        // left half wired.
        _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

        DataContext = _viewModel;

        _viewModel.MessageBoxRequest += ShowMessageBox;
        _viewModel.CloseRequest += OnClose;
    }

    /// <summary>
    /// Signal to close this window
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnClose(object? sender, bool e)
    {
        DialogResult = e;
        Close();
    }

    /// <summary>
    /// Simple message box with predefined buttons
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="message"></param>
    private void ShowMessageBox(object? sender, string message)
    {
        // Unlike the other windows, this message box is owned by and centred on this window.
        var dlg = new RadMessageBox
        {
            Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            CancelButtonVisibility = Visibility.Collapsed
        };
        dlg.DisplayDialog(message);
    }

    /// <summary>
    /// Dispose only unsubscribes from the view model events and does not close the window. The null
    /// check guards against a view model that was never assigned.
    /// </summary>
    public void Dispose()
    {
        if (_viewModel != null)
        {
            _viewModel.CloseRequest -= OnClose;
            _viewModel.MessageBoxRequest -= ShowMessageBox;
        }
    }
}

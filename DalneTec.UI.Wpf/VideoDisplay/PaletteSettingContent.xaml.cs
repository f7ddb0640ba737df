/*
 * Closes this palette dialog when its view model asks to. On load it subscribes to the view
 * model's close request and uses the flag it carries as the dialog result, and on unload it
 * unsubscribes.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.VideoDisplay;

/// <summary>
/// Interaction logic for PaletteSettingContent.xaml
/// </summary>
public partial class PaletteSettingContent : RadWindow
{
    PaletteSettingVM _viewModel;

    public PaletteSettingContent()
    {
        InitializeComponent();
    }

    private void OnCloseRequest(object? sender, bool e)
    {
        DialogResult = e;
        Close();
    }

    private void RadWindow_Loaded(object sender, RoutedEventArgs e)
    {
        _viewModel = DataContext as PaletteSettingVM;
        if (_viewModel != null)
        {
            _viewModel.CloseRequest += OnCloseRequest;
        }
    }

    private void RadWindow_Unloaded(object sender, RoutedEventArgs e)
    {
        if (_viewModel != null)
        {
            // Detaching here pairs with the subscription made on load, so loading the window again
            // does not attach the handler twice.
            _viewModel.CloseRequest -= OnCloseRequest;
            _viewModel = null;
        }
    }
}

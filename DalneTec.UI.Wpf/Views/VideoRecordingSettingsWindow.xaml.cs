/*
 * Shows video recording settings in a Telerik window that its view model can close. On load it
 * takes the view model from the data context and subscribes to its close request; on unload it
 * unsubscribes and drops the reference. The request's flag becomes the dialog result before
 * closing.
 */
using System.Windows;
using DalneTec.UI.Wpf.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows;
using System.Globalization;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
/// Interaction logic for VideoRecordingSettingsWindow.xaml
/// </summary>
public partial class VideoRecordingSettingsWindow : RadWindow
{
    private VideoRecordingSettingsViewModel _viewModel;

    public VideoRecordingSettingsWindow()
    {
        // Caps the height at 90% of the primary screen, e.g. 972 units for a screen 1080 high.
        MaxHeight = SystemParameters.PrimaryScreenHeight * 0.9;
        InitializeComponent();
        Language =
            XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
    }

    void OnCloseRequest(object sender, bool e)
    {
        DialogResult = e == true;
        Close();
    }

    private void RadWindow_Loaded(object sender, RoutedEventArgs e)
    {
        _viewModel = DataContext as VideoRecordingSettingsViewModel;
        if (_viewModel != null) _viewModel.CloseRequest += OnCloseRequest;
    }

    private void RadWindow_Unloaded(object sender, RoutedEventArgs e)
    {
        if (_viewModel != null)
        {
            _viewModel.CloseRequest -= OnCloseRequest;
            _viewModel = null;
        }
    }
}

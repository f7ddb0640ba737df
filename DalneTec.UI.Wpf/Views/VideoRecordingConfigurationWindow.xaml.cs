/*
 * Telerik window for video recording settings that binds to a view model it creates itself, limits
 * its height to the primary screen and shows text in the current culture.
 */
using DalneTec.UI.Wpf.ViewModels;
using Telerik.Windows.Controls;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views;

public partial class VideoRecordingConfigurationWindow : RadWindow
{
    private readonly VideoRecordingConfigurationViewModel _videoRecordingConfigurationVM;

    public VideoRecordingConfigurationWindow()
    {
        InitializeComponent();

        _videoRecordingConfigurationVM = new();
        DataContext = _videoRecordingConfigurationVM;

        // Dynamically set MaxHeight based on 90% of the screen's height
        MaxHeight = SystemParameters.PrimaryScreenHeight * 0.9;

        // Set UI Language
        Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        // The view model is disposed before the window closes, so it must not be used after this
        // handler runs.
        _videoRecordingConfigurationVM.Dispose();
        Close();
    }
}

/*
 * Hosts the recording settings window, whose DataContext is a RecordingSettingContentVM supplied
 * from outside. On Loaded it subscribes to the view model's CloseRequest; a request sets
 * DialogResult and closes the window. On Unloaded it unsubscribes without disposing the view
 * model.
 */
using Telerik.Windows.Controls;
using System.Windows;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    /// <summary>
    /// Interaction logic for RecordingSettingContent.xaml
    /// </summary>
    public partial class RecordingSettingContent : RadWindow
    {
        public RecordingSettingContent()
        {
            InitializeComponent();
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);

        }
        private void OnCloseRequest(object? sender, bool e)
        {
            DialogResult = e;
            Close();
        }

        private RecordingSettingContentVM? _viewModel;
        private void RadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // A DataContext of any other type leaves no subscription, and close requests then go
            // unhandled.
            _viewModel = DataContext as RecordingSettingContentVM;
            if (_viewModel != null)
            {
                _viewModel.CloseRequest += OnCloseRequest;
            }
        }

        private void RadWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.CloseRequest -= OnCloseRequest;
                // Don't dispose here as the VM is owned by the caller, not the window.
                _viewModel = null;
            }
        }
    }
}

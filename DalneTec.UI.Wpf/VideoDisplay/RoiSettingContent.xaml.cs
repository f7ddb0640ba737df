/*
 * Shows a dialog whose close and DialogResult are driven by its RoiSettingVM DataContext: the
 * CloseRequest handler is attached on Loaded and detached on Unloaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using Telerik.Windows.Controls;
using static System.Net.Mime.MediaTypeNames;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    public partial class RoiSettingContent : RadWindow
    {
        private RoiSettingVM _viewModel = null;
        public RoiSettingContent()
        {
            InitializeComponent();
            // WPF formats bindings as en-US unless Language is set, so this applies the current
            // culture.
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }
        void OnCloseRequest(object sender, bool e)
        {
            // The event's bool becomes the ShowDialog result the caller reads.
            this.DialogResult = e;
            this.Close();
        }

        private void RadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Any other DataContext leaves CloseRequest unhandled.
            _viewModel = this.DataContext as RoiSettingVM;
            if (_viewModel != null)
            {
                _viewModel.CloseRequest += OnCloseRequest;
            }
        }

        private void RadWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                // Unsubscribing stops a longer-lived view model from holding this window.
                _viewModel.CloseRequest -= OnCloseRequest;
                _viewModel = null;
            }
        }
    }
}

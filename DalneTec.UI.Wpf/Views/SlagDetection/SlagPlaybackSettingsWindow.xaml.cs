/*
 * Closes when its view model asks. On Loaded, if the data context is a
 * SlagPlaybackSettingsWindowViewModel, each CloseRequest sets DialogResult to the event's argument
 * and closes the window. Language is set from the current culture so bindings format values for
 * the user's locale.
 */
using System.Windows;
using System.Globalization;
using System.Windows.Markup;
using DalneTec.UI.Wpf.ViewModels.SlagDetection;

namespace DalneTec.UI.Wpf.Views.SlagDetection
{
    /// <summary>
    /// Interaction logic for SlagPlaybackSettingsWindow.xaml
    /// </summary>
    public partial class SlagPlaybackSettingsWindow
    {
        public SlagPlaybackSettingsWindow()
        {
            InitializeComponent();

            Language =
                     XmlLanguage.GetLanguage(
                     CultureInfo.CurrentCulture.Name);
        }                

        private void RadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            SlagPlaybackSettingsWindowViewModel slagPlaybackSettingsWindowViewModel =
                DataContext as SlagPlaybackSettingsWindowViewModel;

            // A missing or differently typed data context is ignored, and the window then gets no
            // close handler from its view model.
            if (slagPlaybackSettingsWindowViewModel != null)
            {
                slagPlaybackSettingsWindowViewModel.CloseRequest += (obj, eventArgs) =>
                {
                    DialogResult = eventArgs;
                    Close();
                };
            }
        }
    }
}

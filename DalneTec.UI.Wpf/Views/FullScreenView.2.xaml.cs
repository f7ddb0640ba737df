/*
 * Binds a window to the video display view model it receives and closes it on Escape or a
 * path-button click.
 */
using System.Windows;
using System.Windows.Input;
using DalneTec.UI.Wpf.ViewModels;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for FullScreenView.xaml
    /// </summary>
    public partial class FullScreenView : Window
    {
        public FullScreenView(VideoDisplayControlViewModel videoDisplayControlVM)
        {
            InitializeComponent();
            this.DataContext = videoDisplayControlVM;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled in the tunneling preview phase, so Escape closes the window before focused
            // children see the key.
            if (e.Key == Key.Escape)
                this.Close();
        }

        private void RadPathButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

/*
 * WPF user control whose content comes entirely from its companion XAML markup.
 */
using System.Windows.Controls;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    public partial class PlaybackControlPluginContent : UserControl
    {
        public PlaybackControlPluginContent()
        {
            // Loads the XAML-declared elements; without this call the control shows nothing.
            InitializeComponent();
        }
    }
}

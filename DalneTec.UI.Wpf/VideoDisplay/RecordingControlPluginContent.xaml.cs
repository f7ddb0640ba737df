/*
 * WPF user control whose content is defined in XAML; the code-behind only loads it.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    /// <summary>
    /// Interaction logic for RecordingControlPluginContent.xaml
    /// </summary>
    public partial class RecordingControlPluginContent : UserControl
    {
        public RecordingControlPluginContent()
        {
            // Loads the XAML; named elements are null before this call.
            InitializeComponent();
        }
    }
}

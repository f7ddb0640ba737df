/*
 * WPF user control code-behind whose constructor only builds the content declared in its XAML
 * markup.
 */
using System.Windows.Controls;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    /// <summary>
    /// Interaction logic for RoiControlPluginContent.xaml
    /// </summary>
    public partial class RoiControlPluginContent : UserControl
    {
        public RoiControlPluginContent()
        {
            // Named elements from the XAML stay null until this call creates them.
            InitializeComponent();
        }
    }
}

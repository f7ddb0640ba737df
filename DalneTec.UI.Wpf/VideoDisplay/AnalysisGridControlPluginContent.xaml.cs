/*
 * WPF user control whose code-behind only loads its XAML-defined content and adds no other
 * behaviour.
 */
using System.Windows.Controls;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    /// <summary>
    /// Interaction logic for AnalysisGridControlPluginContent.xaml
    /// </summary>
    public partial class AnalysisGridControlPluginContent : UserControl
    {
        public AnalysisGridControlPluginContent()
        {
            // Builds the elements from the companion XAML, so named elements are null until this
            // runs.
            InitializeComponent();
        }
    }
}

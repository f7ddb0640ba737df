using System.Windows.Controls;

namespace DalneTec.UI.Wpf.Views.ROIFunctions;

public partial class AnchorBasedRegionTracking : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AnchorBasedRegionTracking"/> class.
    /// </summary>
    public AnchorBasedRegionTracking()
    {
        // Loads the XAML-defined layout; this control has no code-behind logic.
        InitializeComponent();
    }
}

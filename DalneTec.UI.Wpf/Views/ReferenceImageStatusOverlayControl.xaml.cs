/*
 * Code-behind for the reference image status overlay; its constructor only loads the XAML, so all
 * behaviour lives in markup.
 */
using System.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ReferenceImageStatusOverlayControl.xaml
    /// </summary>
    public partial class ReferenceImageStatusOverlayControl : UserControl
    {
        public ReferenceImageStatusOverlayControl()
        {
            InitializeComponent();
        }
    }
}

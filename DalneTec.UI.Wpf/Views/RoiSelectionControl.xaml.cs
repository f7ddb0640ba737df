using System.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for RoiSelectionControl.xaml
    /// </summary>
    public partial class RoiSelectionControl : UserControl
    {
        /// <summary>
        /// Builds the visual tree declared in RoiSelectionControl.xaml; no further setup.
        /// </summary>
        public RoiSelectionControl()
        {
            InitializeComponent();
        }
    }
}

using System.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for RoiLabelControl.xaml
    /// </summary>
    public partial class RoiLabelControl : UserControl
    {
        /// <summary>
        /// Builds the visual tree declared in RoiLabelControl.xaml; no further setup.
        /// </summary>
        public RoiLabelControl()
        {
            InitializeComponent();
        }
    }
}

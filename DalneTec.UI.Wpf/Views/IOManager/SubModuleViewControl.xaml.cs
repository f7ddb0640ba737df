/*
 * Hosts the layout declared in its XAML; the constructor only loads that markup through
 * InitializeComponent.
 */
using Telerik.Windows.Controls.Docking;

namespace DalneTec.UI.Wpf.Views.IOManager
{
    /// <summary>
    /// Interaction logic for SubModuleViewControl.xaml
    /// </summary>
    public partial class SubModuleViewControl : System.Windows.Controls.UserControl
    {
        public SubModuleViewControl()
        {
            InitializeComponent();

        }
    }
}

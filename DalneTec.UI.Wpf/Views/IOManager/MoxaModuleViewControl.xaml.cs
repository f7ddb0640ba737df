/*
 * Code-behind for a user control that only loads its XAML; it sets no data context or language, so
 * it inherits both from its parent.
 */
using System.Windows.Controls;

namespace DalneTec.UI.Wpf.Views.IOManager
{
    /// <summary>
    /// Interaction logic for MoxaModuleViewControl.xaml
    /// </summary>
    public partial class MoxaModuleViewControl : UserControl
    {
        public MoxaModuleViewControl()
        {
            InitializeComponent();
        }
    }
}

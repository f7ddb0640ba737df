/*
 * Only loads its XAML layout; unlike the other views here, it does not set Language from the
 * current culture.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for LogConfigurationControl.xaml
    /// </summary>
    public partial class LogConfigurationControl : UserControl
    {
        public LogConfigurationControl()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind that only loads the video cross-cursor control's markup and holds no logic or state.
 */
using System.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for VideoCrossCursorControl.xaml
    /// </summary>
    public partial class VideoCrossCursorControl : UserControl
    {
        public VideoCrossCursorControl()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind that only loads the rectangle ROI editor's XAML layout.
 */
using System.Windows;

namespace DalneTec.UI.Wpf.Views
{
    public partial class RectangleRoiEditorControl
    {
        public RectangleRoiEditorControl()
        {
            InitializeComponent();
        }

    }
}

/*
 * Loads the control's XAML layout, then sets Language from the current culture so bindings format
 * numbers and dates by it rather than by WPF's default en-US.
 */
using System.CodeDom.Compiler;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for IsothermPaletteEditor.xaml
    /// </summary>
    public partial class IsothermPaletteEditor : UserControl
    {
        public IsothermPaletteEditor()
        {
            InitializeComponent();
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }
    }
}

/*
 * Code-behind for a user control that only loads its XAML and sets Language from the current
 * culture, so bindings format values by that culture's rules.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using System.Drawing.Drawing2D;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for IsothermGroupControl.xaml
    /// </summary>
    public partial class IsothermGroupControl : UserControl
    {
        public IsothermGroupControl()
        {
            InitializeComponent();
            Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        }
    }
}

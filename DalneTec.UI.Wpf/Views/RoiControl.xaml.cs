/*
 * Control that only loads its XAML and sets the WPF language to the current culture for
 * formatting.
 */
using System.Windows.Controls;

namespace DalneTec.UI.Wpf.Views;
/// <summary>
/// Interaction logic for RoiControl.xaml
/// </summary>
public partial class RoiControl : UserControl
{
    public RoiControl()
    {
        InitializeComponent();
        Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
    }
}

/*
 * Code-behind for a user control that loads its XAML and sets Language to the current culture,
 * which bindings then use when formatting values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for LayoutFinishedPage.xaml
    /// </summary>
    public partial class LayoutFinishedPage : UserControl
    {
        public LayoutFinishedPage()
        {
            InitializeComponent();
            Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        }
    }
}

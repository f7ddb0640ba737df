/*
 * Hosts video content laid out in XAML, first setting the element language from the current
 * culture.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    public partial class VideoControl : UserControl
    {
        public VideoControl()
        {
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
            InitializeComponent();
        }
    }
}

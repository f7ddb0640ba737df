/*
 * A WPF user control that loads its XAML and formats bound values with the current culture.
 */
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    public partial class AnalysisGridControl : UserControl
    {
        public AnalysisGridControl()
        {
            InitializeComponent();
            // WPF defaults Language to en-US, so without this, bound numbers and dates would
            // ignore the user's culture.
            Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        }
    }
}

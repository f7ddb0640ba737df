/*
 * Code-behind for the export wizard's summary page. It loads its XAML, then takes its language
 * from the current culture.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views;

public partial class ExportWizardSummaryPage
{
    public ExportWizardSummaryPage()
    {
        InitializeComponent();
        Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
    }
}

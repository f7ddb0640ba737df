/*
 * Export wizard file format page. It loads its XAML and applies the current culture's language.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views;

public partial class ExportWizardFileFormatPage
{
    public ExportWizardFileFormatPage()
    {
        InitializeComponent();
        Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
    }
}

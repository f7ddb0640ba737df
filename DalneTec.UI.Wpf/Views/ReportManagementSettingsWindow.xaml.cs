/*
 * Report settings dialog whose only code sets DialogResult to true on OK and false on Cancel
 * before closing, so the caller learns which button was pressed.
 */
using System.Windows;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views;
/// <summary>
/// Interaction logic for ReportManagementSettingsWindow.xaml
/// </summary>
public partial class ReportManagementSettingsWindow : RadWindow
{
    public ReportManagementSettingsWindow()
    {
        InitializeComponent();
        Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
    }

    private void OKButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();

    }

}

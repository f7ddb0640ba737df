/*
 * Profile settings dialog whose OK and Cancel handlers close it with DialogResult true or false,
 * so the caller can tell which button ended it.
 */
using System.Windows;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views;
/// <summary>
/// Interaction logic for ProfileSettingsWindow.xaml
/// </summary>
public partial class ProfileSettingsWindow : RadWindow
{
    public ProfileSettingsWindow()
    {
        // Culture is applied before InitializeComponent here, so the XAML loads with it.
        Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        InitializeComponent();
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

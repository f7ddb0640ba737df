/*
 * Code-behind for a window that closes when its button is clicked. After loading its XAML, it sets
 * its language from the current culture.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views;

public partial class ExceptionWindow
{
    public ExceptionWindow()
    {
        InitializeComponent();
        Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
    }

    private void RadButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}

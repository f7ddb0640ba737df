/*
 * A user control for a database recording item whose only code-behind work is setting its language
 * to the current culture before loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
/// Interaction logic for DBRecordingItem.xaml
/// </summary>
public partial class DBRecordingItem : UserControl
{
    public DBRecordingItem()
    {
        this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);

        InitializeComponent();
    }


}

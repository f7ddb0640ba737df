/*
 * Code-behind for a user control whose only logic loads its XAML content and sets its Language
 * from the current culture's name.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
/// Interaction logic for PlaybackInformation.xaml
/// </summary>
public partial class PlaybackInformation : UserControl
{
    public PlaybackInformation()
    {
        InitializeComponent();
        Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
    }
}

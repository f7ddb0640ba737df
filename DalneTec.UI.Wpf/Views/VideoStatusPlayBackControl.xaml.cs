/*
 * Loads the playback status control's XAML, then sets its WPF language from the current culture so
 * bound values format for it.
 */
using System.Windows.Controls;
using System.Windows.Markup;
using System.Globalization;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
/// Interaction logic for VideoStatusPlayBackControl.xaml
/// </summary>
public partial class VideoStatusPlayBackControl : UserControl
{
    public VideoStatusPlayBackControl()
    {
        InitializeComponent();
        Language =
            XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
    }
}

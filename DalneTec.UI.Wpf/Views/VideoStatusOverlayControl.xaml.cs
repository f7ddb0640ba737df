/*
 * Loads the video status overlay's XAML, then sets its WPF language from the current culture so
 * bound values format for it.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
/// Interaction logic for VideoStatusOverlayControl.xaml
/// </summary>
public partial class VideoStatusOverlayControl : UserControl
{
    public VideoStatusOverlayControl()
    {
        InitializeComponent();
        Language =
            XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
    }
}

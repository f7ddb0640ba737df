/*
 * Loads the live video status control's XAML, then sets its WPF language from the current culture
 * so bound values format for it.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
/// Interaction logic for VideoStatusLiveControl.xaml
/// </summary>
public partial class VideoStatusLiveControl : UserControl
{
    public VideoStatusLiveControl()
    {
        InitializeComponent();
        Language =
            XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
    }
}

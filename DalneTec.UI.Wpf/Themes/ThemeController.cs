using System.Windows.Media;
using DalneTec.Common.Enumerations;

namespace DalneTec.UI.Wpf.Themes;

/// <summary>
/// The theme style the application runs with, which the views read to pick their chart themes and colours.
/// </summary>
public static class ThemeController
{
    public static ThemeStyle CurrentTheme { get; private set; }

    public static Color MainBorderBrush => CurrentTheme == ThemeStyle.Dark ? Color.FromRgb(0x3F, 0x3F, 0x46) : Color.FromRgb(0xCC, 0xCE, 0xDB);

    public static void ApplyThemeStyle(ThemeStyle themeStyle)
    {
        CurrentTheme = themeStyle;
    }

    /// <summary>
    /// Lays the Garsatec resources over the applied theme, as the licence activation does when the client changes.
    /// </summary>
    public static void UpdateGarsatecTheme()
    {
        System.Windows.Application.Current.Resources.MergedDictionaries.Add(
            new System.Windows.ResourceDictionary() { Source = new System.Uri("/ImagePro;component/GarsatecResource.xaml", System.UriKind.RelativeOrAbsolute) });
    }
}

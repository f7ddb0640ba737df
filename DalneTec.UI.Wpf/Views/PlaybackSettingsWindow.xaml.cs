/*
 * Code-behind for a playback settings RadWindow whose OK and Cancel buttons close it, setting
 * DialogResult to true or false so the caller can tell acceptance from dismissal.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
/// Interaction logic for PlaybackSettingsWindow.xaml
/// </summary>
public partial class PlaybackSettingsWindow : RadWindow
{
    public PlaybackSettingsWindow()
    {
        InitializeComponent();
        Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);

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

/*
 * Loads the control's XAML content, then sets its WPF language from the current culture so
 * bindings format values for that culture.
 */
using System.Globalization;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
/// Interaction logic for VideoRecordingConfigurationControl.xaml
/// </summary>
public partial class VideoRecordingConfigurationControl
{
    public VideoRecordingConfigurationControl()
    {
        InitializeComponent();
        Language =
            XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
    }
}

/*
 * Window closed by its view model: the value carried by CloseRequest becomes the DialogResult.
 */
using DalneTec.UI.Wpf.ViewModels;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views;
/// <summary>
/// Interaction logic for RecordingSettingsWindow.xaml
/// </summary>
public partial class RecordingSettingsWindow : RadWindow
{
    public RecordingSettingsWindow()
    {
        InitializeComponent();
        Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        // The constructor sets no DataContext, so the handler is attached on Loaded. A context
        // that is not a RecordingSettingsViewModel gets no close handling.
        Loaded += (s, e) =>
        {
            // Subscribe to the viewmodel's close event
            if (DataContext is RecordingSettingsViewModel vm)
            {
                vm.CloseRequest += (o, r) => { DialogResult = r;; this.Close(); };
            }
        };      
    }
}

/*
 * Code-behind for the palette settings dialog that sets the window's Language from the current
 * culture and, on load, lets the PaletteSettingsWindowViewModel close it, with the view model's
 * flag becoming the DialogResult.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using DalneTec.UI.Wpf.ViewModels;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
/// Interaction logic for PaletteSettingsWindow.xaml
/// </summary>
public partial class PaletteSettingsWindow 
{
    public PaletteSettingsWindow()
    {
        InitializeComponent();
        Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
    }

    private void RadWindow_Loaded(object sender, RoutedEventArgs e)
    {
        var vm = DataContext as PaletteSettingsWindowViewModel;

        if (vm != null)
        {
            // When DataContext is not that view model, the window has no close handler.
            vm.CloseRequest += (obj, eventArgs) =>
            {
                DialogResult = eventArgs;
                this.Close();
            };
        }
    }
}

/*
 * Code-behind for the advanced tab. It gives the view model a dialog service for exception
 * windows, then sets the view's language to the current culture.
 */
using System.Globalization;
using System.Windows.Markup;
using DalneTec.Devices.System5.UI.ViewModels;
using DalneTec.UI.Wpf;
using DalneTec.UI.Wpf.Views;

namespace DalneTec.Devices.System5.UI.Views;

/// <summary>
/// Interaction logic for AdvancedTab.xaml
/// </summary>
public partial class AdvancedTab
{
    public AdvancedTab()
    {
        DataContext = new AdvancedTabViewModel
                      {
                          ExceptionWindowDialog = new DalneTec.UI.Wpf.DialogService<ExceptionWindow>()
                      };

        InitializeComponent();
        // This is set after InitializeComponent, so bindings format numbers with the current
        // culture instead of the WPF default of en-US.
        Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
    }

    internal AdvancedTabViewModel? ViewModel
    {
        get { return DataContext as AdvancedTabViewModel; }
    }
}

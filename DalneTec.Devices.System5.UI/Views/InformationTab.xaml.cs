/*
 * Code-behind for InformationTab: it creates an InformationTabViewModel as its DataContext, loads
 * the XAML and sets the display language from the current culture.
 */
using System.Globalization;
using System.Windows.Markup;
using DalneTec.Devices.System5.UI.ViewModels;
using DalneTec.UI.Wpf;
using DalneTec.UI.Wpf.Views;

namespace DalneTec.Devices.System5.UI.Views;

/// <summary>
/// Interaction logic for InformationTab.xaml
/// </summary>
public partial class InformationTab
{
    public InformationTab()
    {
        // The view model is assigned before InitializeComponent, so bindings created while the
        // XAML loads already find it.
        DataContext = new InformationTabViewModel
                      {
                          ExceptionWindowDialog = new DalneTec.UI.Wpf.DialogService<ExceptionWindow>()
                      };

        InitializeComponent();

        Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
    }

    /// <summary>
    /// Returns null whenever DataContext holds anything other than an InformationTabViewModel.
    /// </summary>
    internal InformationTabViewModel? ViewModel
    {
        get { return DataContext as InformationTabViewModel; }
    }
}

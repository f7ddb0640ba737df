/*
 * Code-behind for InOutTab: it gives the tab its own view model with an exception dialog service,
 * then loads the XAML and formats it for the current culture.
 */
using System.Globalization;
using System.Windows.Markup;
using DalneTec.Devices.System5.UI.ViewModels;
using DalneTec.UI.Wpf;
using DalneTec.UI.Wpf.Views;

namespace DalneTec.Devices.System5.UI.Views;

/// <summary>
/// Interaction logic for InOutTab.xaml
/// </summary>
public partial class InOutTab
{
    public InOutTab()
    {
        DataContext = new InOutTabViewModel
                      {
                          ExceptionWindowDialog = new DalneTec.UI.Wpf.DialogService<ExceptionWindow>()
                      };

        InitializeComponent();

        // Language is inherited by child elements, so bound numbers and dates follow the user's
        // culture instead of WPF's default en-US.
        Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
    }

    internal InOutTabViewModel? ViewModel
    {
        get { return DataContext as InOutTabViewModel; }
    }
}

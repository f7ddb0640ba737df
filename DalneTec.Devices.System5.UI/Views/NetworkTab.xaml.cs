/*
 * Code-behind for NetworkTab: it assigns a NetworkTabViewModel with an exception dialog service,
 * loads the XAML and applies the current culture's language.
 */
using System.Globalization;
using System.Windows.Markup;
using DalneTec.Devices.System5.UI.ViewModels;
using DalneTec.UI.Wpf;
using DalneTec.UI.Wpf.Views;

namespace DalneTec.Devices.System5.UI.Views;

/// <summary>
/// Interaction logic for NetworkTab.xaml
/// </summary>
public partial class NetworkTab
{
    public NetworkTab()
    {
        DataContext = new NetworkTabViewModel
                      {
                          ExceptionWindowDialog = new DalneTec.UI.Wpf.DialogService<ExceptionWindow>()
                      };

        InitializeComponent();

        // Set after InitializeComponent; child elements inherit it, so bindings format values for
        // the user's culture.
        Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
    }

    /// <summary>
    /// Null if the DataContext was later replaced with another type.
    /// </summary>
    internal NetworkTabViewModel? ViewModel
    {
        get { return DataContext as NetworkTabViewModel; }
    }
}

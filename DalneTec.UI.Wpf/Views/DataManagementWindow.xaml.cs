/*
 * A RadWindow whose code-behind only loads its XAML and then sets its language to the current
 * culture, so bindings format values for the user's locale.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalneTec.UI.Wpf.Views;
/// <summary>
/// Interaction logic for DataManagementWindow.xaml
/// </summary>
public partial class DataManagementWindow : Telerik.Windows.Controls.RadWindow
{
    #region Constructor
    public DataManagementWindow()
    {
        InitializeComponent();

        this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
    }
    #endregion
}

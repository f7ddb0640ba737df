/*
 * A RadWindow whose DataContext is a new ConfigureViewsViewModel, set before InitializeComponent
 * so XAML bindings see it at once. When the window has loaded, it gives the view model dialog
 * services for exception and add-view windows and shows its message requests in a message box
 * owned by the window. On a close request it sets DialogResult from the event value and then
 * closes, so the result is available to whoever opened the window.
 */
using System.Windows;
using System.Windows.Controls;
using DalneTec.UI.Wpf.ViewModels;
using Telerik.Windows.Diagrams.Core;

namespace DalneTec.UI.Wpf.Views;
/// <summary>
/// Interaction logic for ConfigureViewsWindow.xaml
/// </summary>
public partial class ConfigureViewsWindow : Telerik.Windows.Controls.RadWindow
{
    #region Constructor
    public ConfigureViewsWindow()
    {
        this.DataContext = new ConfigureViewsViewModel();

        InitializeComponent();

        this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
    }

    #endregion

    #region Member Methods
    private void ShowMessageBox(string message)
    {
        var radMsgBox = new RadMessageBox
        {
            Owner=this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            CancelButtonVisibility = Visibility.Collapsed
        };

        radMsgBox.DisplayDialog(message);
    }
    #region Event Handling
    private void RadWindow_Loaded(object sender, RoutedEventArgs e)
    {
        if (this.DataContext is ConfigureViewsViewModel vm)
        {
            vm.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            vm.MessageBoxRequest += (s, args) => { ShowMessageBox(args); };
            vm.AddViewWindowDialog = new DialogService<AddViewWindow>();
            vm.CloseRequest += (obj, eventArgs) => { this.DialogResult = eventArgs; this.Close(); };
        }
    }
    #endregion Event Handling
    #endregion
}

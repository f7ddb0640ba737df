/*
 * Code-behind for a settings dialog that reacts to its view model once loaded. A message request
 * shows a centred message box owned by the main window. A close request sets the dialog result,
 * disposes the view model and closes. Cancel disposes the view model, hides any visible error
 * text, and closes with a false result.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using DalneTec.UI.Wpf.ViewModels;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views;

public partial class DisplaySettingsWindow
{
    public DisplaySettingsWindow()
    {
        InitializeComponent();
        Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        // Subscribing in Loaded lets the DataContext be assigned after construction. If the
        // DataContext is any other type, neither request gets a handler.
        Loaded += (s, e) =>
        {
            var dataContext = DataContext;
            if (dataContext is DisplaySettingsViewModel vm)
            {
                vm.MessageBoxRequest += delegate (object? sender, string arg)
                {
                    var m = new RadMessageBox
                    {
                        Owner = Application.Current.MainWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        CancelButtonVisibility = Visibility.Collapsed
                    };
                    m.DisplayDialog(arg);
                };

                vm.CloseRequest += delegate(object? o, bool r) {
                    DialogResult = r;
                    (dataContext as DisplaySettingsViewModel)?.Dispose();
                    Close();
                };
            }
        };
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        (DataContext as DisplaySettingsViewModel)?.Dispose();
        if (txtErrorStatus.Visibility == Visibility.Visible)
            txtErrorStatus.Visibility = Visibility.Collapsed;
        DialogResult = false;
        Close();
    }
}

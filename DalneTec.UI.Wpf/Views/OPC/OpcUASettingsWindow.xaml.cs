/*
 * Connects a Telerik dialog window to its OpcUASettingsViewModel when the window loads:
 * message-box requests become a RadMessageBox over the main window, and close requests set the
 * dialog result and close the window.
 */
using DalneTec.UI.Wpf.ViewModels.OPC;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views.OPC;

public partial class OpcUASettingsWindow
{
    public OpcUASettingsWindow()
    {
        InitializeComponent();
        // Gives WPF bindings the user's current culture for number and date formatting.
        Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
    }

    private void RadWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // The DataContext must be set before Loaded fires; otherwise no handler is attached and
        // the view model's requests go unanswered.
        if (DataContext is OpcUASettingsViewModel viewModel)
        {
            viewModel.MessageBoxRequest += (b, arg) =>
            {
                var messageBox = new RadMessageBox { 
                    Owner = Application.Current.MainWindow, 
                    WindowStartupLocation = WindowStartupLocation.CenterOwner, 
                    CancelButtonVisibility = Visibility.Collapsed 
                };
                messageBox.DisplayDialog(arg);
            };
            viewModel.CloseRequest += (obj, eventArgs) =>
            {
                this.DialogResult = eventArgs;
                this.Close();
            };
        }
    }
}

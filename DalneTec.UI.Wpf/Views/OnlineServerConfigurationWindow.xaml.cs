using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using DalneTec.UI.Wpf.ViewModels;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
/// Interaction logic for OnlineServerConfigurationWindow.xaml
/// </summary>
public partial class OnlineServerConfigurationWindow : RadWindow
{
    /// <summary>
    /// Initializes a new instance of the <see cref="OnlineServerConfigurationWindow"/> class.
    /// </summary>
    public OnlineServerConfigurationWindow()
    {
        InitializeComponent();
        Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
    }

    /// <summary>
    /// Handles the Loaded event of the RadWindow control.
    /// Initializes the view model and subscribes to its events.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void RadWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // The view model comes from the DataContext at load time. A different type, or a null
        // DataContext, leaves the window with no message or close handling.
        if (DataContext is OnlineServerConfigurationViewModel viewModel)
        {
            // These handlers are lambdas, so they cannot be unsubscribed. Each Loaded adds another
            // pair.
            viewModel.MessageBoxRequest += (obj, arg) =>
            {
                var dlg = new RadMessageBox
                {
                    Owner = Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    CancelButtonVisibility = Visibility.Collapsed
                };

                dlg.DisplayDialog(arg);
            };

            // DialogResult must be set before Close so that ShowDialog returns the view model's
            // choice.
            viewModel.CloseRequest += (obj, eventArgs) =>
            {
                DialogResult = eventArgs;
                Close();
            };
        }
    }
}

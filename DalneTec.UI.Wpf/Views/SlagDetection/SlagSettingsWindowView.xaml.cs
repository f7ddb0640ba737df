/*
 * Telerik RadWindow that sets its culture and maximum height, then on load gives its view model
 * dialog services and closes when the view model raises CloseRequest.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DalneTec.UI.Wpf.ViewModels.SlagDetection;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views.SlagDetection;

public partial class SlagSettingsWindowView : RadWindow
{
    #region Fields

    /// <summary>
    /// Stays null until RadWindow_Loaded reads it from DataContext.
    /// </summary>
    private SlagSettingsWindowViewModel _viewModel;

    #endregion

    #region Constructors

    public SlagSettingsWindowView()
    {
        // Set before InitializeComponent so bindings format values with the current culture, not
        // WPF's default en-US.
        Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        // Limits the height to 90% of the primary screen, so a height of 1080 gives 972.
        MaxHeight = SystemParameters.PrimaryScreenHeight * 0.9;
        InitializeComponent();
    }

    #endregion

    #region RadWindow_Loaded

    private void RadWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // On window load.
        _viewModel = DataContext as SlagSettingsWindowViewModel; // Get the view model from the DataContext

        _viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>(); // Create the dialog
        _viewModel.OpenSaveSettingsWindow = new DialogService<SlagSettingsOpenSaveWindow>();
        _viewModel.SettingsManagementWindow = new DialogService<SlagSettingsManagementWindow>();
        // Attach CloseRequest method
        _viewModel.CloseRequest += (obj, eventArgs) =>
        {
            // The event argument becomes DialogResult, so the code that opened the window can read
            // the outcome.
            DialogResult = eventArgs;
            Close();
        };
    }

    #endregion

    #region RadioButton_Checked

    private void RdEndAutoTap_Checked(object sender, RoutedEventArgs e)
    {
        // Checked may fire before Loaded assigns the view model, which is why the null check is
        // needed.
        if (_viewModel != null) _viewModel.IsShowingRemainingTime = false;
    }

    #endregion
}

/*
 * Code-behind that hosts material calibration for one System5 device. It builds the view model,
 * gives it exception and progress dialog services owned by this control, and moves focus to the
 * name box when a material is added. Its owner calls Dispose, which unhooks that event and
 * disposes the view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DalneTec.Devices.System5.Api;
using DalneTec.Devices.System5.UI.ViewModels;
using DalneTec.UI.Wpf;
using DalneTec.UI.Wpf.Views;

namespace DalneTec.Devices.System5.UI.Views;

/// <summary>
/// Interaction logic for MaterialCalibrationControl.xaml
/// </summary>
public partial class MaterialCalibrationControl : IDisposable
{
    private MaterialCalibrationControlViewModel? _viewModel;

    public MaterialCalibrationControl(Api.System5 device)
    {
        _viewModel = new MaterialCalibrationControlViewModel(device);
        _viewModel.ExceptionWindowDialog = new DalneTec.UI.Wpf.DialogService<ExceptionWindow>(this);
        _viewModel.ProgressWindowDialog = new DalneTec.UI.Wpf.DialogService<ProgressReportingWindow>(this);
        // Subscribed here and removed in Dispose, so the handler does not keep this control
        // referenced through the view model.
        _viewModel.MaterialAdded += _viewModel_MaterialAdded;
        DataContext = _viewModel;

        InitializeComponent();

        Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        // This closes the whole window that hosts the control, not just the control.
        Window.GetWindow(this).Close();
    }

    public void Dispose()
    {
        // The null check and reset make a second Dispose call do nothing.
        if (_viewModel != null)
        {
            _viewModel.MaterialAdded -= _viewModel_MaterialAdded;
            _viewModel.Dispose();
            _viewModel = null;
        }
    }

    private void _viewModel_MaterialAdded(object? sender, EventArgs e)
    {
        // Selecting all the text lets the user type over the new material's name at once.
        if (_viewModel!.SelectedMaterial != null)
        {
            tbxMaterialName.SelectAll();
            tbxMaterialName.Focus();
        }
    }

    private void dgReadings_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The grid's selection is re-checked here, so the remove command's enabled state follows
        // each selection change.
        _viewModel!.RemoveReferencesCommand.RaiseCanExecuteChanged();
    }
}

/*
 * Report management dialog that, on OK, asks its view model to save the report configuration
 * before closing, and on Cancel closes without saving. Dispose disposes that view model, at most
 * once.
 */
using System.Windows;
using DalneTec.UI.Wpf.ViewModels;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views;
/// <summary>
/// Interaction logic for ReportManagementWindow.xaml
/// </summary>
public partial class ReportManagementWindow : RadWindow, IDisposable
{
    private bool _disposed = false;

    public ReportManagementWindow()
    {
        InitializeComponent();
        Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
    }

    /// <summary>
    /// DialogResult is set to true first; the save and the Close run only when the data context is
    /// a ReportManagementWindowViewModel.
    /// </summary>
    private void OKButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        var vm = DataContext as ReportManagementWindowViewModel;
        if (vm != null)
        {
            vm.SaveReportConfigurationSettings();
            this.Close();
        }
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        this.Close();
    }

    public void Dispose()
    {
        // The guard flag keeps a second Dispose call from disposing the view model again.
        if (!_disposed)
        {
            _disposed = true;
            var vm = DataContext as ReportManagementWindowViewModel;
            if (vm != null)
            {
                vm.Dispose();
                vm = null;
            }
        }
    }


}

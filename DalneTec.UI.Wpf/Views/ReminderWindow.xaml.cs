/*
 * Reminder window that creates its own view model and closes when that view model raises
 * CloseRequest; Dispose detaches the handler.
 */
using DalneTec.UI.Wpf.ViewModels;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
/// Interaction logic for ReminderWindow.xaml
/// </summary>
public partial class ReminderWindow : RadWindow, IDisposable
{
    public ReminderWindow()
    {
        Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);

        InitializeComponent();
        var vm = new ReminderWindowViewModel();
        vm.CloseRequest += Vm_CloseRequest;
        DataContext = vm;
    }

    public void Dispose()
    {
        if (DataContext is ReminderWindowViewModel vm)
        {
            vm.CloseRequest -= Vm_CloseRequest;
        }
    }

    /// <summary>
    /// The bool argument is ignored and DialogResult is left unset, so the window closes the same
    /// way for either value.
    /// </summary>
    private void Vm_CloseRequest(object sender, bool e)
    {
        this.Close();
    }
}

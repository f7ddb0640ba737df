using System.Windows;
using System.Windows.Controls;
using DalneTec.UI.Wpf.ViewModels;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views;
/// <summary>
/// Interaction logic for ProgressReportingWindow.xaml
/// </summary>
public partial class ProgressReportingWindow : RadWindow, IDisposable
{
    public ProgressReportingWindow()
    {
        InitializeComponent();
        Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);

        // Hooked before anything else so a DataContext set later by the caller still gets its
        // close handler.
        DataContextChanged += ProgressReportingWindow_DataContextChanged;

        // Only applies if a DataContext was inherited or set during InitializeComponent.
        if (VM != null)
        {
            VM.CloseWindow += VM_CloseWindow;
        }
    }


    /// <summary>
    /// The DataContext of this view will be changed outsider this class. So we need to remove the event handler when the DataContext is changed and
    /// the old DataContext does not equals null
    /// </summary>
    private void ProgressReportingWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Unhooking the old view model keeps a replaced one from closing this window or holding it
        // alive.
        if (e.OldValue is ProgressReportingWindowViewModel oldVM)
        {
            oldVM.CloseWindow -= VM_CloseWindow;
        }

        if (e.NewValue is ProgressReportingWindowViewModel newVM)
        {
            if (newVM != null)
            {
                newVM.CloseWindow += VM_CloseWindow;
            }
        }
    }

    private ProgressReportingWindowViewModel? VM => DataContext as ProgressReportingWindowViewModel;
    

    private void RadButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void LogText_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Keeps the newest log line visible as text is appended.
        LogText.ScrollToEnd();
    }

    /// <summary>
    /// The view model may raise this from a worker thread, so the close is marshalled to the
    /// window's dispatcher.
    /// </summary>
    private void VM_CloseWindow(object? sender, EventArgs e)
    {
        this.Dispatcher.Invoke(() => { this.Close(); });
    }

    /// <summary>
    /// Only the current view model is unhooked; the DataContextChanged subscription stays in place.
    /// </summary>
    public void Dispose()
    {
        if (VM != null)
        {
            VM.CloseWindow -= VM_CloseWindow;
        }
    }
}

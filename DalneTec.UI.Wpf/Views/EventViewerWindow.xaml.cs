using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using DalneTec.UI.Wpf.ViewModels;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
/// Interaction logic for EventViewerWindow.xaml
/// </summary>
public partial class EventViewerWindow
{
    public EventViewerWindow()
    {
        // Assigned before InitializeComponent so XAML bindings resolve against it from the start.
        DataContext = new EventViewerWindowViewModel();

        InitializeComponent();
        Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
    }

    private void ScrollToTop_Click(object sender, RoutedEventArgs e)
    {
        //if the list isn't populated yet, don't crash
        if (logView.Items.Count <= 0)
            return;
        
        // Selecting the item highlights it as well as scrolling to it.
        logView.SelectedIndex = 0;
        ScrollToItem(logView.SelectedItem);
    }

    private void ScrollToBottom_Click(object sender, RoutedEventArgs e)
    {
        //if the list isn't populated yet, don't crash
        if (logView.Items.Count <= 0)
            return;
        
        // The last index is Count - 1; with 50 entries, that is 49.
        logView.SelectedIndex = logView.Items.Count - 1;
        ScrollToItem(logView.SelectedItem);
    }

    /// <summary>
    /// Scrolls only as far as needed to show the item.
    /// </summary>
    private void ScrollToItem(object item)
    {
        logView.ScrollIntoView(item);
    }
}

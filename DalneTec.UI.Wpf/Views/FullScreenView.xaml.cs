/*
 * Binds a window to the supplied video display view model and closes it when Escape is pressed or
 * the path button is clicked.
 */
using System.Windows;
using System.Windows.Input;
using DalneTec.UI.Wpf.ViewModels;
using Telerik.Windows.Controls.Diagrams;

namespace DalneTec.UI.Wpf.Views;

public partial class FullScreenView
{
    public FullScreenView(VideoDisplayControlViewModel videoDisplayControlVM)
    {
        InitializeComponent();
        DataContext = videoDisplayControlVM;
    }

    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Other keys pass through untouched.
        if (e.Key == Key.Escape)
            Close();
    }

    private void RadPathButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}

/*
 * Code-behind for a recordings list control. On load it gives the view model dialog services for
 * exception and file-browser windows, then awaits a reload of recordings. As the user scrolls near
 * the bottom, it asks the view model for more recordings. It also replaces the file path picker's
 * own dialog with a folder browser, and sends the chosen folder to both the picker and the view
 * model.
 */
using DalneTec.UI.Wpf.ViewModels;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;
using System.Windows.Markup;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.FileDialogs;

namespace DalneTec.UI.Wpf.Views;

public partial class DBRecordingList
{
    public DBRecordingList()
    {
        Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        InitializeComponent();
    }

    private DBRecordingListViewModel? DBRecordingListVM => DataContext as DBRecordingListViewModel;

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        DBRecordingListVM!.ExceptionWindowDialog = new DialogService<ExceptionWindow>();

        DBRecordingListVM!.FileBrowserWindowDialog = new DialogService<FileBrowserWindow>();

        await DBRecordingListVM.ReloadRecordings();
    }

    private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        var scrollViewer = (ScrollViewer)sender;
        // More recordings load once the offset comes within 150 of the scrollable height. For
        // example, with a ScrollableHeight of 1000, loading starts above 850.
        if (scrollViewer.VerticalOffset > scrollViewer.ScrollableHeight - 150 &&
            scrollViewer.VerticalOffset > 0) //second check prevents double load when already at top
        {
            DBRecordingListVM?.LoadRecordings();
        }
    }

    private void RadFilePathPicker_DialogOpening(object sender, DialogOpeningEventArgs e)
    {
        // Cancelling stops the picker's built-in dialog, so only the folder browser below is
        // shown.
        e.Cancel = true;
        var dlg = new System.Windows.Forms.FolderBrowserDialog();
        var result = dlg.ShowDialog();
        // Process open folder dialog box results 
        if (result == System.Windows.Forms.DialogResult.OK)
        {
            if (sender is RadFilePathPicker filePathPicker)
            {
                filePathPicker.FilePath = dlg.SelectedPath;
                DBRecordingListVM!.RecordingFolder = dlg.SelectedPath;
            }
        }
    }

}

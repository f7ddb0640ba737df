/*
 * Code-behind for a user control whose Telerik file path picker is redirected to the standard
 * Windows open-file dialog. The chosen path is written both to the picker and to the view model's
 * LogFile.
 */
using DalneTec.UI.Wpf.ViewModels;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Telerik.Windows.Controls.FileDialogs;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for LoggedFileList.xaml
    /// </summary>
    public partial class LoggedFileList : UserControl
    {
        public LoggedFileList()
        {
            Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
            InitializeComponent();
        }

        private LoggedFileListViewModel ViewModel => DataContext as LoggedFileListViewModel;

        private void RadFilePathPicker_DialogOpening(object sender, DialogOpeningEventArgs e)
        {
            // Cancelling stops the picker from opening its own dialog; the system dialog below
            // takes its place.
            e.Cancel = true;
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            // ShowDialog returns a nullable bool, so only an explicit true stores a path;
            // cancelling leaves both values unchanged.
            if (dialog.ShowDialog() == true)
            {
                var filePicker = sender as Telerik.Windows.Controls.RadFilePathPicker;
                if (filePicker != null)
                {
                    filePicker.FilePath = dialog.FileName;
                    ViewModel.LogFile = dialog.FileName;
                }
            }
        }
    }
}

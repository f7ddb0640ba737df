/*
 * Hosts the recording browser dialog around a RecordingFileBrowserViewModel that it receives,
 * binds as DataContext and owns. The folder picker, list double-click and the view model's
 * CloseRequest event are routed here. A close request sets DialogResult and closes the window, and
 * Dispose unsubscribes and disposes the view model.
 */
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    /// <summary>
    /// Interaction logic for RecordingFileBrowserView.xaml
    /// </summary>
    /// <remarks>
    /// Initializes a new instance of the <see cref="RecordingFileBrowserView"/> class.
    /// </remarks>
    /// <param name="recordingFileBrowserVM">The recording file browser view model.</param>
    public partial class RecordingFileBrowserView : RadWindow, IDisposable
    {
        private readonly RecordingFileBrowserViewModel _recordingFileBrowserVM;

        public RecordingFileBrowserView(RecordingFileBrowserViewModel recordingFileBrowserVM)
        {
            InitializeComponent();
            
            _recordingFileBrowserVM = recordingFileBrowserVM;
            DataContext = _recordingFileBrowserVM;
            // Without this, WPF formats bound dates and numbers as en-US regardless of the user's
            // culture.
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);


            //subscript events
            _recordingFileBrowserVM.CloseRequest += OnCloseRequest;
            
        }

        /// <summary>
        /// Replaces the picker's file dialog with a folder dialog that starts at
        /// GetRecordingPath(). Assigning RecordingFolder on the view model swaps its watcher and
        /// reloads the list for the chosen folder.
        /// </summary>
        private void RadFilePathPicker_DialogOpening(object sender, Telerik.Windows.Controls.FileDialogs.DialogOpeningEventArgs e)
        {
            // Cancel the built-in file picker
            e.Cancel = true;

            // Show a folder browser dialog instead
            var dialog = new Microsoft.Win32.OpenFolderDialog
            {
                InitialDirectory = _recordingFileBrowserVM.GetRecordingPath()
            };

            if (dialog.ShowDialog() == true)
            {
                if (sender is Telerik.Windows.Controls.RadFilePathPicker picker)
                {
                    picker.FilePath = dialog.FolderName;
                    _recordingFileBrowserVM.RecordingFolder = dialog.FolderName;
                }
            }
        }

        private void RecordingList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Same guard as the Select button, so a double-click with no selection, or on a file
            // that no longer exists, does nothing.
            if (_recordingFileBrowserVM.SelectCommand.CanExecute(null))
            {
                _recordingFileBrowserVM.SelectCommand.Execute(null);
            }
        }



        private void OnCloseRequest(object? sender, bool result)
        {
            DialogResult = result;
            Close();
        }

        public void Dispose()
        {
            _recordingFileBrowserVM.CloseRequest -= OnCloseRequest;
            _recordingFileBrowserVM.Dispose();
        }
    }
}

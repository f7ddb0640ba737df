/*
 * Lets the user pick a recording file through a Telerik ExplorerControl hosted in FileExplorer and
 * reports the choice through DialogResult and the view model's SelectedFileName. On load a fresh
 * explorer is created and given a start folder, a file filter and custom places, and the mouse and
 * key handlers are attached. A mouse-up copies the explorer's selection into the view model. A
 * double click or Play confirms the selection and closes the window, and Delete asks the view
 * model to delete the selected recording.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.FileDialogs;
using CommonServiceLocator;
using DalneTec.UI.Wpf.ViewModels;
using DalneTec.UI.Wpf.Resources;
using DalneTec.Common;
using DalneTec.Common.Settings;
using System.Windows.Controls;

namespace DalneTec.UI.Wpf.Views
{
    public partial class FileBrowserWindow : RadWindow
    {
        private string _selectedFileName = string.Empty;
        private SettingsBase? _settings;
        private DataManagementSettings? _dataManagementSettings;

        public FileBrowserWindow()
        {
            InitializeComponent();

            // Settings come from the service locator; the data management part supplies the
            // recording folder used as a start folder when the window loads.
            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
            _dataManagementSettings = _settings.DataManagementSettings;

            // Loaded replaces this explorer with a new one, so this instance only fills the
            // content until then.
            FileExplorer.Content = new ExplorerControl {  };
        }

        public FileBrowserWindowViewModel? ViewModel => DataContext as FileBrowserWindowViewModel;

        private void AddCustomPaths()
        {
            List<string> customPlaces = new List<string>();
            customPlaces.Add(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            customPlaces.Add(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
            customPlaces.Add(Environment.GetFolderPath(Environment.SpecialFolder.Recent));
            customPlaces.Add(Environment.GetFolderPath(Environment.SpecialFolder.MyComputer));
            customPlaces.Add(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            customPlaces.Add(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
            customPlaces.Add(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos));

            // The places are set on whatever explorer is current, so this must run after Loaded
            // has created its explorer.
            var explorer = FileExplorer.Content as ExplorerControl;
            if (explorer is not null)
                explorer.CustomPlacesPaths = customPlaces;
        }

        private void FileExplorer_MouseDoubleClick(object? sender, MouseButtonEventArgs e)
        {
            // Double click confirms only when the view model reports a loaded file; otherwise it
            // does nothing.
            if (ViewModel.IsFileLoaded)
            {
                PlaySelection();
            }
        }

        private void FileExplorer_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (FileExplorer.Content is ExplorerControl)
            { 
                var explorer = FileExplorer.Content as ExplorerControl;
                // A blank selection leaves both copies unchanged. The field is also what Loaded
                // uses to reopen in the selected file's folder.
                if (explorer is not null && !string.IsNullOrWhiteSpace(explorer.SelectedFileName))
                {
                    ViewModel.SelectedFileName = explorer.SelectedFileName;
                    _selectedFileName = explorer.SelectedFileName;
                }
            }
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            PlaySelection();
        }

        private void PlaySelection()
        { 
            if (FileExplorer.Content is ExplorerControl)
            {
                var explorer = FileExplorer.Content as ExplorerControl;
                // The window closes with DialogResult true only for a non-blank selection;
                // otherwise it stays open.
                if (explorer is not null && !string.IsNullOrWhiteSpace(explorer.SelectedFileName))
                {
                    ViewModel.SelectedFileName = explorer.SelectedFileName;
                    _selectedFileName = explorer.SelectedFileName;
                    DialogResult = true;
                    this.Close();
                }
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult false tells the caller of ShowDialog that no file was chosen.
            DialogResult = false;
            this.Close();
        }

        // Handle Delete key to remove the selected recording
        private void FileExplorer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                if (ViewModel is not null)
                {
                    // This deletes the file last copied by a mouse-up or Play, which can differ
                    // from the explorer's current item if the selection changed without a
                    // mouse-up.
                    ViewModel.DeleteCurrentRecording(ViewModel.SelectedFileName);
                }
                // Marking the key handled stops the explorer from acting on Delete itself, even
                // when there is no view model.
                e.Handled = true;
            }
        }

        private void RadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            FileExplorer.Content = new ExplorerControl { };
            var explorer = FileExplorer.Content as ExplorerControl;

            if (explorer is not null)
            {
                // Start folder precedence: the folder of the last selection, then an existing
                // recording path, then Videos. For example, with no selection and a recording path
                // that does not exist, the explorer opens in Videos.
                if (!string.IsNullOrEmpty(_selectedFileName))
                {
                    explorer.CurrentDirectoryPath = Path.GetDirectoryName(_selectedFileName);
                }
                else if (!string.IsNullOrWhiteSpace(_dataManagementSettings.RecordingPath) &&
                    Directory.Exists(_dataManagementSettings.RecordingPath))
                {
                    explorer.CurrentDirectoryPath = _dataManagementSettings.RecordingPath;
                }
                else
                {
                    explorer.CurrentDirectoryPath = System.Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                }
            }

            // The localized description is joined with a pattern that matches four extensions.
            explorer.Filter = StringResources.FileBrowserWindow_ImageRecordingFilter + "|*.erfx;*.imgx;*.erf;*.img";
            explorer.FilterIndex = 1;

            AddCustomPaths();
            FileExplorer.PreviewMouseUp += FileExplorer_PreviewMouseUp;
            FileExplorer.PreviewKeyDown += FileExplorer_PreviewKeyDown;
            FileExplorer.MouseDoubleClick += FileExplorer_MouseDoubleClick;
        }
    }
}

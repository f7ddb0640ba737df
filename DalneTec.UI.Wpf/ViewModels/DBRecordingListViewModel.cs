/*
 * Lists the recordings in a folder as a list that grows in batches loaded on a background task,
 * and provides commands to select, play, open and delete them. ReloadRecordings scans the folder,
 * keeps the matching files newest first in _diskFiles, and starts LoadRecordings. Each
 * LoadRecordings call reads up to 21 of those files, builds an item with a thumbnail for each, and
 * appends them before a placeholder row that shows loading or end-of-list text. _loadedRecordings
 * maps each full path to its item and is shared with the background task under
 * _loadedRecordingsLock. _loadGeneration is incremented on every reload, so batches still running
 * from an earlier reload drop their results. Playing or opening a file sets SelectedFilePath and
 * raises PlaybackFileLoaded, and opening a file also points RecordingFolder at that file's
 * directory, which reloads the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DalneTec.Common;
using DalneTec.Common.Constant;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Recording;
using DalneTec.Devices.Api;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Views;
using Prism.Commands;
using Telerik.Windows.Data;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// ViewModel for database recording list with infinite scrolling and lazy loading.
    /// Implements observable collections for UI binding and manages file system operations.
    /// </summary>
    public class DBRecordingListViewModel : MessageViewModel
    {
        #region Fields and Events

        /// <summary>
        /// Maps each loaded file's full path to its item. It is filled by the background load and
        /// read by SelectRecording and IsRecordingLoaded, so every access takes
        /// _loadedRecordingsLock. LoadRecordings uses its count to tell whether a batch is the
        /// first one since a reload.
        /// </summary>
        private readonly Dictionary<string, DBRecordingItemViewModel> _loadedRecordings;
        /// <summary>
        /// Guards _loadedRecordings, and in ReloadRecordings and the load's finally block it also
        /// guards the generation counter and the loading flag together.
        /// </summary>
        private readonly object _loadedRecordingsLock = new object();
        /// <summary>
        /// A single placeholder row kept at the end of RecordingItems; it starts in the loading
        /// state and, after the last batch, shows the empty or end-of-list message.
        /// </summary>
        private readonly DBNoRecordingItemViewModel _noRecordingItem;
        private bool _isLoadingRecordings;
        /// <summary>
        /// Incremented by every reload; each load captures it, and a batch whose captured value no
        /// longer matches adds nothing to the dictionary or the list and leaves the loading flag
        /// alone.
        /// </summary>
        private int _loadGeneration;
        /// <summary>
        /// The current folder's files sorted newest first, set by ReloadRecordings; LoadRecordings
        /// indexes into it batch by batch, and it is null until a reload has run.
        /// </summary>
        private List<FileSystemInfo> _diskFiles;
        private RadObservableCollection<IDBRecordingItemViewModel> _recordingItems;
        private DBRecordingItemViewModel _selectedRecording;
        private string _recordingFolder;
        private bool _isPlaying;

        /// <summary>
        /// Raised after SelectedFilePath has been set by play, open-from-file or
        /// open-from-historic-view; handlers read the path from that property.
        /// </summary>
        public event EventHandler PlaybackFileLoaded;
        /// <summary>
        /// Raised during deletion before the file is removed from disk.
        /// </summary>
        public event EventHandler PlaybackFileUnloaded;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="DBRecordingListViewModel"/> class.
        /// Sets up observable collection and delegate commands following MVVM pattern.
        /// </summary>
        public DBRecordingListViewModel()
        {
            _recordingItems = new RadObservableCollection<IDBRecordingItemViewModel>();
            _loadedRecordings = new Dictionary<string, DBRecordingItemViewModel>();
            // The placeholder is built in the loading state with the loading text; LoadRecordings
            // later switches it to a final message.
            _noRecordingItem = new DBNoRecordingItemViewModel(
                true,
                StringResources.DBRecordingList_Loading);

            // DelegateCommand implementations for MVVM compliance
            ReloadRecordingsCommand = new DelegateCommand(() => { ReloadRecordings(); });
            OpenFromFileCommand = new DelegateCommand(OpenFromFile);
            DeleteRecordingCommand = new DelegateCommand(DeleteRecording);
            PlayRecordingCommand = new DelegateCommand(PlayRecording);
            // The Telerik command passes its command parameter through to SelectRecording, which
            // expects the item's path string.
            SelectRecordingCommand = new Telerik.Windows.Controls.DelegateCommand(SelectRecording);

            string path = ru.DataManagementSettings.RecordingPath;
            Helper.CreateDirectoryIfNotExist(path);
            // The folder is created if missing and stored in the field rather than through the
            // property, so construction does not start a reload; the list stays empty until
            // ReloadRecordings runs or RecordingFolder is assigned.
            _recordingFolder = path;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Shows exceptions caught by the commands and by ReloadRecordings; it is called without a
        /// null check, so it must be set before those run.
        /// </summary>
        public IDialogService ExceptionWindowDialog { get; set; }

        /// <summary>
        /// Receives a FileBrowserWindowViewModel; only a true result together with a non-empty file
        /// name counts as a choice.
        /// </summary>
        public IDialogService FileBrowserWindowDialog { get; set; }

        public ICommand OpenFromFileCommand { get; private set; }
        public ICommand DeleteRecordingCommand { get; private set; }
        public ICommand PlayRecordingCommand { get; private set; }
        public ICommand SelectRecordingCommand { get; private set; }
        public ICommand ReloadRecordingsCommand { get; private set; }

        /// <summary>
        /// Gets or sets the observable collection of recording items.
        /// Uses RadObservableCollection from Telerik.Windows.Data for grid binding.
        /// </summary>
        public RadObservableCollection<IDBRecordingItemViewModel> RecordingItems
        {
            get => _recordingItems;
            set => _recordingItems = value;
        }

        /// <summary>
        /// Gets or sets the currently selected recording item.
        /// Raises PropertyChanged for both HasSelectedRecording and SelectedRecording.
        /// </summary>
        public DBRecordingItemViewModel SelectedRecording
        {
            get => _selectedRecording;
            set
            {
                _selectedRecording = value;
                RaisePropertyChanged(() => SelectedRecording);
                RaisePropertyChanged(() => HasSelectedRecording);
            }
        }

        /// <summary>
        /// Indicates whether a recording is currently selected in the list.
        /// </summary>
        public bool HasSelectedRecording => _selectedRecording != null;

        /// <summary>
        /// Gets the path of the currently selected file for playback.
        /// </summary>
        public string SelectedFilePath { get; private set; }

        /// <summary>
        /// Gets or sets the folder path containing recording files.
        /// Setting this property triggers automatic reload via ReloadRecordings().
        /// </summary>
        public string RecordingFolder
        {
            get => _recordingFolder;
            set
            {
                // Assigning any value, even the same folder, clears the list and the selection and
                // rescans; the returned task is not awaited, so the setter returns before the scan
                // ends.
                _recordingFolder = value;
                RaisePropertyChanged(() => RecordingFolder);
                ReloadRecordings();
            }
        }

        /// <summary>
        /// Indicates whether file playback is currently active.
        /// </summary>
        public bool IsPlaying
        {
            get => _isPlaying;
            set
            {
                _isPlaying = value;
                RaisePropertyChanged(() => IsPlaying);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Opens a file browser dialog for manual file selection.
        /// Sets CanPlay flag and triggers OnPlaybackFileLoaded event upon success.
        /// </summary>
        private void OpenFromFile()
        {
            try
            {
                // The dialog view model is disposed when the block ends, after its selected file
                // name has been copied out.
                using (FileBrowserWindowViewModel dialogViewModel = new FileBrowserWindowViewModel())
                {
                    dialogViewModel.CanPlay = true;
                    bool? dialogResult = FileBrowserWindowDialog.ShowDialog(dialogViewModel);

                    // A cancelled or closed dialog returns false or null, and both skip loading.
                    if (dialogResult.GetValueOrDefault() &&
                        !string.IsNullOrEmpty(dialogViewModel.SelectedFileName))
                    {
                        SelectedFilePath = dialogViewModel.SelectedFileName;
                        // The event fires before the folder changes, so handlers see the new
                        // SelectedFilePath while the list still shows the old folder; the folder
                        // assignment then reloads the list and clears the selection.
                        OnPlaybackFileLoaded();
                        RecordingFolder = Path.GetDirectoryName(SelectedFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionWindowDialog.ShowDialog(new ExceptionWindowViewModel(ex));
            }
        }

        /// <summary>
        /// Opens a file from historic view location with existence validation.
        /// </summary>
        public void OpenFromHistoricView(string fileLocation)
        {
            try
            {
                // A path that does not exist is ignored without a message; only exceptions from
                // the steps below reach the dialog.
                if (File.Exists(fileLocation))
                {
                    SelectedFilePath = fileLocation;
                    OnPlaybackFileLoaded();
                    RecordingFolder = Path.GetDirectoryName(fileLocation);
                }
            }
            catch (Exception ex)
            {
                ExceptionWindowDialog.ShowDialog(new ExceptionWindowViewModel(ex));
            }
        }

        /// <summary>
        /// Deletes the selected recording with confirmation dialog.
        /// </summary>
        private void DeleteRecording()
        {
            try
            {
                if (HasSelectedRecording)
                {
                    RadMessageBox messageBox = new RadMessageBox { WindowStartupLocation = WindowStartupLocation.CenterOwner };
                    messageBox.DisplayDialog(StringResources.DoYouWantToDeleteSelectedRecordings);

                    // Because of the short-circuit, the file is touched only after the user
                    // confirms. The selection is cleared only when deletion reports success, so
                    // after an IOException the item stays selected.
                    if (messageBox.ConfirmOK && DeleteSelectedRecordings())
                    {
                        SelectedRecording = null;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionWindowDialog.ShowDialog(new ExceptionWindowViewModel(ex));
            }
        }

        /// <summary>
        /// Plays the selected recording by setting SelectedFilePath and loading playback.
        /// </summary>
        private void PlayRecording()
        {
            try
            {
                if (HasSelectedRecording)
                {
                    // Only the path is handed on; handlers read it from SelectedFilePath.
                    SelectedFilePath = _selectedRecording.Path;
                    OnPlaybackFileLoaded();
                }
            }
            catch (Exception ex)
            {
                ExceptionWindowDialog.ShowDialog(new ExceptionWindowViewModel(ex));
            }
        }

        /// <summary>
        /// Handles selection from grid, toggling IsSelected flag on selected items.
        /// </summary>
        private void SelectRecording(object selection)
        {
            // Parameters of any other type are ignored. The path must be a key in
            // _loadedRecordings, otherwise the lookup throws KeyNotFoundException, which is not
            // caught here.
            if (selection is string pathKey)
            {
                // The previous item is cleared first so that at most one item carries IsSelected.
                if (_selectedRecording != null)
                {
                    _selectedRecording.IsSelected = false;
                }

                lock (_loadedRecordingsLock)
                {
                    // Assigning through the property raises change notifications for
                    // SelectedRecording and HasSelectedRecording.
                    SelectedRecording = _loadedRecordings[pathKey];
                }
                _selectedRecording.IsSelected = true;
            }
        }

        /// <summary>
        /// Deletes selected recording from disk and clears from collection.
        /// </summary>
        private bool DeleteSelectedRecordings()
        {
            try
            {
                // Handlers are told to release the file before it is deleted.
                OnPlaybackFileUnloaded();
                string pathKey = _selectedRecording.Path;

                // A file already gone from disk is not an error; the item is still dropped from
                // the dictionary and the list.
                if (File.Exists(pathKey))
                {
                    File.Delete(pathKey);
                }

                lock (_loadedRecordingsLock)
                {
                    _loadedRecordings.Remove(pathKey);
                }
                RecordingItems.Remove(_selectedRecording);
            }
            catch (IOException ioException)
            {
                // Only IOException is turned into a false result; any other exception passes up to
                // DeleteRecording's catch.
                ExceptionWindowDialog.ShowDialog(new ExceptionWindowViewModel(ioException));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Disposes resources via base MessageViewModel.Dispose().
        /// </summary>
        public override void Dispose() { base.Dispose(); }

        /// <summary>
        /// Checked under the lock because the background load and the UI thread both use the
        /// dictionary; it keeps a file that is already listed from being added twice.
        /// </summary>
        private bool IsRecordingLoaded(string path)
        {
            lock (_loadedRecordingsLock)
            {
                return _loadedRecordings.ContainsKey(path);
            }
        }

        /// <summary>
        /// Asynchronously loads recording items from disk in background thread.
        /// Uses Task.Run for I/O, then dispatches UI updates via Dispatcher.Invoke.
        /// Processes files using ImageFileFactory for various formats with thumbnail generation.
        /// </summary>
        internal void LoadRecordings()
        {
            // Guards against overlapping batches; the flag is cleared in the finally block of the
            // background task or by a reload, not on the calling thread.
            if (_isLoadingRecordings)
            {
                return;
            }

            // Set on the calling thread before the task starts, so a second call made before the
            // task runs returns at once.
            _isLoadingRecordings = true;
            _noRecordingItem.IsLoading = true;

            // Read without the lock; zero means nothing has been loaded since the last reload, so
            // the list is reset to just the placeholder.
            int loadedOffset = _loadedRecordings.Count;
            int generation = _loadGeneration;
            if (loadedOffset == 0)
            {
                RecordingItems.Clear();
                RecordingItems.Add(_noRecordingItem);
            }

            Task.Run(() =>
            {
                try
                {
                    List<DBRecordingItemViewModel> newRecordingItems = new List<DBRecordingItemViewModel>();
                    int loadedCount = 0;

                    // The start index is the number of rows minus the placeholder. On the first
                    // batch the list holds only the placeholder, giving startIndex 0 and endIndex
                    // 20, so files 0 to 20 are read; after 21 items load the list holds 22 rows,
                    // and the next batch reads files 21 to 41.
                    int startIndex = RecordingItems.Count - 1;
                    if (startIndex < 0)
                    {
                        startIndex = 0;
                    }

                    int endIndex = startIndex + 20;
                    // Clamps to the last file: with 5 files endIndex becomes 4, and with none it
                    // becomes -1, which skips the loop below.
                    if (endIndex >= _diskFiles.Count)
                    {
                        endIndex = _diskFiles.Count - 1;
                    }

                    if (endIndex >= 0)
                    {
                        for (int i = startIndex; i <= endIndex; i++)
                        {
                            FileSystemInfo file = _diskFiles[i];
                            string filePath = file.FullName;

                            // Files deleted since the scan are skipped without logging.
                            if (File.Exists(filePath))
                            {
                                try
                                {
                                    using (IImageFileReader reader = ImageFileFactory.OpenRead(filePath))
                                    {
                                        // A null reader or a path that is already loaded yields no
                                        // item, but the reader is still disposed by the using
                                        // block.
                                        if (reader != null && !IsRecordingLoaded(filePath))
                                        {
                                            DateTime creationTime = file.CreationTime;
                                            // The extension loses its leading dot and is
                                            // upper-cased, so ".abc" becomes "ABC".
                                            string extension = file.Extension.Remove(0, 1).ToUpper();

                                            ImageFrame frame = null;
                                            // Only the first frame is read, and it becomes the
                                            // thumbnail bytes.
                                            reader.ReadFrame(0, ref frame);
                                            byte[] thumbnailBytes = DevicesHelper.BuildThumbnailImage(frame);

                                            BitmapImage thumbnailImage = new BitmapImage();
                                            using (MemoryStream stream = new MemoryStream(thumbnailBytes))
                                            {
                                                thumbnailImage.BeginInit();
                                                thumbnailImage.StreamSource = stream;
                                                // OnLoad makes EndInit read the whole stream, so the
                                                // MemoryStream can be disposed afterwards; Freeze
                                                // lets the image, created on this background thread,
                                                // be used on the UI thread.
                                                thumbnailImage.CacheOption = BitmapCacheOption.OnLoad;
                                                thumbnailImage.EndInit();
                                                thumbnailImage.Freeze();
                                            }

                                            Cameras cameraType = reader.Header.CameraType;
                                            double frameRateValue = reader.Header.FrameRate;
                                            // Duration in whole seconds, truncated: 905 frames at
                                            // 30 fps gives 30.17, stored as 30.
                                            int duration = (int)(reader.FrameCount / frameRateValue);

                                            DBRecordingItemViewModel newItem = new DBRecordingItemViewModel(
                                                creationTime,
                                                filePath,
                                                thumbnailImage,
                                                string.Empty,
                                                cameraType.ToString(),
                                                frameRateValue,
                                                (long)duration,
                                                extension);

                                            lock (_loadedRecordingsLock)
                                            {
                                                // If a reload has happened since this batch started,
                                                // the dictionary has been cleared and the generation
                                                // incremented, so nothing is added and the old
                                                // folder's paths stay out. The item still goes into
                                                // the local list, but the dispatcher step below
                                                // drops it.
                                                if (generation == _loadGeneration)
                                                {
                                                    _loadedRecordings.Add(newItem.Path, newItem);
                                                }
                                            }
                                            newRecordingItems.Add(newItem);
                                            loadedCount++;
                                        }
                                    }
                                }
                                catch (Exception exception)
                                {
                                    // A failure in one file is logged, and the loop continues with
                                    // the next file.
                                    ErrorLogService.Error(
                                        GetType(),
                                        "Loading failed for file " + filePath,
                                        exception,
                                        nameof(LoadRecordings));
                                }
                            }
                        }
                    }

                    // A batch that adds nothing or reaches the last file is taken to mean the end
                    // of the files, so the placeholder stops loading and shows either the empty or
                    // the end-of-list message.
                    if (generation == _loadGeneration &&
                        (!newRecordingItems.Any() || endIndex >= _diskFiles.Count - 1))
                    {
                        _noRecordingItem.IsLoading = false;
                        // For example, a first batch (offset 0) that finds no readable file shows
                        // the no-recordings text, while a later batch that reaches the end shows
                        // the no-more-recordings text.
                        _noRecordingItem.DisplayMessage = (loadedOffset + loadedCount) == 0
                            ? StringResources.DBRecordingList_NoRecordings
                            : StringResources.DBRecordingList_NoMoreRecordings;
                    }

                    // Invoke blocks this task until the UI thread has applied the batch, so the
                    // finally block clears the flag only after the rows are in the list.
                    Application.Current.Dispatcher.Invoke(
                        DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            if (generation != _loadGeneration)
                            {
                                return;
                            }

                            // Removing and re-adding the placeholder keeps it as the last row,
                            // after the new items.
                            RecordingItems.Remove(_noRecordingItem);
                            _recordingItems.AddRange(newRecordingItems);
                            RecordingItems.Add(_noRecordingItem);
                        }));
                }
                catch (Exception ex)
                {
                    // Errors outside the per-file handler, such as a null _diskFiles, are only
                    // logged.
                    ErrorLogService.Error(GetType(), "Error loading recordings", ex, nameof(LoadRecordings));
                }
                finally
                {
                    // Only a batch of the current generation clears the flag; a stale batch must
                    // not, because the reload that incremented the generation has already reset
                    // the flag and may have started a new batch.
                    lock (_loadedRecordingsLock)
                    {
                        if (generation == _loadGeneration)
                        {
                            _isLoadingRecordings = false;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Asynchronously reloads recordings from the recording folder.
        /// Searches for files with allowed extensions (excluding Offline files).
        /// Sorts by CreationTimeUtc descending and invokes LoadRecordings().
        /// </summary>
        internal async Task ReloadRecordings()
        {
            try
            {
                // Under one lock this starts a new generation, clears the loading flag so the next
                // LoadRecordings is not blocked by a batch from the old folder, and empties the
                // dictionary.
                SelectedRecording = null;
                lock (_loadedRecordingsLock)
                {
                    _loadGeneration++;
                    _isLoadingRecordings = false;
                    _loadedRecordings.Clear();
                }
                // With the dictionary empty, the next LoadRecordings sees an offset of zero and
                // puts the placeholder back.
                RecordingItems.Clear();

                // A missing folder leaves the list empty, with no placeholder and no message.
                if (!Directory.Exists(_recordingFolder))
                {
                    return;
                }

                DirectoryInfo dir = new DirectoryInfo(_recordingFolder);
                // Extensions are matched case-insensitively against FileSystemInfo.Extension,
                // which includes the leading dot.
                HashSet<string> allowedExtensions = new HashSet<string>(Constants.Extensions, StringComparer.OrdinalIgnoreCase);

                if (!dir.Exists)
                {
                    ExceptionWindowDialog.ShowDialog(new ExceptionWindowViewModel(
                        new FileNotFoundException("Could not find directory: " + _recordingFolder)));
                    return;
                }

                // The directory listing runs on the thread pool, and its result is kept in
                // _diskFiles rather than taken from the task. Offline files are excluded, and the
                // rest are sorted newest first by UTC creation time.
                await Task.Run(() =>
                {
                    return _diskFiles = dir.GetFileSystemInfos("*.*", SearchOption.TopDirectoryOnly)
                        .Where(f => allowedExtensions.Contains(f.Extension) &&
                                    !((f.Attributes & FileAttributes.Offline) == FileAttributes.Offline))
                        .OrderByDescending(x => x.CreationTimeUtc)
                        .ToList();
                });

                // Starts only the first batch; further batches need further calls to
                // LoadRecordings.
                LoadRecordings();
            }
            catch (Exception ex)
            {
                // Errors are both shown in the dialog and logged.
                ExceptionWindowDialog.ShowDialog(new ExceptionWindowViewModel(ex));
                ErrorLogService.Error(GetType(), "Unable to load recordings", ex, nameof(ReloadRecordings));
            }
        }

        /// <summary>
        /// Invokes PlaybackFileLoaded event.
        /// </summary>
        private void OnPlaybackFileLoaded()
        {
            // Does nothing when no handler is attached.
            PlaybackFileLoaded?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Invokes PlaybackFileUnloaded event.
        /// </summary>
        private void OnPlaybackFileUnloaded()
        {
            PlaybackFileUnloaded?.Invoke(this, new EventArgs());
        }

        #endregion
    }
}

/*
 * Lists recording files with the four supported extensions from the top level of one folder,
 * newest first, filters them by format and date range, and lets the user pick one or open any
 * recording file through a file dialog. ReloadAsync rebuilds Items on a worker task, restores the
 * previous selection, then loads thumbnails in the background. A FileSystemWatcher feeds a
 * one-second DispatcherTimer, so a burst of file changes causes a single reload. Every filter
 * change ends in ApplyFilter. The date range lives in the static RecordingBrowserState, so the
 * next browser instance reuses it.
 */
using DalneTec.Common;
using DalneTec.Common.Imaging;
using DalneTec.Common.Recording;
using DalneTec.Devices.Api;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.ViewModels;
using Prism.Commands;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using WinFormsDialogResult = System.Windows.Forms.DialogResult;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    public class RecordingFileBrowserViewModel : MessageViewModel
    {
        /// <summary>
        /// Compared with Path.GetExtension output, which includes the leading dot; case is ignored,
        /// so a name ending in .ERFX matches ".erfx".
        /// </summary>
        private static readonly HashSet<string> SupportedExtensions = new(StringComparer.OrdinalIgnoreCase)
        { ".erfx", ".imgx", ".erf", ".img" };

        private DispatcherTimer? _reloadTimer;
        /// <summary>
        /// Cancelled and replaced on every reload and on Dispose, which stops the thumbnail pass
        /// for items that are no longer listed.
        /// </summary>
        private CancellationTokenSource? _thumbnailCts;
        private FileSystemWatcher? _watcher;
        /// <summary>
        /// Incremented by each ReloadAsync call; a reload whose awaited scan finishes after a newer
        /// one has started sees a different value and discards its results.
        /// </summary>
        private int _reloadVersion;

        /// <summary>
        /// Path to auto-select after a reload. Used by the
        /// "Open from file..." flow when the user picks a file outside the
        /// current folder — we change the folder and remember the picked
        /// file's path here, then ReloadAsync uses it.
        /// </summary>
        private string? _pendingSelectionPath;

        private string _recordingFolder;
        private DateTime _startDate;
        private DateTime _endDate;

        private RecordingFileItem? _selectedItem;
        private int _numberImagesDisplayed;

        /// <summary>
        /// Entries other than "All" must equal RecordingFileItem.Extension (upper case, no dot) for
        /// FilterItem to match them.
        /// </summary>
        public static ObservableCollection<string> Extensions { get; } = new()
        { "All", "ERFX", "IMGX", "ERF", "IMG" };

        /// <summary>
        /// Sizes parallel to IconSize by index: Small is 200, Medium is 260, Large is 340.
        /// </summary>
        public ObservableCollection<int> ImageIconSize { get; } = new()
        { 200, 260, 340 };

        public static ObservableCollection<string> IconSize { get; } = new()
        { "Small", "Medium", "Large" };

        private string _selectedFormats = "All";
        private int _selectedIndexIconSize = 1;
        private string _errorStatus = string.Empty;

        /// <summary>
        /// The dates come from RecordingBrowserState, so a range set in an earlier browser is
        /// reused. The filter is attached before the first reload so the initial items are
        /// filtered. ReloadAsync is started without being awaited, so Items is still empty when the
        /// constructor returns.
        /// </summary>
        public RecordingFileBrowserViewModel(string currentRecordingFolder)
        {
            _recordingFolder = currentRecordingFolder;
            _startDate = RecordingBrowserState.StartDate;
            _endDate = RecordingBrowserState.EndDate;

            Items = new ObservableCollection<RecordingFileItem>();
            ItemsView = CollectionViewSource.GetDefaultView(Items);
            ItemsView.Filter = FilterItem;

            // SelectCommand validation should depend on CanSelect()
            SelectCommand = new DelegateCommand(OnSelect, CanSelect);

            CancelCommand = new DelegateCommand(() => OnCloseRequest(false));

            ReloadRecordingsCommand = new DelegateCommand(async () =>
            {
                await ReloadAsync();
            });

            // Open any recording file via the OS file picker, even if it lives
            // outside the active recording folder. Treats it as a regular
            // selection.
            OpenFromFileCommand = new DelegateCommand(OpenFromFile);

            InitialiseReloadTimer();
            InitialiseWatcher();

            _ = ReloadAsync();
        }

        public ICommand SelectCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand ReloadRecordingsCommand { get; }
        public ICommand OpenFromFileCommand { get; }

        public ObservableCollection<RecordingFileItem> Items { get; }
        public ICollectionView ItemsView { get; }

        /// <summary>
        /// Gets or sets recording folder.
        /// </summary>
        public string RecordingFolder
        {
            get => _recordingFolder;
            // The watcher is replaced and the range is reset to the last ten years before the
            // reload. The date setters run ApplyFilter on the old list, and ReloadAsync then
            // clears and refills it. A new watcher is created only when the new folder exists.
            set
            {
                if (_recordingFolder == value) return;

                _recordingFolder = value;

                // Dispose old watcher and create new one
                _watcher?.Dispose();
                _watcher = null;

                if (Directory.Exists(_recordingFolder))
                    InitialiseWatcher();

                // Reset date range to default (last 10 years to today)
                StartDate = DateTime.Today.AddYears(-10);
                EndDate = DateTime.Today;

                RaisePropertyChanged();
                _ = ReloadAsync();
            }
        }

        public DateTime StartDate
        {
            get => _startDate;
            // Writes through to RecordingBrowserState and notifies IsValidViewInformation, whose
            // evaluation updates ErrorStatus.
            set
            {
                if (_startDate == value) return;
                _startDate = value;
                RecordingBrowserState.StartDate = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsValidViewInformation));
                ApplyFilter();
            }
        }

        public DateTime EndDate
        {
            get => _endDate;
            // Same write-through and notifications as StartDate.
            set
            {
                if (_endDate == value) return;
                _endDate = value;
                RecordingBrowserState.EndDate = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsValidViewInformation));
                ApplyFilter();
            }
        }

        public string SelectedFormats
        {
            get => _selectedFormats;
            set
            {
                if (_selectedFormats == value) return;
                _selectedFormats = value;
                RaisePropertyChanged();
                ApplyFilter();
            }
        }

        public int SelectedIndexIconSize
        {
            get => _selectedIndexIconSize;
            set
            {
                if (_selectedIndexIconSize == value) return;
                _selectedIndexIconSize = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(SelectedImageIconSize));
            }
        }

        /// <summary>
        /// Falls back to the Medium entry when the index is out of range; an index of -1 or 3 gives
        /// 260.
        /// </summary>
        public int SelectedImageIconSize =>
            _selectedIndexIconSize >= 0 && _selectedIndexIconSize < ImageIconSize.Count
                ? ImageIconSize[_selectedIndexIconSize]
                : ImageIconSize[1];

        public RecordingFileItem? SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Compares by reference. A reload creates new RecordingFileItem objects, so
                // selecting the same path after a reload still counts as a change and raises the
                // notifications.
                if (ReferenceEquals(_selectedItem, value)) return;

                _selectedItem = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(SelectedFilePath));
                ((DelegateCommand)SelectCommand).RaiseCanExecuteChanged();
            }
        }

        public string? SelectedFilePath => SelectedItem?.FullPath;

        public int NumberImagesDisplayed
        {
            get => _numberImagesDisplayed;
            private set
            {
                _numberImagesDisplayed = value;
                RaisePropertyChanged();
            }
        }

        public string ErrorStatus
        {
            get => _errorStatus;
            set
            {
                _errorStatus = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Evaluating this property also sets or clears ErrorStatus through IsValidDateRange, so
        /// the error text is updated each time a binding reads it.
        /// </summary>
        public bool IsValidViewInformation => IsValidDateRange(_startDate, _endDate);

        // ---------------- LOAD RECORDINGS ----------------

        private async Task ReloadAsync()
        {
            try
            {
                // preserve selection
                string? selectedPath = _pendingSelectionPath ?? SelectedItem?.FullPath;
                // Example: reload A takes version 1 and awaits its scan, then reload B takes
                // version 2 and clears the list. When A resumes it sees 1 != 2 and returns without
                // touching Items, and B fills the list.
                int version = ++_reloadVersion;

                // Stops thumbnail decoding for the items about to be cleared.
                _thumbnailCts?.Cancel();
                _thumbnailCts?.Dispose();
                _thumbnailCts = null;

                Items.Clear();
                SelectedItem = null;

                // A missing folder leaves the list empty, and ApplyFilter still runs so
                // NumberImagesDisplayed drops to 0.
                if (!Directory.Exists(_recordingFolder))
                {
                    ApplyFilter();
                    return;
                }

                // The enumeration, the sort by File.GetLastWriteTime and the construction of each
                // RecordingFileItem run off the UI thread. Items is only changed after the await,
                // back on the caller's context.
                var items = await Task.Run(() =>
                    Directory.EnumerateFiles(_recordingFolder, "*.*", SearchOption.TopDirectoryOnly)
                        .Where(file => SupportedExtensions.Contains(Path.GetExtension(file)))
                        .OrderByDescending(File.GetLastWriteTime)
                        .Select(file => new RecordingFileItem(file))
                        .ToList()
                );

                // A newer reload has started meanwhile; it fills the list instead.
                if (version != _reloadVersion)
                    return;

                // Items are added one at a time, then the selection is restored by a
                // case-insensitive path match. If the previously selected file has gone,
                // SelectedItem stays null.
                foreach (var item in items)
                    Items.Add(item);

                // restore selection
                SelectedItem = Items.FirstOrDefault(i =>
                    string.Equals(i.FullPath, selectedPath, StringComparison.OrdinalIgnoreCase));

                ApplyFilter();

                // Thumbnails load on a worker task in list order. The fresh token lets the next
                // reload or Dispose stop it between files.
                if (items.Count > 0)
                {
                    _thumbnailCts = new CancellationTokenSource();
                    _ = StartThumbnailLoading(items, _thumbnailCts.Token);
                }
            }
            catch (Exception exc)
            {
                // Failures are logged but not shown to the user. A failed scan leaves Items empty,
                // because the list was cleared before the scan started.
                ErrorLogService.Error(GetType(), "Failed to reload recordings.", exc, "ReloadAsync");
            }
        }

        // ---------------- OPEN FROM FILE ----------------

        /// <summary>
        /// Opens a recording file via the standard Windows file picker, even if
        /// it's outside the current recording folder. Validates the extension,
        /// loads the file's parent folder so the recording list is populated
        /// from that folder, auto-selects the chosen file, and closes the
        /// browser with success so the playback path can run.
        /// </summary>
        private void OpenFromFile()
        {
            try
            {
                // Initial directory: prefer current recording folder if it exists,
                // otherwise the last base path — both are reasonable starting points.
                string initialDir = Directory.Exists(_recordingFolder)
                    ? _recordingFolder
                    : ru.DataManagementSettings.RecordingPath;

                var dialog = new OpenFileDialog
                {
                    Title = "Open recording file",
                    InitialDirectory = initialDir,
                    Multiselect = false,
                    CheckFileExists = true,
                    CheckPathExists = true,
                    Filter = "Recording files (*.erfx;*.imgx;*.erf;*.img)" +
                             "|*.erfx;*.imgx;*.erf;*.img" +
                             "|ERFX files (*.erfx)|*.erfx" +
                             "|IMGX files (*.imgx)|*.imgx" +
                             "|ERF files (*.erf)|*.erf" +
                             "|IMG files (*.img)|*.img"
                };

                // Any result other than OK, including cancel, returns and leaves the browser open
                // and unchanged.
                if (dialog.ShowDialog() != WinFormsDialogResult.OK)
                    return;

                // Defense in depth: WinForms' Filter should already restrict
                // to these, but a user can still pick "All files" with the
                // dialog’s filter dropdown bypassed via drag-drop or typed path.
                string selectedFile = dialog.FileName;
                if (string.IsNullOrWhiteSpace(selectedFile) || !File.Exists(selectedFile))
                    return;

                string ext = Path.GetExtension(selectedFile);
                // Uses the same extension set as the folder scan. A file with any other extension
                // is ignored without a message.
                if (!SupportedExtensions.Contains(ext, StringComparer.OrdinalIgnoreCase))
                    return;

                // Switch the recording folder to the file's parent so the
                // browser UI is consistent with what's now selected. The
                // RecordingFolder setter triggers reload + watcher rebind.
                string? parentFolder = Path.GetDirectoryName(selectedFile);
                // Only a different folder triggers the switch. The paths are compared ignoring
                // case, so folder paths that differ only in letter case count as the same folder.
                if (!string.IsNullOrWhiteSpace(parentFolder)
                    && !string.Equals(_recordingFolder, parentFolder, StringComparison.OrdinalIgnoreCase))
                {
                    _pendingSelectionPath = selectedFile; // remember before reload
                    // The setter's ReloadAsync clears Items before its first await. Right after a
                    // switch, the chosen file is therefore not in Items yet, and the fallback
                    // below builds a new item for it.
                    RecordingFolder = parentFolder; // triggers reload + watcher reset
                }

                // Try to find the file in Items. If it isn't there, fall back
                // to constructing a lightweight RecordingFileItem — the caller
                // only really needs FullPath.
                SelectedItem = Items.FirstOrDefault(i =>
                               string.Equals(i.FullPath, selectedFile, StringComparison.OrdinalIgnoreCase))
                             ?? new RecordingFileItem(selectedFile);

                // Closes the same way OnSelect does. CanSelect is not consulted here, because the
                // file's existence was checked above.
                OnCloseRequest(true);
            }
            catch (Exception exc)
            {
                ErrorLogService.Error(GetType(),
                    "RecordingFileBrowser: failed to open file from picker.",
                    exc, nameof(OpenFromFile));
                // Besides logging, the exception message is passed to OnMessageBoxRequest.
                OnMessageBoxRequest(exc.Message);
            }
        }

        // ---------------- COMMANDS ----------------

        private bool CanSelect()
        {
            // Checks the disk again, so a listed file that was deleted since the last reload
            // cannot be chosen. The result is only re-queried when SelectedItem changes.
            return SelectedItem != null && File.Exists(SelectedItem.FullPath);
        }

        private void OnSelect()
        {
            OnCloseRequest(true);
        }

        // ---------------- FOLDER PICKER ----------------

        internal string GetRecordingPath()
        {
            // An empty or whitespace folder falls back to RecordingPath from
            // ru.DataManagementSettings, which the view uses as the folder dialog's starting
            // directory.
            if (!string.IsNullOrWhiteSpace(_recordingFolder))
                return _recordingFolder;
            return ru.DataManagementSettings.RecordingPath;
        }

        // ---------------- RELOAD TIMER ----------------

        private void InitialiseReloadTimer()
        {
            // Debounce timer, created stopped. ScheduleReload restarts it on each watcher event
            // and ReloadTimerTick stops it before reloading, so it fires once, one second after
            // the last event of a burst. For example, three files created in quick succession
            // produce one reload.
            _reloadTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };

            _reloadTimer.Tick += ReloadTimerTick;
        }

        private void ReloadTimerTick(object sender, EventArgs e)
        {
            _reloadTimer?.Stop();
            _ = ReloadAsync();
        }

        private void ScheduleReload()
        {
            // Stop followed by Start restarts the full one-second interval. A DispatcherTimer
            // belongs to the UI thread, which is why the watcher handlers marshal this call
            // through the dispatcher.
            _reloadTimer?.Stop();
            _reloadTimer?.Start();
        }

        // ---------------- FILE WATCHER ----------------

        private void InitialiseWatcher()
        {
            // Reached from the constructor without an existence check. Assigning
            // FileSystemWatcher.Path to a directory that does not exist throws ArgumentException.
            Common.Helper.CreateDirectoryIfNotExist(_recordingFolder);

            _watcher = new FileSystemWatcher
            {
                Path = _recordingFolder,
                Filter = "*.*",
                IncludeSubdirectories = false,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite
            };

            // Watcher events arrive on thread-pool threads, so BeginInvoke posts ScheduleReload to
            // the UI dispatcher. When Application.Current is null, the event is dropped.
            _watcher.Created += (_, _) => Application.Current?.Dispatcher.BeginInvoke(ScheduleReload);
            _watcher.Deleted += (_, _) => Application.Current?.Dispatcher.BeginInvoke(ScheduleReload);
            _watcher.Renamed += (_, _) => Application.Current?.Dispatcher.BeginInvoke(ScheduleReload);

            _watcher.EnableRaisingEvents = true;
        }

        // ---------------- FILTERING ----------------

        private bool FilterItem(object obj)
        {
            // Anything that is not a RecordingFileItem is hidden.
            if (obj is not RecordingFileItem item) return false;

            bool extensionMatch =
                SelectedFormats.Equals("All", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Extension, SelectedFormats, StringComparison.OrdinalIgnoreCase);

            // The time of day on StartDate is ignored through .Date, and EndDate covers its whole
            // day: the upper bound is the next midnight and is exclusive. With EndDate at 14:30, a
            // file written at 23:59 that day still matches.
            bool dateMatch =
                item.LastWriteTime >= StartDate.Date &&
                item.LastWriteTime < EndDate.Date.AddDays(1);

            return extensionMatch && dateMatch;
        }

        private void ApplyFilter()
        {
            ItemsView.Refresh();
            // Counts what passes the filter after Refresh, meaning the visible items rather than
            // Items.Count.
            NumberImagesDisplayed = ItemsView.OfType<RecordingFileItem>().Count();
        }

        // ---------------- DATE VALIDATION ----------------

        private bool IsValidDateRange(DateTime startDate, DateTime endDate)
        {
            // Cleared first so that a corrected range removes the earlier message.
            ErrorStatus = string.Empty;

            if (startDate > endDate)
            {
                // Only a start later than the end is rejected; equal dates form a valid one-day
                // range.
                ErrorStatus = StringResources.ExportWizard_DatesNotValid;
                return false;
            }

            return true;
        }

        // ---------------- THUMBNAILS ----------------

        private static Task StartThumbnailLoading(IReadOnlyList<RecordingFileItem> items, CancellationToken token)
        {
            // Works newest first and checks the token between files, so a thumbnail that is
            // already being decoded still finishes. Passing the token to Task.Run also skips the
            // work entirely if cancellation happens before the task starts.
            return Task.Run(() =>
            {
                foreach (var item in items)
                {
                    if (token.IsCancellationRequested)
                        return;

                    item.LoadThumbnail();
                }
            }, token);
        }

        // ---------------- DISPOSE ----------------

        public override void Dispose()
        {
            // Stops thumbnail loading, the debounce timer and the watcher, so no reload is
            // triggered after disposal.
            _thumbnailCts?.Cancel();
            _thumbnailCts?.Dispose();

            if (_reloadTimer is not null)
            {
                _reloadTimer.Stop();
                _reloadTimer.Tick -= ReloadTimerTick;
                _reloadTimer = null;
            }

            _watcher?.Dispose();
            _watcher = null;

            base.Dispose();
        }
    }

    internal static class RecordingBrowserState
    {
        /// <summary>
        /// A process-wide date range shared by every browser instance. Its defaults are computed
        /// once, when the class is first used.
        /// </summary>
        public static DateTime StartDate { get; set; } = DateTime.Today.AddYears(-10);
        public static DateTime EndDate { get; set; } = DateTime.Today;
    }
}

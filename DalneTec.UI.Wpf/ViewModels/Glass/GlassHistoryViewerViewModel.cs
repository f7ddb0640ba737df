/*
 * Lists the recorded glass images for one chosen day and filters them for display. Day folders
 * named yyyy-MM-dd sit under a Glass folder in the recording path. One watcher on that base folder
 * tracks day folders, and a second follows only the selected day's folder to add or drop images as
 * files change. Every change of date, format, view or flame direction rebuilds ListItems from the
 * full list _historicImages through FilterItems. Items report when viewed, and past a set count
 * the loaded ones farthest from the viewed position are unloaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.UI.Wpf.HelperClasses;

namespace DalneTec.UI.Wpf.ViewModels.Glass
{
    internal class GlassHistoryViewerViewModel : MessageViewModel, IDisposable
    {
        #region Fields
        /// <summary>
        /// Number of images kept loaded after a trim. Item_Viewed trims only once the loaded count
        /// passes 120 (100 × 1.2), and UnloadOutOfViewImages then cuts back to 100.
        /// </summary>
        const int Max_Loaded_Images = 100;
        private static ObservableCollection<string> _extensions = new() { ImageType.IMGX.ToString(), ImageType.PNG.ToString() };

        private static ObservableCollection<string> _views = new()
        { HistoryViews.Batch.ToString(), HistoryViews.Camera.ToString(), HistoryViews.Both.ToString() };

        private static ObservableCollection<string> _flameDirection = new()
        { GlassFlameDirection.None.ToString(), GlassFlameDirection.Right.ToString(), GlassFlameDirection.Left.ToString() };

        private static ObservableCollection<string> _iconSize = new()
        { IconSizes.Small.ToString(), IconSizes.Medium.ToString(), IconSizes.Large.ToString() };

        /// <summary>
        /// Thumbnail widths picked by SelectedIndexIconSize. Entry 0 (200) is also the size every
        /// item is parsed with in LoadImages and OnChanged.
        /// </summary>
        public ObservableCollection<int> ImageIconSize = new()
        { 200, 350, 500 };

        private readonly List<HistoricImageItemViewModel> _historicImages = [];
        /// <summary>
        /// Bound list shown to the view. It is also the lock object guarding _loadedImages, which
        /// both Item_Viewed and LoadImages touch.
        /// </summary>
        private readonly ObservableCollection<HistoricImageItemViewModel> _filteredImageModels = [];
        /// <summary>
        /// Items that have reported being viewed and are not yet unloaded. Being a set, repeated
        /// views of one item count once toward the trim limit.
        /// </summary>
        private readonly HashSet<HistoricImageItemViewModel> _loadedImages = [];

        private string _baseFileLocation;
        private FileSystemWatcher _imageFileWatcher;
        private FileSystemWatcher _directoryWatcher;
        private string[] _directoryNames;
        private SettingsBase _settings;
        /// <summary>
        /// Defaults to the second entry of Extensions, so PNG images are shown first.
        /// </summary>
        private string _selectedFormats = Extensions[1];
        /// <summary>
        /// Index 1 is the second entry of Views, Camera.
        /// </summary>
        private int _selectedViewIndex = 1;
        private int _selectedFlameTypeIndex;
        /// <summary>
        /// Index 1 is the medium size, 350 in ImageIconSize.
        /// </summary>
        private int _selectedIndexIconSize = 1;
        private DateTime _selectedDate = DateTime.Now;
        private List<DateTime> _blackOutDates = [];
        private int _numberImagesDisplayed;

        /// <summary>
        /// Creates the recording folder and its Glass subfolder if absent before watching them. It
        /// also subscribes to the settings event so that a changed recording path moves the
        /// watchers.
        /// </summary>
        public GlassHistoryViewerViewModel()
        {
            _settings = CommonServiceLocator.ServiceLocator.Current.GetInstance<SettingsBase>();

            ru.DataManagementSettings.DatabaseConnectionStatusChanged += DataManagementSettings_DatabaseConnectionStatusChanged;

            var folderLocation = ru.DataManagementSettings.RecordingPath;
            Helper.CreateDirectoryIfNotExist(folderLocation);

            var newBaseFileLocation = Path.Combine(folderLocation, "Glass");
            Helper.CreateDirectoryIfNotExist(newBaseFileLocation);

            _baseFileLocation = newBaseFileLocation;

            InitialiseDirectorySetup();
        }
        #endregion

        #region Methods

        #region Events

        private void DataManagementSettings_DatabaseConnectionStatusChanged()
        {
            // Recomputed and created on every event, even when it ends up matching the current
            // folder. A path differing only in letter case counts as the same, and nothing is
            // rebuilt.
            var newBaseFileLocation = Path.Combine(ru.DataManagementSettings.RecordingPath, "Glass");
            Helper.CreateDirectoryIfNotExist(newBaseFileLocation);

            if (!newBaseFileLocation.Equals(_baseFileLocation, StringComparison.OrdinalIgnoreCase))   // if new location and old location not match
            {
                // Old watchers are unhooked and disposed before the new ones are made, so events
                // from the previous folder stop.
                DisposeDirectoryEventHandlers();
                _baseFileLocation = newBaseFileLocation;
                InitialiseDirectorySetup();
            }
        }

        private void DirectoryWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            // Only a path present in the last directory listing triggers a rescan, so deleting
            // loose files in the base folder is ignored.
            if (_directoryNames.Contains(e.FullPath))
            {
                ReadAllDirectories();
            }
        }

        void DirectoryWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (!_directoryNames.Contains(e.FullPath))           // new folder is added
            {
                // The rescan runs first so the new folder joins _directoryNames and later events
                // for it are ignored. If the folder is the selected day, images are reloaded on
                // the dispatcher because LoadImages replaces bound collections.
                ReadAllDirectories();

                var changedDirectory = new DirectoryInfo(e.FullPath).Name;

                if (changedDirectory == _selectedDate.ToString("yyyy-MM-dd"))
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        LoadImages();
                    }));
                }
            }
        }

        private void OnDeleted(object sender, FileSystemEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Matched by full path. A file that was never listed or is already removed leaves
                // everything unchanged.
                var item = _historicImages.Where(i => i.FileName == e.FullPath).FirstOrDefault();
                if (item == null)
                {
                    return;
                }
                item.OnViewed -= Item_Viewed;
                _historicImages.Remove(item);
                FilterItems();
            }));
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Thread.Sleep(5);
                // Changed can fire several times for one file. Paths already listed are skipped so
                // each file appears once.
                if (_historicImages.Where(i => i.FileName == e.FullPath).FirstOrDefault() != null)
                {
                    return;
                }

                var tempFileItem = new HistoricImageItemViewModel(e.FullPath);

                // An item whose ParseFileNames returns false is dropped before it is subscribed or
                // listed.
                if (!tempFileItem.ParseFileNames(ImageIconSize[0]))
                {
                    return;
                }

                tempFileItem.OnViewed += Item_Viewed;
                _historicImages.Add(tempFileItem);
                FilterItems();
            }));
        }

        private void Item_Viewed(HistoricImageItemViewModel sender)
        {
            // The same lock LoadImages takes when it clears the loaded set.
            lock (_filteredImageModels)
            {
                _loadedImages.Add(sender);
                // The next trim after one cut to 100 needs 21 more newly viewed items, so the sort
                // in UnloadOutOfViewImages does not run on every view.
                if (_loadedImages.Count > Max_Loaded_Images * 1.2d)
                {
                    UnloadOutOfViewImages(sender.FilteredItemIndex);
                }

            }
        }

        #endregion

        #region Properties

        public ObservableCollection<HistoricImageItemViewModel> ListItems
        {
            get { return _filteredImageModels; }
        }

        public static ObservableCollection<string> Extensions
        {
            get { return _extensions; }
        }

        public string SelectedFormats
        {
            get { return _selectedFormats; }
            set
            {
                _selectedFormats = value;
                FilterItems();
                RaisePropertyChanged("SelectedFormats");
            }
        }

        public static ObservableCollection<string> Views
        {
            get { return _views; }
        }

        /// <summary>
        /// Index into Views. The last entry (Both) switches view filtering off in FilterItems.
        /// </summary>
        public int SelectedViewIndex
        {
            get { return _selectedViewIndex; }
            set
            {
                _selectedViewIndex = value;
                FilterItems();
                RaisePropertyChanged("SelectedViewIndex");
            }
        }

        public static ObservableCollection<string> FlameDirection
        {
            get { return _flameDirection; }
        }

        /// <summary>
        /// Index into FlameDirection. Index 0 (None) switches flame filtering off in FilterItems.
        /// </summary>
        public int SelectedFlameTypeIndex
        {
            get { return _selectedFlameTypeIndex; }
            set
            {
                _selectedFlameTypeIndex = value;
                FilterItems();
                RaisePropertyChanged("SelectedFlameTypeIndex");
            }
        }

        public static ObservableCollection<string> IconSize
        {
            get { return _iconSize; }
        }

        /// <summary>
        /// Also raises SelectedImageIconSize, which is derived from this index. For example, index
        /// 2 yields 500.
        /// </summary>
        public int SelectedIndexIconSize
        {
            get { return _selectedIndexIconSize; }
            set
            {
                _selectedIndexIconSize = value;
                RaisePropertyChanged("SelectedIndexIconSize");
                RaisePropertyChanged("SelectedImageIconSize");
            }
        }

        public int SelectedImageIconSize
        {
            // Valid indexes are 0 to 2; any other value makes the lookup throw.
            get { return ImageIconSize[SelectedIndexIconSize]; }
        }

        public int NumberImagesDisplayed
        {
            get { return _numberImagesDisplayed; }
            private set
            {
                _numberImagesDisplayed = value;
                RaisePropertyChanged("NumberImagesDisplayed");
            }
        }

        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                // Setting the date reloads that day's folder at once. A date with no folder empties
                // the list.
                _selectedDate = value;
                LoadImages();
                RaisePropertyChanged("SelectedDate");
            }
        }

        /// <summary>
        /// FindBlackOutDates refills this same list in place and raises the change itself,
        /// bypassing this setter.
        /// </summary>
        public List<DateTime> BlackOutDates
        {
            get { return _blackOutDates; }
            set
            {
                _blackOutDates = value;
                RaisePropertyChanged("BlackOutDates");
            }
        }

        public DateTime StartDate
        {
            get;
            private set;
        }

        /// <summary>
        /// Set to the current time on each successful rescan, not to the newest folder's date.
        /// </summary>
        public DateTime EndDate
        {
            get;
            private set;
        }

        #endregion

        /// <summary>
        /// Order matters here. Both watchers must exist before SelectedDate is set, because its
        /// setter runs LoadImages, which reconfigures _imageFileWatcher. The directory scan comes
        /// first so StartDate and the blackout dates are ready.
        /// </summary>
        private void InitialiseDirectorySetup()
        {
            SetUpDirectoryWatcher();
            SetupFileWatcher();
            ReadAllDirectories();
            SelectedDate = DateTime.Now;
        }

        /// <summary>
        /// Watches the base folder itself without subdirectories and handles only Changed and
        /// Deleted for day folders.
        /// </summary>
        private void SetUpDirectoryWatcher()
        {
            _directoryWatcher = new FileSystemWatcher
            {
                Path = _baseFileLocation,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName
                    | NotifyFilters.Attributes | NotifyFilters.LastWrite | NotifyFilters.LastAccess,
                Filter = "*.*"
            };

            _directoryWatcher.EnableRaisingEvents = true;
            _directoryWatcher.Changed += DirectoryWatcher_Changed;
            _directoryWatcher.Deleted += DirectoryWatcher_Deleted;
        }

        private void SetupFileWatcher()
        {
            // Created with no Path and events off. LoadImages points it at the selected day folder
            // and enables it.
            _imageFileWatcher = new FileSystemWatcher
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName
                    | NotifyFilters.Attributes | NotifyFilters.LastWrite | NotifyFilters.LastAccess,
                Filter = "*.*"
            };
            _imageFileWatcher.Changed += OnChanged;
            _imageFileWatcher.Deleted += OnDeleted;
        }

        public void ReadAllDirectories()
        {
            // Stored as full paths, which the folder watcher handlers compare with e.FullPath.
            _directoryNames = Directory.GetDirectories(_baseFileLocation);

            // With no day folders, StartDate, EndDate and the blackout dates keep their previous
            // values.
            if (_directoryNames.Length == 0)
            {
                return;
            }

            var maxDirName = new DirectoryInfo(_directoryNames[_directoryNames.Length - 1]).Name;

            // The earliest folder whose name parses as yyyy-MM-dd is used as the first day.
            // Folders whose names do not parse are skipped. With none parsing, the earlier values
            // are kept.
            var minDate = DateTime.MaxValue;
            foreach (var directoryName in _directoryNames)
            {
                if (DateTime.TryParseExact(new DirectoryInfo(directoryName).Name, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate) && parsedDate < minDate)
                    minDate = parsedDate;
            }
            if (minDate == DateTime.MaxValue)
                return;
            DateTime.TryParseExact(maxDirName, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var maxDate);

            // Update StartDate and EndDate
            StartDate = minDate;
            EndDate = DateTime.Now;
            RaisePropertyChanged("StartDate");
            RaisePropertyChanged("EndDate");
            FindBlackOutDates();
        }

        void LoadImages()
        {
            // Only the date part is formatted, so any time of day on SelectedDate selects the same
            // folder.
            var directoryPath = Path.Combine(_baseFileLocation, SelectedDate.ToString("yyyy-MM-dd"));

            // A date without a day folder lists no images, and the watcher stops following the
            // previous day's folder.
            var dayFolderExists = Directory.Exists(directoryPath);
            _imageFileWatcher.EnableRaisingEvents = false;
            if (dayFolderExists)
            {
                _imageFileWatcher.Path = directoryPath;
                _imageFileWatcher.EnableRaisingEvents = true;
            }

            var files = dayFolderExists ? Directory.GetFiles(directoryPath, "*.*") : Array.Empty<string>();

            if (_historicImages != null && _historicImages.Count > 0)
            {
                // Old items are unsubscribed and disposed before the list is cleared, so they no
                // longer add to the new day's loaded set.
                foreach (var oldimage in _historicImages)
                {
                    oldimage.OnViewed -= Item_Viewed;
                    oldimage.Dispose();
                }
            }

            lock (_filteredImageModels)
            {
                // Cleared under the same lock Item_Viewed takes.
                _loadedImages.Clear();
            }

            _historicImages.Clear();

            foreach (var file in files)
            {
                var historicImage = new HistoricImageItemViewModel(file);

                // Every file in the folder is tried, and ones ParseFileNames rejects are left out
                // unsubscribed.
                if (historicImage.ParseFileNames(ImageIconSize[0]))
                {
                    historicImage.OnViewed += Item_Viewed;
                    _historicImages.Add(historicImage);
                }
            }
            FilterItems();
        }

        private void FilterItems()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            int filteredIndex = 0;
            var tempFilteredImages = new List<HistoricImageItemViewModel>();
            // Reset first so an empty result shows zero.
            NumberImagesDisplayed = 0;

            // With no images the displayed list is emptied before returning.
            if (_historicImages.Count == 0 || _historicImages == null)
            {
                _filteredImageModels.Clear();
                return;
            }

            int length = _historicImages.Count;

            for (int i = 0; i < length; i++)
            {
                var imgModel = _historicImages[i];
                // View and ReversalDirection are compared as integers with the selected indexes.
                // These checks hold only while those values line up with the positions in Views
                // and FlameDirection.
                int viewIndex = (int)imgModel.View;
                int reversalDirection = (int)imgModel.ReversalDirection;
                // The format is the string form of Utility.GetFrameImageFormat's result, compared
                // exactly with the selected Extensions string.
                string format = (Utility.GetFrameImageFormat(imgModel.FileName).ToString());

                if (SelectedFormats == format)
                {
                    // For example, SelectedViewIndex 2 (Views.Count - 1, Both) lets every view
                    // pass, while 1 passes only images whose View is 1.
                    if ((SelectedViewIndex == viewIndex) || (SelectedViewIndex == Views.Count - 1))
                    {
                        if ((SelectedFlameTypeIndex == reversalDirection) || (SelectedFlameTypeIndex == 0))
                        {

                            // FilteredItemIndex counts matches in scan order, before the sort by
                            // ReversalNumber. UnloadOutOfViewImages measures distance with these
                            // numbers.
                            imgModel.FilteredItemIndex = filteredIndex;
                            filteredIndex++;
                            tempFilteredImages.Add(imgModel);
                        }
                    }
                }
            }

            // The bound collection is cleared and refilled in ReversalNumber order.
            _filteredImageModels.Clear();

            _filteredImageModels.AddRange(tempFilteredImages.OrderBy(x => x.ReversalNumber).ToList());

            NumberImagesDisplayed = filteredIndex;
            tempFilteredImages.Clear();

            var ticks = stopwatch.ElapsedTicks;

            float elapsed = ((1000f * ticks) / Stopwatch.Frequency);
            tempFilteredImages = null;
        }

        /// <summary>
        /// Lists every day from one month before StartDate up to yesterday that has no yyyy-MM-dd
        /// folder. Today is never listed because the range stops at yesterday.
        /// </summary>
        private void FindBlackOutDates()
        {
            if (!Directory.Exists(_baseFileLocation))
                return;

            // Get all existing folder names as a HashSet for O(1) lookup
            var existingFolders = new HashSet<string>(
                Directory.GetDirectories(_baseFileLocation)
                    .Select(Path.GetFileName)
                    .Where(name => DateTime.TryParseExact(name, "yyyy-MM-dd",
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            );

            // For example, with the first folder on the 10th of a month, the 10th of the previous
            // month through the 9th are all listed, since no folder is earlier than StartDate.
            var startDate = StartDate.AddMonths(-1);
            var endDate = DateTime.Now.AddDays(-1);
            _blackOutDates.Clear();

            // Find all dates that don't have folders
            var missingDates = Enumerable.Range(0, (endDate - startDate).Days + 1)
                .Select(d => startDate.AddDays(d))
                .Where(d => !existingFolders.Contains(d.ToString("yyyy-MM-dd")));

            foreach (var date in missingDates)
            {
                _blackOutDates.Add(date);
            }

            RaisePropertyChanged("BlackOutDates");
        }

        /// <summary>
        /// Sorts loaded items farthest first by the distance of FilteredItemIndex from nearIndex,
        /// then unloads and forgets enough to leave Max_Loaded_Images. For example, with 121 loaded
        /// and nearIndex 50, the 21 with the largest |index − 50| are unloaded and 100 remain.
        /// </summary>
        private void UnloadOutOfViewImages(int nearIndex)
        {
            var list = _loadedImages.ToList();
            list.Sort((HistoricImageItemViewModel x, HistoricImageItemViewModel y) =>
            {
                return Math.Abs(y.FilteredItemIndex - nearIndex).CompareTo(Math.Abs(x.FilteredItemIndex - nearIndex));
            });
            var noOfImagesToRemove = list.Count() - Max_Loaded_Images;
            if (noOfImagesToRemove < 1)
                return;
            for (int i = 0; i < noOfImagesToRemove; i++)
            {
                var image = list[i];
                image.Unload();
                _loadedImages.Remove(image);
            }
        }

        #endregion

        /// <summary>
        /// Unhooks the settings event, then the watchers.
        /// </summary>
        public void Dispose()
        {
            ru.DataManagementSettings.DatabaseConnectionStatusChanged -= DataManagementSettings_DatabaseConnectionStatusChanged;
            DisposeDirectoryEventHandlers();
        }

        public void DisposeDirectoryEventHandlers()
        {
            // If the base folder is gone at this point, the watchers stay hooked up and
            // undisposed.
            if (!Directory.Exists(_baseFileLocation))
                return;

            _imageFileWatcher.Changed -= OnChanged;
            _imageFileWatcher.Deleted -= OnDeleted;
            _directoryWatcher.Changed -= DirectoryWatcher_Changed;
            _directoryWatcher.Deleted -= DirectoryWatcher_Deleted;

            _imageFileWatcher.Dispose();
            _directoryWatcher.Dispose();
        }
    }
}

/*
 * Shows recorded batch-analysis image files from a recording folder one at a time, newest first,
 * and lets the user step through them. SetRecordingFolder picks the folder from the recording path
 * and flame direction and starts a file watcher. Each watcher change queues UpdateRecordedFiles on
 * the UI thread, which rescans the folder and calls OpenFile. OpenFile reads the first frame of a
 * file on a worker thread under a lock, builds a temperature LUT, colours the frame and pushes the
 * file's batch results into BatchMatrix and TableVM. _openedFileIndx and _openedFilePath are
 * shared by the stepping commands, the rescans and OpenFile.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Recording;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.Glass;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;
using DalneTec.Devices.Api;
using DalneTec.Devices.IOModules;
using DalneTec.Processors.Applications.Glass;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Views;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DalneTec.UI.Wpf.ViewModels.Glass
{
    public class GlassBatchPlaybackControlViewModel : VideoControlViewModelBase, ITileView
    {
        private GlassFlameDirection _flameDirection;
        /// <summary>
        /// Reads and writes the base class's _displaySettings field cast to the glass type. The as
        /// cast yields null if a different settings type was stored, so every Show* property below
        /// needs a glass settings object passed to the constructor.
        /// </summary>
        private new GlassVideoDisplayControlSettings DisplaySettings { get => _displaySettings as GlassVideoDisplayControlSettings; set => _displaySettings = value; }
        public ICommand ShowLatestCommand { get; private set; }
        public ICommand NextFrameCommand { get; private set; }
        public ICommand PreviousFrameCommand { get; private set; }
        public BatchTableControlViewModel TableVM { get; private set; }
        /// <summary>
        /// Flat row-major list of Rows*Columns cells, rebuilt for every opened file by
        /// UpdateBatchResults. Cell (row, col) sits at row*Columns+col, so row 1, col 2 of a 3x4
        /// grid is index 6.
        /// </summary>
        private List<BatchDisplayCell> _batchMatrix;
        public Brush MatrixTextBrush { get; private set; } = Brushes.Black;
        private WriteableBitmap _overlayImage;
        private string _recordingFolder;
        private string _openedFilePath;
        /// <summary>
        /// Position in _recordingFiles, where 0 is the newest file because the list is sorted by
        /// descending creation time.
        /// </summary>
        private int _openedFileIndx;
        private FileSystemWatcher _recordingWatcher;
        private List<FileSystemInfo> _recordingFiles;
        private TemperatureLUT _frameLUT;
        private FrameProcessPipeline _frameProcessPipeline;
        private GlassFlowDirection _glassFlowDirection;
        private bool _loadOldFile;
        private bool _isMaximized;
        private string _currentFileDateTime;
        /// <summary>
        /// True means a folder rescan jumps to index 0 so the newest recording is shown; false
        /// makes a rescan reopen the file at _openedFilePath.
        /// </summary>
        private bool _isShowingLatest = true;
        /// <summary>
        /// Serialises the worker-thread bodies of OpenFile, which the commands, LoadOldFile and
        /// watcher-driven rescans can start at the same time.
        /// </summary>
        private readonly object _openFileLock = new object();
        /// <summary>
        /// Holds one entry for every possible 16-bit raw value (65536); CopyLut refills it each
        /// time a file is opened.
        /// </summary>
        private ushort[] _framelutBuffer = new ushort[65536];

        /// <summary>
        /// Setting this reopens the current file, so the frame is reprocessed or shown from stored
        /// values as the new flag requires.
        /// </summary>
        public bool LoadOldFile { get => _loadOldFile; set { _loadOldFile = value; OpenFile(_openedFileIndx); } }

        public bool IsMaximized { get => _isMaximized; set { _isMaximized = value; RaisePropertyChanged(nameof(IsMaximized)); } }

        public string CurrentFileDateTime
        {
            get => _currentFileDateTime;
            set
            {
                _currentFileDateTime = value;
                RaisePropertyChanged(nameof(CurrentFileDateTime));
            }
        }

        public string OpenedFilePath { get => _openedFilePath; set { _openedFilePath = value; RaisePropertyChanged(nameof(OpenedFilePath)); } }

        public int Rows { get; set; }
        public int Columns { get; set; }
        public List<BatchDisplayCell> BatchMatrix { get { return _batchMatrix; } }

        /// <summary>
        /// These Show* properties keep no state of their own; they read and write the shared
        /// GlassDisplaySettings object, so changes land in the settings passed to the constructor.
        /// </summary>
        public bool ShowBatchOverlay
        {
            get { return DisplaySettings.GlassDisplaySettings.ShowBatchOverlay; }
            set { DisplaySettings.GlassDisplaySettings.ShowBatchOverlay = value; RaisePropertyChanged(nameof(ShowBatchOverlay)); }
        }

        public bool ShowMatrix
        {
            get { return DisplaySettings.GlassDisplaySettings.ShowMatrix; }
            set { DisplaySettings.GlassDisplaySettings.ShowMatrix = value; RaisePropertyChanged(nameof(ShowMatrix)); }
        }

        public bool ShowBatchTable
        {
            get { return DisplaySettings.GlassDisplaySettings.ShowBatchTable; }
            set { DisplaySettings.GlassDisplaySettings.ShowBatchTable = value; RaisePropertyChanged(nameof(ShowBatchTable)); }
        }

        public bool ShowBatchPercent
        {
            get { return DisplaySettings.GlassDisplaySettings.ShowBatchPercent; }
            set { DisplaySettings.GlassDisplaySettings.ShowBatchPercent = value; RaisePropertyChanged(nameof(ShowBatchPercent)); }
        }

        public bool ShowFoamPercent
        {
            get { return DisplaySettings.GlassDisplaySettings.ShowFoamPercent; }
            set { DisplaySettings.GlassDisplaySettings.ShowFoamPercent = value; RaisePropertyChanged(nameof(ShowFoamPercent)); }
        }

        public bool ShowMaxTemp
        {
            get { return DisplaySettings.GlassDisplaySettings.ShowMaxTemp; }
            set { DisplaySettings.GlassDisplaySettings.ShowMaxTemp = value; RaisePropertyChanged(nameof(ShowMaxTemp)); }
        }

        public bool ShowMeanTemp
        {
            get { return DisplaySettings.GlassDisplaySettings.ShowMeanTemp; }
            set { DisplaySettings.GlassDisplaySettings.ShowMeanTemp = value; RaisePropertyChanged(nameof(ShowMeanTemp)); }
        }

        public bool ShowMinTemp
        {
            get { return DisplaySettings.GlassDisplaySettings.ShowMinTemp; }
            set { DisplaySettings.GlassDisplaySettings.ShowMinTemp = value; RaisePropertyChanged(nameof(ShowMinTemp)); }
        }

        public Color MatrixTextColor
        {
            get { return DisplaySettings.GlassDisplaySettings.MatrixTextColor; }
            set
            {
                DisplaySettings.GlassDisplaySettings.MatrixTextColor = value;
                // A new brush is made on each change, and both properties are raised so bindings
                // to either the colour or the brush update.
                MatrixTextBrush = new SolidColorBrush(value);
                RaisePropertyChanged(nameof(MatrixTextColor));
                RaisePropertyChanged(nameof(MatrixTextBrush));
            }
        }

        public WriteableBitmap OverlayImage { get => _overlayImage; set { _overlayImage = value; RaisePropertyChanged(nameof(OverlayImage)); } }

        /// <summary>
        /// Always false for this view.
        /// </summary>
        public bool IsPlaying
        {
            get { return false; }
        }

        /// <summary>
        /// Next moves toward newer files, so it is possible whenever the current index is above 0.
        /// </summary>
        public bool CanShowNext
        {
            get { return _openedFileIndx > 0; }
        }

        /// <summary>
        /// Previous moves toward older files, up to the last index of the descending list.
        /// </summary>
        public bool CanShowPrevious
        {
            get { return _openedFileIndx < _recordingFiles.Count - 1; }
        }

        public bool IsShowingLatest { get { return _isShowingLatest; } set { _isShowingLatest = value; RaisePropertyChanged(nameof(IsShowingLatest)); } }

        /// <summary>
        /// Returns 1 for the default GlassFlowDirection value and -1 for any other; it is raised
        /// again each time an opened file sets _glassFlowDirection.
        /// </summary>
        public int BatchTransformY
        {
            get { return _glassFlowDirection != default(GlassFlowDirection) ? -1 : 1; }
        }

        public GlassBatchPlaybackControlViewModel(string viewId, GlassFlameDirection flameDirection, GlassVideoDisplayControlSettings glassDisplayPlayBackSettings)
        {
            _viewId = viewId;
            _flameDirection = flameDirection;
            _loadOldFile = false;
            // Must be set before MatrixTextColor is read below, since that getter goes through
            // DisplaySettings.
            DisplaySettings = glassDisplayPlayBackSettings;

            MatrixTextBrush = new SolidColorBrush(MatrixTextColor);

            NextFrameCommand = new DelegateCommand(NextFrame);
            PreviousFrameCommand = new DelegateCommand(PreviousFrame);
            ShowLatestCommand = new DelegateCommand(ShowLatest);

            RoiControlVM = new RoiControlViewModel(new RoiSettings(), new RoiConfiguration(), null, false) { IsVisible = false };
            this.CameraType = Cameras.AllInOneVideo;
            _overlayImage = BitmapFactory.New(VideoWidth, VideoHeight);
            _overlayImage.Clear(Colors.White);
            // A 1x1 placeholder built with the default flow direction; OpenFile replaces it with
            // one that uses the file's flow direction, and UpdateBatchResults resizes it.
            TableVM = new BatchTableControlViewModel(1, 1, DisplaySettings.GlassDisplaySettings, _glassFlowDirection);
            PaletteControlVM = new PaletteControlViewModel(DisplaySettings.PaletteSettings, null);
            PaletteControlVM.PaletteChanged += PaletteViewModel_PaletteChanged;
            _batchMatrix = new List<BatchDisplayCell>();

            // The folder must be set before the scan, because UpdateRecordedFiles returns at once
            // when _recordingFolder is empty or missing.
            SetRecordingFolder();
            UpdateRecordedFiles();
        }

        private void NextFrame()
        {
            try
            {
                // Decrementing moves to a newer file; if the index drops below 0, OpenFile falls
                // back to index 0.
                OpenFile(--_openedFileIndx);
                IsShowingLatest = false;
            }
            catch (Exception ex)
            {
                ExceptionWindowViewModel exceptionVM = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionVM);
            }
        }

        private void PreviousFrame()
        {
            try
            {
                // Incrementing moves to an older file; an index past the end is reset to 0 by
                // OpenFile.
                OpenFile(++_openedFileIndx);
                IsShowingLatest = false;
            }
            catch (Exception ex)
            {
                ExceptionWindowViewModel exceptionVM = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionVM);
            }
        }

        private void ShowLatest()
        {
            try
            {
                // Set before opening so that later folder rescans also keep jumping to the newest
                // file.
                IsShowingLatest = true;
                OpenFile(0);
            }
            catch (Exception ex)
            {
                ExceptionWindowViewModel exceptionVM = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionVM);
            }
        }

        protected override void SettingChanged(object sender, SettingChangedEventArgs e)
        {
            // Only a change of DataManagementSettings updates the folder and retargets the
            // watcher.
            if (e.SettingName == "DataManagementSettings")
                SetRecordingFolder();
            base.SettingChanged(sender, e);
        }

        private void SetRecordingFolder()
        {
            // A Static flame direction maps to the single-flame folder; every other direction uses
            // the dynamic-flame folder for that direction.
            if (_flameDirection == GlassFlameDirection.Static)
                _recordingFolder = Helper.GetBatchAnalysisFolder(_settings.DataManagementSettings.RecordingPath, GlassFlameMode.Single, GlassFlameDirection.Static);
            else
                _recordingFolder = Helper.GetBatchAnalysisFolder(_settings.DataManagementSettings.RecordingPath, GlassFlameMode.Dynamic, _flameDirection);

            // The watcher is created once; later folder changes only retarget its Path, so its
            // event handler is not attached twice.
            if (_recordingWatcher == null)
            {
                _recordingWatcher = new FileSystemWatcher(_recordingFolder, "*.imgx");
                _recordingWatcher.NotifyFilter = NotifyFilters.LastAccess | NotifyFilters.LastWrite;
                _recordingWatcher.Changed += _recordingWatcher_Changed;
                _recordingWatcher.EnableRaisingEvents = true;
            }
            else
                _recordingWatcher.Path = _recordingFolder;
        }

        /// <summary>
        /// Raised on a watcher thread; the refresh is passed to the UI thread.
        /// </summary>
        private void _recordingWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            Application.Current?.Dispatcher.BeginInvoke(new Action(UpdateRecordedFiles));
        }

        private void UpdateRecordedFiles()
        {
            if (string.IsNullOrWhiteSpace(_recordingFolder) || !Directory.Exists(_recordingFolder))
                return;

            try
            {
                DirectoryInfo directory = new DirectoryInfo(_recordingFolder);
                // Sorted newest first by creation time, so index 0 is the latest recording.
                _recordingFiles = directory.GetFileSystemInfos("*.imgx", SearchOption.TopDirectoryOnly).OrderByDescending(x => x.CreationTimeUtc).ToList();

                // When the user has stepped away from the latest file, the same file is reopened
                // by path; FindIndex gives -1 if it has gone, and OpenFile then shows index 0.
                if (!_isShowingLatest && !string.IsNullOrWhiteSpace(_openedFilePath))
                    OpenFile(_recordingFiles.FindIndex(x => x.FullName == _openedFilePath));
                else
                    OpenFile(0);

                RaisePropertyChanged(nameof(CanShowNext));
                RaisePropertyChanged(nameof(CanShowPrevious));
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error updating recording storage folder", ex);
            }
        }

        /// <summary>
        /// Async void: exceptions inside the task are logged here, as the callers' try blocks do
        /// not see them.
        /// </summary>
        private async void OpenFile(int fileIndx)
        {
            // An empty folder leaves the current view unchanged.
            if (_recordingFiles.Count == 0)
                return;

            // Any out-of-range index, such as the -1 from NextFrame at the newest file or a missed
            // path lookup, falls back to the newest file.
            if (fileIndx < 0 || fileIndx >= _recordingFiles.Count)
                fileIndx = 0;

            string filePath = _recordingFiles[fileIndx].FullName;

            if (!File.Exists(filePath))
            {
                FileNotFoundException fileException = new FileNotFoundException("File not found", _currentOpenFilePath);
                ErrorLogService.Error(GetType(), "Error opening file", fileException);
                RadMessageBox.Alert(StringResources.FileNotFoundError);
                return;
            }

            try
            {
            await Task.Run(() =>
            {
                lock (_openFileLock)
                {
                //Wait for the file to be downloaded from OneDrive
                int waitCount = 0;
                // Polls every 100 ms while the file is marked Offline. After 21 waits, about 2.1
                // seconds, the open is abandoned, and the index, the path and the frame on screen
                // stay as they were.
                while ((File.GetAttributes(filePath) & FileAttributes.Offline) == FileAttributes.Offline)
                {
                    if (waitCount > 20)
                        return;

                    Thread.Sleep(100);
                    waitCount++;
                }

                // A new pipeline and default camera settings are created for each file, so
                // processing never reuses the previous file's pipeline object.
                _frameProcessPipeline = new FrameProcessPipeline();
                _cameraSettings = new DalneTec.Devices.Api.Level2.CameraSettings();

                using (IImageFileReader reader = ImageFileFactory.OpenRead(filePath))
                {
                    if (reader != null)
                    {
                        GlassFrameMetaData frameMetaData = GlassFrameMetaData.FromXml(reader.MetaData.ApplicationMetaData.Content);

                        if (frameMetaData == null)
                        {
                            //We're probably opening the wrong type of file.
                            _openedFileIndx = fileIndx++;
                            return;
                        }

                        GlassFurnaceSettings furnaceSettings = frameMetaData.GlassFurnaceSettings;
                        // The flow direction comes from the furnace settings saved in the file, so
                        // TableVM is rebuilt here to match it before the batch results are filled
                        // in.
                        _glassFlowDirection = furnaceSettings.FlowDirection;
                        RaisePropertyChanged(nameof(BatchTransformY));
                        TableVM = new BatchTableControlViewModel(1, 1, DisplaySettings.GlassDisplaySettings, _glassFlowDirection);
                        RaisePropertyChanged(nameof(TableVM));

                        ImageFrame newFrame = reader.ReadFrame(0);
                        // The correction is chosen from the camera type, both calibration labels
                        // and the image size in the file header.
                        var correction = TemperatureCorrectionFactory.GetTemperatureCorrectionInstance(reader.Header.CameraType,
                            reader.Header.CalLabel1, reader.Header.CalLabel2, (int)reader.Header.ImageWidth, (int)reader.Header.ImageHeight);
                        // WindowTransmission is stored in thousandths, so 950 becomes 0.95.
                        correction.SetRawInputModifiers(1.0, (double)reader.Header.WindowTransmission / 1000.0, false, 0.0);

                        // The LUT is built from the frame's own emissivity, background and ambient
                        // temperatures, with background mode fixed to Manual. It is then copied to
                        // _framelutBuffer and handed to the pipeline.
                        _frameLUT = new TemperatureLUT(correction, newFrame.MetaData.Emissivity, newFrame.MetaData.BgTempC, BackgroundMode.Manual, newFrame.AmbientC);
                        _frameLUT.CopyLut(ref _framelutBuffer);
                        _frameProcessPipeline.FrameLUT = _frameLUT;

                        _deviceConfiguration = reader.MetaData.DeviceConfiguration;

                        // With LoadOldFile the frame is reprocessed through the pipeline. The min,
                        // max and mean stored in the file are written back afterwards, so the
                        // shown statistics are the recorded ones.
                        if (LoadOldFile)
                        {
                            var oldMin = newFrame.MetaData.MinTempC;
                            var oldMax = newFrame.MetaData.MaxTempC;
                            var oldMean = newFrame.MetaData.MeanTempC;

                            _frameProcessPipeline.ProcessImage(newFrame, _deviceConfiguration, _cameraSettings, null, 0);

                            newFrame.MetaData.MinTempC = oldMin;
                            newFrame.MetaData.MaxTempC = oldMax;
                            newFrame.MetaData.MeanTempC = oldMean;
                        }
                        else
                        {
                            // Without LoadOldFile the frame is not reprocessed; a new FrameData is
                            // built from the stored integrated raw values, which are passed for
                            // both arguments.
                            newFrame.FrameData = new FrameData(newFrame.FrameData.IntegratedRawValues, newFrame.FrameData.IntegratedRawValues);
                        }

                        newFrame.MetaData.AutoPaletteMinC = newFrame.MetaData.MinTempC;
                        // Adding 1 keeps the auto-palette span above zero when min equals max: 800
                        // and 800 give a range of 800 to 801.
                        newFrame.MetaData.AutoPaletteMaxC = newFrame.MetaData.MaxTempC + 1;

                        // Runs on the worker thread; UpdateVideoFrame sends only the pane resize
                        // to the UI thread.
                        UpdateVideoFrame(newFrame);

                        // The overlay bitmap is replaced only when the file carries overlay data;
                        // otherwise the previous overlay stays.
                        if (frameMetaData.OverlayData != null)
                            OverlayImage = Helper.WriteableBitmapFromBytes(frameMetaData.OverlayData);

                        UpdateBatchResults(frameMetaData.BatchResults);

                        var dateTime = new DateTime(reader.Header.DateTimeTicks);
                        // The "g" format gives the short date and short time in the current
                        // culture.
                        CurrentFileDateTime = dateTime.ToString("g");
                    }
                }

                // Reached only when no early return fired. The offline timeout keeps the previous
                // index and path and does not raise the can-step properties.
                _openedFileIndx = fileIndx;
                _openedFilePath = filePath;

                RaisePropertyChanged(nameof(CanShowNext));
                RaisePropertyChanged(nameof(CanShowPrevious));
                }
            });
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error opening file", ex);
            }
        }

        /// <summary>
        /// Builds the matrix in row-major order and copies each cell result into both the matrix
        /// and TableVM. CellResults needs at least Rows*Columns entries, RowResults needs Rows
        /// entries and ColumnResults needs Columns entries; a shorter list throws, and the catch in
        /// OpenFile logs it. A 0x0 result leaves an empty matrix.
        /// </summary>
        private void UpdateBatchResults(BatchResults batchResults)
        {
            Rows = batchResults.RowCount;
            Columns = batchResults.ColCount;

            _batchMatrix = new List<BatchDisplayCell>();

            for (int row = 0; row < Rows; row++)
                for (int col = 0; col < Columns; col++)
                    _batchMatrix.Add(new BatchDisplayCell(false));

            // TableVM is resized before the loops because BatchCells, RowTotals and ColumnTotals
            // are indexed to the new size below.
            TableVM.UpdateTableSize(Rows, Columns);

            int indexer = 0;
            for (int i = 0; i < Rows * Columns; i++)
            {
                BatchResultsItem batchResult = batchResults.CellResults[i];
                _batchMatrix[indexer].UpdateCell(batchResult);
                TableVM.BatchCells[indexer].UpdateCell(batchResult);
                indexer++;
            }

            for (int i = 0; i < Rows; i++)
            {
                BatchResultsItem batchResult = batchResults.RowResults[i];
                TableVM.RowTotals[i].UpdateCell(batchResult);
            }

            for (int i = 0; i < Columns; i++)
            {
                BatchResultsItem batchResult = batchResults.ColumnResults[i];
                TableVM.ColumnTotals[i].UpdateCell(batchResult);
            }

            RaisePropertyChanged(nameof(Rows));
            RaisePropertyChanged(nameof(Columns));
            RaisePropertyChanged(nameof(BatchMatrix));
        }

        /// <summary>
        /// Does nothing until a frame has been shown, since the pane size comes from the current
        /// frame.
        /// </summary>
        protected override void ReinitializeVideoPane(Cameras cameraType)
        {
            if (_currentFrame != null)
                ReinitializeVideoPaneBase(cameraType, _currentFrame.MetaData.FrameWidth, _currentFrame.MetaData.FrameHeight);
        }

        private void UpdateVideoFrame(ImageFrame frame)
        {
            // The pane is rebuilt only when the frame's data length differs from the current video
            // size. Invoke blocks the worker thread until the UI thread has finished the rebuild.
            if (_videoSize != frame.FrameData.Length)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ReinitializeVideoPaneBase(CameraType, frame.MetaData.FrameWidth, frame.MetaData.FrameHeight);
                });
            }

            // Stored as _currentFrame, which ReinitializeVideoPane reads for its width and height.
            _currentFrame = frame;
            ApplyColorPalette(frame);
            UpdateVideoPane();
        }

        private void PaletteViewModel_PaletteChanged(object sender, EventArgs e)
        {
            RefreshPalette();
        }

        public override RoiConfiguration RoiConfiguration => new RoiConfiguration();

        /// <summary>
        /// Guarded by _disposed, so repeated calls do nothing. Each handler is detached before its
        /// object is disposed and nulled.
        /// </summary>
        public override void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;

                if (PaletteControlVM != null)
                {
                    PaletteControlVM.PaletteChanged -= PaletteViewModel_PaletteChanged;
                    PaletteControlVM.Dispose();
                    PaletteControlVM = null;
                }

                if (_recordingWatcher != null)
                {
                    _recordingWatcher.Changed -= _recordingWatcher_Changed;
                    _recordingWatcher.Dispose();
                    _recordingWatcher = null;
                }

                base.Dispose();
            }
        }
    }
}

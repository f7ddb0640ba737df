/*
 * Plays back a recorded image file frame by frame. Raw pixel values become temperatures through a
 * lookup table, and each processed frame goes to the palette, analysis, status, ROI tag and
 * video-server consumers. A file picked in the recording list arrives through OnLoadPlaybackFile,
 * which opens a reader, loads header and metadata, builds the temperature table and processes the
 * first frame. Every later move, whether a toolbar command, a slicing bound or a timer tick, goes
 * through the CurrentFrameIndex setter, which rereads, reprocesses and redraws under a lock. A
 * stopwatch-paced timer advances frames during play, and a separate thread recomputes
 * reference-ROI mean temperatures about every five seconds.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Recording;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.Processors;
using DalneTec.Tags;
using DalneTec.UI.Wpf.AOI;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Views;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Telerik.Windows.Diagrams.Core;
using Timer = System.Timers.Timer;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class VideoPlayBackControlViewModel : VideoControlViewModelBase, IVideoHost
    {
        /// <summary>
        /// Thread running UpdateRoiMeanAsBackground for the whole life of the view model; Dispose
        /// waits for it to exit after clearing _isRoiMeanThreadrunning.
        /// </summary>
        private Thread _roiMeanAsBackgroundThread;
        /// <summary>
        /// Mean temperature of each ROI's reference ROI, keyed by the Id of the ROI that refers to
        /// it; cleared and refilled on each pass of UpdateRoiMeanTemperature.
        /// </summary>
        private readonly ConcurrentDictionary<string, float> _dictMeanRoiBackgroundTemperature;
        /// <summary>
        /// Loop flag read by the background thread between its 100 ms sleeps, so clearing it ends
        /// the thread within roughly one sleep plus one computation.
        /// </summary>
        private bool _isRoiMeanThreadrunning;
        /// <summary>
        /// Measures wall time since playback started or last looped; PlaybackTimer_Elapsed compares
        /// it with the time the next frame is due.
        /// </summary>
        private readonly Stopwatch _playbackStopWatch = new Stopwatch();
        private Timer _playbackTimer;
        private readonly RegisterUnregisterTag _registerUnregisterTag;
        /// <summary>
        /// Frame index at which the stopwatch was last started; frame due times are measured from
        /// here, not from frame 0.
        /// </summary>
        private int _playbackStartFrame;
        private TemperatureCorrection _temperatureCorrection;
        /// <summary>
        /// Serializes CurrentFrameIndex changes, which come from the UI thread and from the
        /// playback timer's thread-pool callbacks, so reading and processing a frame never overlap.
        /// </summary>
        private readonly object _currentFrameLock = new object();
        /// <summary>
        /// Lookup table from raw pixel value to temperature for the open file; built in
        /// OnLoadPlaybackFile and refreshed for each frame in UpdateFrameValues.
        /// </summary>
        private TemperatureLUT _frameLUT;
        /// <summary>
        /// One slot per possible ushort raw value, so any 16-bit pixel can index the copied table
        /// directly.
        /// </summary>
        private ushort[] _framelutBuffer = new ushort[65536];
        private FrameProcessPipeline _frameProcessPipeline;
        protected RoiConfiguration _roiConfiguration;
        private VideoService _videoService;
        private readonly VideoServer _videoServer;
        private FileInfo _fileInfo;
        /// <summary>
        /// Start of absolute time display; UpdatePlayBackFileInfo replaces it with the file's
        /// creation time.
        /// </summary>
        private DateTime _createDateTime = DateTime.Now;
        /// <summary>
        /// Chooses between elapsed time in the file and absolute clock time in
        /// RecordingTimeInSecondsToDisplayTime.
        /// </summary>
        private DisplayTime _displayTime;
        protected IImageFileReader _rfReader;
        protected TagCreator _tagCreator;
        private bool _isRoiEnabled = true;
        private DBRecordingListViewModel _dbRecordingListVM;
        private PlaybackFileInformation _playbackFileInfo = new PlaybackFileInformation();
        private VideoStatusPlayBackControlViewModel _videoStatusPlayBackControlVM;
        private string _currentPlaybackFileName = string.Empty;
        private int _currentFrameIndex;
        private bool _isPlaybackExpanded;
        private bool _isShowingPlayBackFileInfo;
        private bool _isFileLoaded;
        private bool _isPlaybackFileLoaded;
        private bool _isPlaybackSeekingEnabled;
        private bool _canExportFrame;
        private int _totalPlaybackTimeInSeconds;
        private string _lastPlaybackTimeInSeconds;
        private string _currentPlaybackTimeInSeconds;
        private int _totalPlaybackFrames;
        private bool _isVideoFileLoaded;
        private int _erfxMinRange;
        private int _erfxMaxRange;
        private bool _isErfxSlicingEnabled;

        /// <summary>
        /// Builds the child view models from the display settings saved under viewId, wires their
        /// events, registers with the video service and starts the ROI-mean thread; no file is open
        /// until the recording list raises PlaybackFileLoaded.
        /// </summary>
        public VideoPlayBackControlViewModel(string viewId, string viewName)
        {
            _viewId = viewId;
            _viewName = viewName;
            // Restores the saved settings for this view id; Dispose writes them back under the
            // same id.
            DisplaySettings = VideoDisplayPlayBackControlSettings.FromString(ru.DisplaySettings.GetControlSetting(_viewId).Value);
            Name = viewName;
            IsShowingPlayBackFileInfo = false;
            IsFileLoaded = false;
            IsPlaybackExpanded = true;

            VideoControlVM = new VideoControlViewModel(DisplaySettings);
            PaletteControlVM = new PaletteControlViewModel(_displaySettings.PaletteSettings, null);
            PaletteControlVM.PaletteChanged += PaletteControlVM_PaletteChanged;
            VideoZoomControlVM = new VideoZoomControlViewModel(DisplaySettings) { ZoomedValue = 1 };
            _roiConfiguration = new RoiConfiguration();
            _roiConfiguration.RoiConfigurationChanged += RoiConfiguration_RoiConfigurationChanged;
            RoiControlVM = new RoiControlViewModel(_displaySettings.RoiSettings, _roiConfiguration) { IsVisible = false, DeviceName = Name, IsRoiGroupEnabled = false, IsDetectorRoiEnabled = false };
            RoiControlVM.ShapeComplete += RoiControlVM_ShapeComplete;
            RoiControlVM.ZoomDiagramChanged += RoiControlVM_ZoomDiagramChanged;
            RoiControlVM.RoiSettingsChanged += RoiControlVM_RoiSettingsChanged;
            RectangleRoiEditorControlVM = new RectangleRoiEditorControlViewModel(_roiConfiguration);
            InitializeAnalysisGridControl();
            CameraType = Cameras.Unknown;
            // Emissivity shown in the status bar is the playback override when enabled, otherwise
            // the inherited Emissivity value.
            _videoStatusPlayBackControlVM = new VideoStatusPlayBackControlViewModel(Name) { CameraType = Cameras.Unknown, Emissivity = DisplaySettings.PlaybackSettings.AdjustEmissivity ? DisplaySettings.PlaybackSettings.Emissivity : Emissivity, IsImageIntegrationEnabled = DisplaySettings.IsImageIntegration, IntegratedFrames = DisplaySettings.IntegrationFrames };
            RoiGraphSource = new RoiGraphSource(_roiConfiguration, new RoiConfiguration(), _displaySettings.RoiSettings, Name, true);
            VideoCrossCursorControlVM = new VideoCrossCursorControlViewModel();
            DBRecordingListVM = new DBRecordingListViewModel();
            DBRecordingListVM.PlaybackFileLoaded += OnLoadPlaybackFile;
            DBRecordingListVM.PlaybackFileUnloaded += OnUnloadPlaybackFile;
            CreateCommandInstance();
            CreateDialogServiceInstance();
            ru.DisplaySettings.DisplayUnitsChanged += DisplaySettings_DisplayUnitsChanged;
            _videoService = ServiceLocator.Current.GetInstance<VideoService>();
            // Registering passes this instance as an IVideoHost, so the server can pull frames
            // through GetImageFrame after each NewFrameDataAvailable call.
            _videoServer = _videoService.RegisterVideoServer(this);

            _tagCreator = ServiceLocator.Current.GetInstance<TagCreator>();
            // Tag registration works against the same ROI configuration the ROI events below
            // change, so ROI tags follow added and removed ROIs.
            _registerUnregisterTag = new RegisterUnregisterTag(_tagCreator, _roiConfiguration);

            // The thread field has no initializer, so in the constructor this block always runs;
            // it must create the readonly dictionary here, before the thread that fills it starts.
            if (_roiMeanAsBackgroundThread == null)
            {
                _dictMeanRoiBackgroundTemperature = new ConcurrentDictionary<string, float>();
                _roiMeanAsBackgroundThread = new Thread(UpdateRoiMeanAsBackground);
                _isRoiMeanThreadrunning = true;
                _roiMeanAsBackgroundThread.Start();
            }

            // Fresh camera settings hold the integration filters that
            // UpdatePipelineSettingsFromDisplaySettings copies in and the alarm configurations
            // LoadDataFromPlaybackFile reads.
            _cameraSettings = new CameraSettings();
        }

        public override RoiConfiguration RoiConfiguration => _roiConfiguration;

        public DBRecordingListViewModel DBRecordingListVM
        {
            get => _dbRecordingListVM;
            set
            {
                _dbRecordingListVM = value;
                RaisePropertyChanged("DBRecordingListVM");
            }
        }

        /// <summary>
        /// Narrows the base-class settings to the playback type; the getter yields null if another
        /// settings type was stored.
        /// </summary>
        protected VideoDisplayPlayBackControlSettings DisplaySettings
        {
            get => _displaySettings as VideoDisplayPlayBackControlSettings;
            set => _displaySettings = value;
        }

        public VideoStatusPlayBackControlViewModel VideoStatusPlayBackControlVM
        {
            get => _videoStatusPlayBackControlVM;
            set => _videoStatusPlayBackControlVM = value;
        }

        /// <summary>
        /// Central seek point: every frame move lands here, and the frame is reread, reprocessed,
        /// timed and redrawn only for an index in 0..FrameCount-1 with a reader and LUT present.
        /// Out-of-range values, such as Next at the last frame, are ignored without raising
        /// PropertyChanged.
        /// </summary>
        public int CurrentFrameIndex
        {
            get => _currentFrameIndex;
            set
            {
                lock (_currentFrameLock)
                {
                    if (value >= 0 && _rfReader != null && value < _rfReader.FrameCount && _frameLUT != null)
                    {
                        _currentFrameIndex = value;
                        UpdateFrameValues(_currentFrameIndex);

                        // Update Recording Time.
                        if (_totalPlaybackFrames > 0)
                        {
                            // Integer arithmetic maps the frame to whole seconds, plus one: frame
                            // 50 of 500 in a 20 s file gives 50*20/500+1 = 3.
                            int recordDurationInSeconds = _currentFrameIndex * _totalPlaybackTimeInSeconds / _totalPlaybackFrames + 1;
                            CurrentPlaybackTimeInSeconds = RecordingTimeInSecondsToDisplayTime(recordDurationInSeconds);
                        }
                        // _currentFrame was just reread by UpdateFrameValues, so the redraw and
                        // consumers see the processed frame at the new index.
                        UpdateVideoFrame(_currentFrame);
                        RaisePropertyChanged("CurrentFrameIndex");
                    }
                }
            }
        }

        /// <summary>
        /// Expanding the playback panel pauses playback if it is running.
        /// </summary>
        public bool IsPlaybackExpanded
        {
            get => _isPlaybackExpanded;
            set
            {
                _isPlaybackExpanded = value;
                if (_isPlaybackExpanded && IsPlaying)
                {
                    PlaybackPause();
                }
                RaisePropertyChanged("IsPlaybackExpanded");
            }
        }

        public string ViewId
        {
            get => _viewId;
            set => _viewId = value;
        }

        public string ViewName
        {
            get => _viewName;
            set => _viewName = value;
        }

        public bool IsRoiEnabled
        {
            get => _isRoiEnabled;
            set
            {
                _isRoiEnabled = value;
                RaisePropertyChanged("IsRoiEnabled");
            }
        }

        /// <summary>
        /// A single-frame file never shows the file information panel, whatever value is assigned.
        /// </summary>
        public bool IsShowingPlayBackFileInfo
        {
            get => _isShowingPlayBackFileInfo;
            set
            {
                if (_totalPlaybackFrames == 1)
                {
                    value = false;
                }
                _isShowingPlayBackFileInfo = value;
                RaisePropertyChanged("IsShowingPlayBackFileInfo");
            }
        }

        /// <summary>
        /// The Show* panel properties depend on this flag, so change notifications are raised for
        /// them as well.
        /// </summary>
        public bool IsFileLoaded
        {
            get => _isFileLoaded;
            set
            {
                _isFileLoaded = value;
                RaisePropertyChanged("IsFileLoaded");
                RaisePropertyChanged("ShowRoiPanel");
                RaisePropertyChanged("ShowPalettePanel");
                RaisePropertyChanged("ShowZoomPanel");
                RaisePropertyChanged("ShowFileInformationPanel");
                RaisePropertyChanged("ShowAnalysis");
            }
        }

        /// <summary>
        /// Setting this also refreshes the toolbar's seek and export state and shows or hides the
        /// file information panel.
        /// </summary>
        public bool IsPlaybackFileLoaded
        {
            get => _isPlaybackFileLoaded;
            set
            {
                _isPlaybackFileLoaded = value;
                RaisePropertyChanged("IsPlaybackFileLoaded");
                UpdatePlaybackToolbar();
                OpenPlaybackRecording();
            }
        }

        /// <summary>
        /// Besides storing the state, pushes it to the recording list and to the PlayOrPause hook,
        /// then recomputes which toolbar actions are enabled.
        /// </summary>
        public override bool IsPlaying
        {
            get => base.IsPlaying;
            set
            {
                base.IsPlaying = value;
                if (_dbRecordingListVM != null)
                {
                    _dbRecordingListVM.IsPlaying = value;
                    PlayOrPause(IsPlaying);
                }

                UpdatePlaybackToolbar();
            }
        }

        public bool IsPlaybackSeekingEnabled
        {
            get => _isPlaybackSeekingEnabled;
            set
            {
                _isPlaybackSeekingEnabled = value;
                RaisePropertyChanged("IsPlaybackSeekingEnabled");
            }
        }

        public bool CanExportFrame
        {
            get => _canExportFrame;
            set
            {
                _canExportFrame = value;
                RaisePropertyChanged("CanExportFrame");
            }
        }

        /// <summary>
        /// Also refreshes the end-time label, formatted in the current display time mode.
        /// </summary>
        public int TotalPlaybackTimeInSeconds
        {
            get => _totalPlaybackTimeInSeconds;
            set
            {
                _totalPlaybackTimeInSeconds = value;
                LastPlaybackTimeInSeconds = RecordingTimeInSecondsToDisplayTime(value);
            }
        }

        public string LastPlaybackTimeInSeconds
        {
            get => _lastPlaybackTimeInSeconds;
            set
            {
                _lastPlaybackTimeInSeconds = value;
                RaisePropertyChanged("LastPlaybackTimeInSeconds");
            }
        }

        public string CurrentPlaybackTimeInSeconds
        {
            get => _currentPlaybackTimeInSeconds;
            set
            {
                _currentPlaybackTimeInSeconds = value;
                RaisePropertyChanged("CurrentPlaybackTimeInSeconds");
            }
        }

        /// <summary>
        /// Tries to move the slicing upper bound to the frame count; that value is one past the
        /// last index, so the CurrentFrameIndex assignment inside ErfxMaxRange is ignored by the
        /// setter's range check.
        /// </summary>
        public int TotalPlaybackFrames
        {
            get => _totalPlaybackFrames;
            set
            {
                _totalPlaybackFrames = value;
                ErfxMaxRange = value;
                RaisePropertyChanged("TotalPlaybackFrames");
            }
        }

        public PlaybackFileInformation PlaybackFileInfo
        {
            get => _playbackFileInfo;
            set
            {
                _playbackFileInfo = value;
                RaisePropertyChanged("PlaybackFileInfo");
            }
        }

        public string CurrentPlaybackFileName
        {
            get => _currentPlaybackFileName;
            set
            {
                _currentPlaybackFileName = value;
                RaisePropertyChanged("CurrentPlaybackFileName");
            }
        }

        public bool IsVideoFileLoaded
        {
            get => _isVideoFileLoaded; set
            {
                _isVideoFileLoaded = value;
                RaisePropertyChanged("IsVideoFileLoaded");
            }
        }

        /// <summary>
        /// Rejects a lower bound above the upper one; an accepted value also seeks to that frame so
        /// the user sees where the slice starts.
        /// </summary>
        public int ErfxMinRange
        {
            get => _erfxMinRange;
            set
            {
                if (value <= _erfxMaxRange)
                {
                    _erfxMinRange = value;
                    RaisePropertyChanged("ErfxMinRange");
                    CurrentFrameIndex = value;
                }
            }
        }

        /// <summary>
        /// Rejects an upper bound below the lower one; an accepted value also seeks to that frame
        /// so the user sees where the slice ends.
        /// </summary>
        public int ErfxMaxRange
        {
            get => _erfxMaxRange;
            set
            {
                if (value >= _erfxMinRange)
                {
                    _erfxMaxRange = value;
                    RaisePropertyChanged("ErfxMaxRange");
                    CurrentFrameIndex = value;
                }
            }
        }

        /// <summary>
        /// Turning slicing on resets the range to the whole file, lower bound first so the upper
        /// bound check passes; the view ends on the last frame because ErfxMaxRange seeks there.
        /// </summary>
        public bool IsErfxSlicingEnabled
        {
            get => _isErfxSlicingEnabled;
            set
            {
                _isErfxSlicingEnabled = value;
                if (_isErfxSlicingEnabled)
                {
                    ErfxMinRange = 0;
                    ErfxMaxRange = _totalPlaybackFrames - 1;
                }
                RaisePropertyChanged("IsErfxSlicingEnabled");
            }
        }

        /// <summary>
        /// Returns the live frame object, which the next seek overwrites in place through
        /// ReadFrame.
        /// </summary>
        public ImageFrame CurrentFrame => _currentFrame;
        public PlaybackSettingsViewModel PlaybackSettingsVM { get; set; }
        public bool ShowPlaybackSlagSettings { get; set; }

        /// <summary>
        /// Guests lose the palette, zoom and ROI panels when the current user changes.
        /// </summary>
        protected override void SettingChanged(object sender, SettingChangedEventArgs eventArgs)
        {
            base.SettingChanged(sender, eventArgs);

            if (eventArgs.SettingName == "CurrentUser" && User == UserRole.Guest)
            {
                ShowPalettePanel = false;
                ShowZoomPanel = false;
                ShowRoiPanel = false;
            }
        }

        private void PaletteControlVM_PaletteChanged(object sender, EventArgs e)
        {
            RefreshPalette();
        }

        /// <summary>
        /// Paused playback must redraw to show new units; during play the next frame picks them up.
        /// </summary>
        private void DisplaySettings_DisplayUnitsChanged(object sender, EventArgs e)
        {
            if (!IsPlaying)
            {
                UpdateVideoFrame(_currentFrame);
            }
        }

        /// <summary>
        /// When paused, recomputes reference-ROI means at once instead of waiting for the
        /// background pass, then reassigns the same index to reprocess and redraw the frame.
        /// </summary>
        private void RoiControlVM_RoiSettingsChanged()
        {
            RoiGraphSource.RoiSettings = _displaySettings.RoiSettings;
            if (!IsPlaying)
            {
                UpdateRoiMeanTemperature(_currentFrame);
                CurrentFrameIndex = _currentFrameIndex;
            }

            // Runs in play and pause alike so the rectangle editor lists the current ROIs.
            RectangleRoiEditorControlVM.UpdateRectangleRoiConfigurationList(_roiConfiguration);
        }

        /// <summary>
        /// A finished shape needs its pixel list computed before temperatures can be read, so the
        /// flag is set and the paused frame is reprocessed.
        /// </summary>
        private void RoiControlVM_ShapeComplete(object sender, ShapeCompleteEventArgs e)
        {
            if (e.Shape != null)
            {
                e.Shape.RegionOfInterest.IsRoiPixelsCalculationNeeded = true;
                UpdatePlaybackFrameAtIndex();
            }
        }

        /// <summary>
        /// A changed ROI only updates its graph node and returns, skipping the persistence below;
        /// added or removed ROIs update drawing and tags, then the configuration is stored in the
        /// display settings.
        /// </summary>
        private void RoiConfiguration_RoiConfigurationChanged(object sender, RoiConfigurationChangedEventArgs e)
        {
            switch (e.RoiChangeType)
            {
                case RoiChangeType.Change:
                    RoiGraphSource.UpdateRoi(e.Roi);
                    return;
                case RoiChangeType.Add:
                    // Drawing comes before tag registration; removal runs the other way round,
                    // tags first.
                    DrawRoi(e.Roi);
                    _registerUnregisterTag.RegisterRoiTags(e.Roi);
                    break;
                case RoiChangeType.Remove:
                    _registerUnregisterTag.UnregisterRoiTags(e.Roi);
                    RemoveRoi(e.Roi);
                    break;
            }

            _displaySettings.RoiConfiguration = _roiConfiguration;
            EditableRoiEnabled();
        }

        #region ICommand Implementation
        public ICommand PlaybackStartCommand { get; private set; }

        public ICommand PlaybackPauseCommand { get; private set; }

        public ICommand PlaybackLoopCommand { get; private set; }

        public ICommand PlaybackFirstCommand { get; private set; }

        public ICommand PlaybackPreviousCommand { get; private set; }

        public ICommand PlaybackNextCommand { get; private set; }

        public ICommand PlaybackLastCommand { get; private set; }

        public ICommand PlaybackSettingsCommand { get; private set; }

        public ICommand ErfxSlicingCommand { get; private set; }

        /// <summary>
        /// Starting at the last frame rewinds to frame 0, except in a single-frame file. A new 10
        /// ms one-shot timer is created each time and any previous one is disposed, so only one
        /// timer drives playback.
        /// </summary>
        private void PlaybackStart()
        {
            try
            {
                if (_totalPlaybackFrames != 1)
                {
                    if (_totalPlaybackFrames == _currentFrameIndex + 1)
                    {
                        CurrentFrameIndex = 0;
                    }
                }

                // Pacing is measured from this frame, so resuming mid-file does not try to catch
                // up on frames before it.
                _playbackStartFrame = _currentFrameIndex;

                IsShowingPlayBackFileInfo = false;
                IsPlaying = true;
                if (_playbackTimer != null)
                {
                    _playbackTimer.Stop();
                    _playbackTimer.Elapsed -= PlaybackTimer_Elapsed;
                    _playbackTimer.Dispose();
                }

                _playbackTimer = new Timer(10); //set the timer to run on every 10ms to exactly time the playblack frame rate
                _playbackTimer.Elapsed += PlaybackTimer_Elapsed;
                // With AutoReset off, each tick restarts the timer itself only while playing, so
                // ticks never overlap and stopping is just not restarting.
                _playbackTimer.AutoReset = false;
                _playbackTimer.Start();
                _playbackStopWatch.Reset();
                _playbackStopWatch.Start();

            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while starting video playback", ex);
                ExceptionWindowViewModel exceptionVM = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionVM);
            }
        }

        /// <summary>
        /// A missing frame or a file deleted from disk goes to HandleFileOpenError instead of
        /// pausing.
        /// </summary>
        private void PlaybackPause()
        {
            try
            {
                if (_currentFrame == null || !File.Exists(_currentOpenFilePath))
                {
                    HandleFileOpenError();
                    return;
                }
                if (IsPlaying)
                {
                    IsPlaying = false;
                    StopPlaybackTimer();
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while pausing playback", ex);
                ExceptionWindowViewModel exceptionVM = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionVM);
            }
        }

        /// <summary>
        /// Only flips IsLooped; the timer reads it when it reaches the end of the file.
        /// </summary>
        private void PlaybackLoop()
        {
            try
            {
                // Click the PlaybackLoop button.
                // Call this function during IsPlaying == true to take effect, else just save the change.
                IsLooped = !IsLooped;

            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error when looping playback", ex);
                ExceptionWindowViewModel exceptionVM = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionVM);
            }
        }

        /// <summary>
        /// The CurrentFrameIndexChanged hook runs even when the index did not change, for example
        /// with no file open.
        /// </summary>
        private void PlaybackFirst()
        {
            try
            {
                CurrentFrameIndex = 0;
                CurrentFrameIndexChanged();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while moving to the first frame", ex);
                ExceptionWindowViewModel exceptionVM = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionVM);
            }
        }

        /// <summary>
        /// At frame 0 the decrement gives -1, which the setter ignores, so the frame stays put.
        /// </summary>
        public void PlaybackPrevious()
        {
            try
            {
                CurrentFrameIndex--;
                CurrentFrameIndexChanged();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while moving to the previous frame", ex);
                ExceptionWindowViewModel exceptionVM = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionVM);
            }
        }

        /// <summary>
        /// At the last frame the increment equals FrameCount, which the setter ignores, so the
        /// frame stays put.
        /// </summary>
        public void PlaybackNext()
        {
            try
            {
                CurrentFrameIndex++;
                CurrentFrameIndexChanged();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while moving to the next frame", ex);
                ExceptionWindowViewModel exceptionVM = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionVM);
            }
        }

        private void PlaybackLast()
        {
            try
            {
                CurrentFrameIndex = _totalPlaybackFrames - 1;
                CurrentFrameIndexChanged();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while moving to the last frame", ex);
                ExceptionWindowViewModel exceptionVM = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionVM);
            }
        }

        /// <summary>
        /// Called from the IsPlaybackFileLoaded setter; a load shows the file information panel,
        /// limited by IsShowingPlayBackFileInfo for single-frame files.
        /// </summary>
        private void OpenPlaybackRecording()
        {
            if (_isPlaybackFileLoaded)
            {
                IsShowingPlayBackFileInfo = true;
                IsFileLoaded = true;
            }
            else
            {
                IsShowingPlayBackFileInfo = false;
            }
        }

        /// <summary>
        /// Exports the frames between the slicing bounds in the format picked in the save dialog.
        /// Work runs on a worker task while a progress window with a cancellation source is shown,
        /// and the recording list is reloaded afterwards to pick up the new file.
        /// </summary>
        private void SavePartialErfx()
        {
            try
            {
                if (_currentFrame == null || !File.Exists(_currentOpenFilePath))
                {
                    HandleFileOpenError();
                    return;
                }
                SaveFileDialog partialErfxDialog = new SaveFileDialog
                {
                    FileName = $"PartialFrames {ErfxMinRange} - {ErfxMaxRange}",
                    DefaultExt = ".erfx",
                    InitialDirectory = _lastFileSavePath,
                    Filter = $"{StringResources.VideoPlayback_ErfxFile}|*.erfx|{StringResources.VideoPlayback_MP4File}|*.mp4|{StringResources.VideoPlayback_AviFile}|*.avi"
                };

                if (partialErfxDialog.ShowDialog() == true)
                {
                    // Remembered so the next save dialog opens in the same folder.
                    _lastFileSavePath = Path.GetDirectoryName(partialErfxDialog.FileName);

                    CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                    ProgressReporter progressReporter = new ProgressReporter();
                    ProgressReportingWindowViewModel progressVm = new ProgressReportingWindowViewModel(progressReporter, cancellationTokenSource, showLog: false, closeOnComplete: true)
                    {
                        WindowTitle = StringResources.VideoPlayback_ExportVideo
                    };

                    // SaveFileDialog.FilterIndex is 1-based and follows the order of the Filter
                    // string: 1 ERFX, 2 MP4, 3 AVI.
                    if (partialErfxDialog.FilterIndex == 2) // MP4
                    {
                        progressVm.ProgressTitle = StringResources.VideoPlayback_ExportMp4;
                        _ = Task.Run(() => VideoControlExport.ExportToVideoFormat(partialErfxDialog.FileName, progressReporter, VideoFormat.Mp4, _displaySettings.PaletteSettings, _cameraSettings, _deviceConfiguration, _currentOpenFilePath, cancellationTokenSource.Token, _erfxMinRange, _erfxMaxRange));
                    }
                    else if (partialErfxDialog.FilterIndex == 3)
                    {
                        progressVm.ProgressTitle = StringResources.VideoPlayback_ExportAvi;
                        _ = Task.Run(() => VideoControlExport.ExportToVideoFormat(partialErfxDialog.FileName, progressReporter, VideoFormat.Avi, _displaySettings.PaletteSettings, _cameraSettings, _deviceConfiguration, _currentOpenFilePath, cancellationTokenSource.Token, _erfxMinRange, _erfxMaxRange));
                    }
                    else if (partialErfxDialog.FilterIndex == 1) // ERFX
                    {
                        progressVm.ProgressTitle = StringResources.VideoPlayback_ExportErfx;
                        progressVm.IsIndeterminate = true;
                        progressVm.CanCancel = true;
                        // ERFX slicing reports only its start and end, so the bar is indeterminate
                        // until SliceAndSavePartialErfx sets it to 100.
                        _ = Task.Run(() => SliceAndSavePartialErfx(partialErfxDialog.FileName, progressVm, cancellationTokenSource.Token));
                    }

                    ProgressWindowDialog.ShowNewDialog(progressVm);
                    _dbRecordingListVM.ReloadRecordings();
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while exporting partial video", ex);
                ExceptionWindowViewModel exceptionVM = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionVM);
            }
        }

        #endregion

        #region IVideoHost Implementation
        public virtual string Name { get; set; }

        public bool UsesLockedBuffers => false;

        public bool PubliclyVisible => true;

        /// <summary>
        /// Explicit interface member returning the same configuration as the public
        /// RoiConfiguration override.
        /// </summary>
        RoiConfiguration IVideoHost.RoiConfiguration => _roiConfiguration;

        /// <summary>
        /// Hands out the live frame object, not a copy; it changes on the next seek.
        /// </summary>
        public ImageFrame GetImageFrame()
        {
            return _currentFrame;
        }
        #endregion

        public IDialogService PlaybackSettingsDialog { get; set; }

        /// <summary>
        /// Null until a file has been loaded, because LoadDataFromPlaybackFile creates it from the
        /// file header.
        /// </summary>
        public TemperatureCorrection GetTemperatureCorrection()
        {
            return _temperatureCorrection;
        }

        /// <summary>
        /// Edits the playback settings in a dialog; on OK, applies them and refreshes the file
        /// data, time display, status bar and pipeline, then reprocesses the paused frame. The
        /// status bar update reads _rfReader.Header, so a file must be open.
        /// </summary>
        private void ShowPlaybackSettings()
        {
            try
            {
                PlaybackSettings oldPlaybackSetting = DisplaySettings.PlaybackSettings;
                PlaybackSettingsVM = new PlaybackSettingsViewModel(DisplaySettings.PlaybackSettings) { ShowSlagSettings = ShowPlaybackSlagSettings };
                PlaybackSettingsVM.IsErfxSlicingEnabled = _isErfxSlicingEnabled;

                if (PlaybackSettingsDialog.ShowNewDialog(PlaybackSettingsVM) == true)
                {
                    DisplaySettings.PlaybackSettings = PlaybackSettingsVM.ReadAsSettings();
                    // This resets slicing to off, so the dialog's slicing choice is applied again
                    // two lines below.
                    LoadDataFromPlaybackFile();
                    // The display time, frame rate and integration values taken here come from the
                    // settings just chosen in the dialog.
                    _displayTime = DisplaySettings.PlaybackSettings.DisplayTime;
                    // Restarting the pacing anchor at the current frame keeps a frame rate change
                    // from making playback jump ahead or wait.
                    _playbackStartFrame = CurrentFrameIndex;
                    IsErfxSlicingEnabled = PlaybackSettingsVM.IsErfxSlicingEnabled;

                    LastPlaybackTimeInSeconds = RecordingTimeInSecondsToDisplayTime(_totalPlaybackTimeInSeconds);
                    if (_videoStatusPlayBackControlVM != null)
                    {
                        // Shows the override frame rate when enabled, otherwise the one recorded
                        // in the file.
                        _videoStatusPlayBackControlVM.FPS = DisplaySettings.PlaybackSettings.AdjustFrameRate ? DisplaySettings.PlaybackSettings.FrameRate : _rfReader.Header.FrameRate;
                        _videoStatusPlayBackControlVM.IsImageIntegrationEnabled = DisplaySettings.PlaybackSettings.IsImageIntegrated;
                        _videoStatusPlayBackControlVM.IntegratedFrames = DisplaySettings.PlaybackSettings.IntegrationFrames;
                    }

                    UpdatePipelineSettingsFromDisplaySettings();
                    if (!IsPlaying)
                    {
                        // Reassigning the same index reprocesses the frame with the new emissivity
                        // and background values.
                        CurrentFrameIndex = _currentFrameIndex;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while showing playback settings", ex);
                ExceptionWindowViewModel exceptionVM = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionVM);
            }
        }

        /// <summary>
        /// Each dialog is a separate service, so the palette and ROI panels show their own
        /// exception windows.
        /// </summary>
        private void CreateDialogServiceInstance()
        {
            RoiControlVM.RoiSettingsDialog = new DialogService<RoiSettingsWindow>();
            RoiControlVM.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            PaletteControlVM.PaletteSettingsDialog = new DialogService<PaletteSettingsWindow>();
            PaletteControlVM.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            PlaybackSettingsDialog = new DialogService<PlaybackSettingsWindow>();
            ProgressWindowDialog = new DialogService<ProgressReportingWindow>();
        }

        private void CreateCommandInstance()
        {
            PlaybackStartCommand = new DelegateCommand(PlaybackStart);
            PlaybackPauseCommand = new DelegateCommand(PlaybackPause);
            PlaybackLoopCommand = new DelegateCommand(PlaybackLoop);
            PlaybackSettingsCommand = new DelegateCommand(ShowPlaybackSettings);
            PlaybackFirstCommand = new DelegateCommand(PlaybackFirst);
            PlaybackPreviousCommand = new DelegateCommand(PlaybackPrevious);
            PlaybackNextCommand = new DelegateCommand(PlaybackNext);
            PlaybackLastCommand = new DelegateCommand(PlaybackLast);
            ErfxSlicingCommand = new DelegateCommand(SavePartialErfx);
        }

        /// <summary>
        /// Writes frames from ErfxMinRange up to, but not including, ErfxMaxRange into a new file.
        /// The header copies the source but takes the current time, the local UTC offset and any
        /// frame rate override. It runs on a worker task, so a cancelled token ends it with
        /// OperationCanceledException, and the finally block still completes the progress.
        /// </summary>
        internal void SliceAndSavePartialErfx(string erfxSaveFilePath, ProgressReportingWindowViewModel progressVm, CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
            {
                ct.ThrowIfCancellationRequested();
            }

            progressVm.Progress = 10;

            if (ct.IsCancellationRequested)
            {
                ct.ThrowIfCancellationRequested();
            }

            ImageFileHeader newErfHeader = new ImageFileHeader(
                                        _rfReader.Header.ProductCode,
                                        _rfReader.Header.CameraType,
                                        _currentFrame.MetaData.FrameDataType,
                                        _rfReader.Header.ImageWidth,
                                        _rfReader.Header.ImageHeight,
                                        _rfReader.Header.WindowTransmission,
                                        DisplaySettings.PlaybackSettings.AdjustFrameRate ? DisplaySettings.PlaybackSettings.FrameRate : _rfReader.Header.FrameRate,
                                        _rfReader.Header.CalLabel1,
                                        _rfReader.Header.CalLabel2,
                                        DateTime.Now.Ticks,
                                        _rfReader.Header.OnCameraEmissivity,
                                        _rfReader.Header.OnCameraBgMode,
                                        _rfReader.Header.OnCameraBgTempC,
                                        TimeZoneInfo.Local.BaseUtcOffset.ToTimeZoneOffSet());
            try
            {
                using (IImageFileWriter newErfxWriter = ImageFileFactory.OpenWrite(erfxSaveFilePath, newErfHeader))
                {
                    // Copies the current ROIs into the reader's device configuration so the
                    // metadata written below carries them.
                    _rfReader.MetaData.DeviceConfiguration.RoiConfiguration.ImportRois(_roiConfiguration);

                    newErfxWriter.MetaData = new ImageFileMetaData(
                                                                    _rfReader.MetaData.DeviceConfiguration,
                                                                    _rfReader.MetaData.PaletteSettings,
                                                                    new ApplicationMetaData());

                    // One frame object is reused for every ReadFrame, so the loop does not
                    // allocate a frame per index.
                    ImageFrame imageFrame = new ImageFrame();
                    for (int frameIndex = _erfxMinRange; frameIndex < _erfxMaxRange; frameIndex++)
                    {
                        ct.ThrowIfCancellationRequested();
                        _rfReader.ReadFrame(frameIndex, ref imageFrame);
                        newErfxWriter.WriteFrame(imageFrame);
                    }
                }
            }
            catch (IOException)
            {
                // This runs on a worker task, so the alert and the bound reset are sent to the UI
                // thread; the bounds go back to the whole file.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    RadMessageBox.Alert(StringResources.FileIsInUseError);
                    ErfxMinRange = 0;
                    ErfxMaxRange = _totalPlaybackFrames - 1;
                });
            }
            finally
            {
                // Progress is set to 100 on success, I/O failure and cancellation alike, which
                // lets a close-on-complete window close.
                progressVm.IsIndeterminate = false;
                progressVm.Progress = 100;
            }
        }

        /// <summary>
        /// Handles a recording picked in the list. It unloads any previous file, collapses the
        /// panel and stops play, opens a reader and validates it. It then loads settings and ROIs,
        /// builds the temperature LUT from the first frame read, applies the palette, processes and
        /// shows the frame, and fills in file information and times.
        /// </summary>
        private void OnLoadPlaybackFile(object sender, EventArgs args)
        {
            // Unload comes first so the old reader, timer and frame tags are released before the
            // fields are reused for the new file.
            UnloadPlaybackFile();
            _currentOpenFilePath = _dbRecordingListVM.SelectedFilePath;
            IsPlaybackExpanded = false;
            IsPlaying = false;

            if (!File.Exists(_currentOpenFilePath))
            {
                HandleFileOpenError();
                return;
            }

            _fileInfo = new FileInfo(_currentOpenFilePath);
            _rfReader = ImageFileFactory.OpenRead(_currentOpenFilePath);

            CalibrationLabel1 = _rfReader.Header.CalLabel1;
            CalibrationLabel2 = _rfReader.Header.CalLabel2;

            // A file with no frames or a zero frame rate is reported as corrupt or unsupported,
            // since later durations and pacing divide by the frame rate.
            if (ValidateFrameRate())
            {
                LoadDataFromPlaybackFile();

                if (DisplaySettings.PlaybackSettings.LoadFileRoiSettings)
                {
                    RoiConfiguration roiConfigurationFromFile = _deviceConfiguration?.RoiConfiguration;
                    // The file's ROIs are imported only when the playback settings ask for it;
                    // otherwise the ROIs already drawn stay in place.
                    _roiConfiguration.ImportRois(roiConfigurationFromFile, Name);
                    EditableRoiEnabled();
                    UpdateMaximumPosition();
                }

                // A file without ROI group settings gets an empty group list named after its
                // device.
                var roiGs = _deviceConfiguration.RoiGroupSettings ?? new RoiGroupSettings(_deviceConfiguration.DeviceName, new System.Collections.ObjectModel.ObservableCollection<RoiGroup>());
                RoiGroupControlVM = new RoiGroupControlViewModel(roiGs, _roiConfiguration, _deviceConfiguration.DisabledRoiConfiguration);

                if (string.IsNullOrEmpty(DeviceName))
                {
                    DeviceName = _deviceConfiguration != null ? _deviceConfiguration.DeviceName : string.Empty;
                }

                if (_videoStatusPlayBackControlVM != null)
                {
                    _videoStatusPlayBackControlVM.DeviceName = DeviceName;
                    _videoStatusPlayBackControlVM.CameraType = _rfReader.Header.CameraType;
                    _videoStatusPlayBackControlVM.FPS = DisplaySettings.PlaybackSettings.AdjustFrameRate ? DisplaySettings.PlaybackSettings.FrameRate : _rfReader.Header.FrameRate;
                }

                _registerUnregisterTag.RegisterFrameTags(Name);

                if (_totalPlaybackFrames > 0)
                {
                    // Set before the frame is read so UpdateVideoFrame, which needs this flag,
                    // will draw the frame further down.
                    IsPlaybackFileLoaded = true;
                    // Reads the frame at _currentFrameIndex, normally 0 after the unload above,
                    // and builds the LUT from that frame's emissivity, background and ambient
                    // values.
                    _rfReader.ReadFrame(_currentFrameIndex, ref _currentFrame);

                    _frameLUT = new TemperatureLUT(_temperatureCorrection, _currentFrame.MetaData.Emissivity, _currentFrame.MetaData.BgTempC, BackgroundMode.Manual, _currentFrame.AmbientC);
                    _frameLUT.CopyLut(ref _framelutBuffer);

                    // The file's own palette is used only when the playback settings ask for it;
                    // otherwise the view's current palette is kept.
                    PaletteSettings newPaletteSetting = DisplaySettings.PlaybackSettings.LoadFilePaletteSettings ? _rfReader.MetaData.PaletteSettings : DisplaySettings.PaletteSettings;

                    PaletteControlVM.ImportPaletteSettings(newPaletteSetting);
                    TemperatureRangeMax = newPaletteSetting.PaletteRangeMaxC;
                    TemperatureRangeMin = newPaletteSetting.PaletteRangeMinC;

                    UpdatePipelineSettingsFromDisplaySettings();
                    PlaybackSettingsVM = new PlaybackSettingsViewModel(DisplaySettings.PlaybackSettings) { ShowSlagSettings = ShowPlaybackSlagSettings };
                    // Creates the pipeline that UpdateFrameValues reuses for later frames, and
                    // processes the first frame with it.
                    ProcessFrameValues();

                    UpdateVideoFrame(_currentFrame);

                    // Runs before the time labels below because it sets _createDateTime and
                    // _displayTime, which RecordingTimeInSecondsToDisplayTime reads.
                    UpdatePlayBackFileInfo();
                    CurrentPlaybackTimeInSeconds = RecordingTimeInSecondsToDisplayTime(0);
                    // The cast truncates: 500 frames at 30 fps gives 16 seconds.
                    TotalPlaybackTimeInSeconds = (int)(_totalPlaybackFrames / _rfReader.Header.FrameRate);
                }
            }
            else
            {
                string errorString = $"{_currentOpenFilePath}: {StringResources.VideoPlayback_File_Corrupted_Not_Supported}";
                ErrorLogService.Error(GetType(), errorString, "OnLoadPlaybackFile");
                RadMessageBox.Alert(errorString);
            }
        }

        /// <summary>
        /// Only unloads when the removed recording is the one currently open.
        /// </summary>
        private void OnUnloadPlaybackFile(object sender, EventArgs args)
        {
            if (_currentOpenFilePath == ((DBRecordingListViewModel)sender).SelectedRecording.Path)
            {
                UnloadPlaybackFile();
                IsFileLoaded = false;
            }
        }

        /// <summary>
        /// Used as the file validity check: a reader, at least one frame and a nonzero frame rate.
        /// </summary>
        private bool ValidateFrameRate()
        {
            return _rfReader != null && _rfReader.FrameCount > 0 && _rfReader.Header.FrameRate != 0;
        }

        /// <summary>
        /// Formats seconds as h:mm:ss. In File mode it is elapsed time: 3725 gives 1:02:05, and
        /// whole days are dropped by TimeSpan.Hours. Otherwise the seconds are added to the
        /// creation time and the clock time of day is shown.
        /// </summary>
        private string RecordingTimeInSecondsToDisplayTime(int seconds)
        {
            int hours, minutes;
            if (_displayTime == DisplayTime.File)
            {
                TimeSpan t = TimeSpan.FromSeconds(seconds);
                hours = t.Hours;
                minutes = t.Minutes;
                seconds = t.Seconds;
            }
            else
            {
                DateTime ts = _createDateTime.AddSeconds(seconds);
                hours = ts.Hour;
                minutes = ts.Minute;
                seconds = ts.Second;
            }
            return $"{hours:D}:{minutes:D2}:{seconds:D2}";
        }

        /// <summary>
        /// Frames are drawn only while a file is loaded. The palette, analysis, status, pane and
        /// tags are refreshed first and the video server is told last, so clients read a finished
        /// frame.
        /// </summary>
        private void UpdateVideoFrame(ImageFrame frame)
        {
            if (_isPlaybackFileLoaded && frame != null) {
                ApplyColorPalette(frame);
                UpdateAnalysis(frame);
                _videoStatusPlayBackControlVM?.UpdateStatus(frame);
                UpdateVideoPane();
                _registerUnregisterTag.UpdateTags(_currentFrame);
                _videoServer.NewFrameDataAvailable();
            }
        }

        /// <summary>
        /// Copies header and file-system details into the information panel. A header time of zero
        /// falls back to the file's creation time with an empty time zone. The creation time then
        /// also becomes the base for absolute time display.
        /// </summary>
        private void UpdatePlayBackFileInfo()
        {
            PlaybackFileInfo.CameraType = CameraType.ToString();
            PlaybackFileInfo.Width = _rfReader.Header.ImageWidth;
            PlaybackFileInfo.Height = _rfReader.Header.ImageHeight;
            PlaybackFileInfo.TotalFrames = _totalPlaybackFrames;
            PlaybackFileInfo.PlaybackFPS = _rfReader.Header.FrameRate;

            string fileExt = Path.GetExtension(_currentOpenFilePath);
            // Single-image files get no duration and count as non-video, which changes
            // IsVideoFileLoaded for the view.
            if (fileExt is ".imgx" or ".img")
            {
                IsVideoFileLoaded = false;
                PlaybackFileInfo.IsDurationVisible = false;
            }
            else
            {
                IsVideoFileLoaded = true;
                // Truncating division, like TotalPlaybackTimeInSeconds, so the panel and the
                // end-time label agree.
                PlaybackFileInfo.Duration = (int)(_totalPlaybackFrames / _rfReader.Header.FrameRate);
                PlaybackFileInfo.IsDurationVisible = true;
            }
            PlaybackFileInfo.FileName = _fileInfo.Name;
            if (_rfReader.Header.DateTimeTicks == 0)
            {
                PlaybackFileInfo.CreationDate = _fileInfo.CreationTime;
                PlaybackFileInfo.TimeZoneOffSet = "";
                // The reader's header is blanked too, so later exports through SaveIMGXFrame write
                // the same empty offset the panel shows.
                _rfReader.Header.TimeZoneOffSet = "";
            }
            else
            {
                PlaybackFileInfo.CreationDate = new DateTime(_rfReader.Header.DateTimeTicks);
                PlaybackFileInfo.TimeZoneOffSet = _rfReader.Header.TimeZoneOffSet;
            }
            PlaybackFileInfo.FileSizeBytes = (ulong)_fileInfo.Length;

            // Setting the displaytime for playback
            _createDateTime = PlaybackFileInfo.CreationDate; // For the Absolute Time
            _displayTime = DisplaySettings.PlaybackSettings.DisplayTime;

        }

        /// <summary>
        /// Resets the pane to the reader's size, or to the default size without one, and clears
        /// play and file state without closing the reader.
        /// </summary>
        internal void UnloadImage()
        {
            ReinitializeVideoPane(CameraType);
            IsPlaying = false;
            IsShowingPlayBackFileInfo = false;
            IsFileLoaded = false;
        }

        /// <summary>
        /// Seeking needs a loaded, paused file with more than one frame; exporting needs only a
        /// loaded, paused file.
        /// </summary>
        private void UpdatePlaybackToolbar()
        {
            IsPlaybackSeekingEnabled = _isPlaybackFileLoaded && !IsPlaying && _totalPlaybackFrames > 1;
            CanExportFrame = _isPlaybackFileLoaded && !IsPlaying;
        }

        /// <summary>
        /// Sleeps in 100 ms steps for up to 5 s between passes so Dispose does not wait the full
        /// interval.
        /// </summary>
        private void UpdateRoiMeanAsBackground()
        {
            while (_isRoiMeanThreadrunning) // Based on Boolean variable
            {
                for (int j = 0; j < 50; j++)
                {
                    Thread.Sleep(100);
                    if (!_isRoiMeanThreadrunning)
                    {
                        break;
                    }
                }

                if (_isPlaybackFileLoaded && _currentFrame != null)
                {
                    // Works on a new frame built from the current one rather than on _currentFrame
                    // itself, which the seek path rereads in place.
                    ImageFrame frame = new ImageFrame(_currentFrame);
                    UpdateRoiMeanTemperature(frame);
                }
            }
        }

        /// <summary>
        /// Only ROIs in ReferenceRoi mode whose reference ROI still exists get an entry; others are
        /// left out after the Clear. The ROI list is snapshotted with ToList because the UI thread
        /// can change it during the pass.
        /// </summary>
        private void UpdateRoiMeanTemperature(ImageFrame frame)
        {
            _dictMeanRoiBackgroundTemperature.Clear();
            foreach (RegionOfInterest roi in _roiConfiguration.Rois.ToList())
            {
                if (roi.RoiBackgroundMode == RoiBackgroundMode.ReferenceRoi)
                {
                    RegionOfInterest meanRoi = _roiConfiguration.GetRoiBackgroundReferenceId(roi.RoiBackgroundReferenceId);
                    if (meanRoi != null)
                    {
                        _dictMeanRoiBackgroundTemperature.TryAdd(roi.Id, GetMeanRoiBackgroundTemperature(frame, meanRoi));
                    }
                }
            }
        }

        /// <summary>
        /// Mean temperature over one ROI's pixels. Emissivity and background come from the ROI's
        /// own values first, then the playback overrides, then the frame. The ROI keeps its own LUT
        /// if any custom value applies, or shares the frame LUT otherwise, and that LUT is
        /// refreshed for the values chosen here.
        /// </summary>
        private float GetMeanRoiBackgroundTemperature(ImageFrame frame, RegionOfInterest roi)
        {
            PlaybackSettings playbackSettings = DisplaySettings.PlaybackSettings;

            roi.MetaData.FrameDataType = frame.MetaData.FrameDataType;
            bool isCustomEmissivity = roi.RoiEmissivityMode != RoiEmissivityMode.Off || playbackSettings.AdjustEmissivity;
            roi.MetaData.Emissivity = roi.RoiEmissivityMode == RoiEmissivityMode.Emissivity ? roi.Emissivity : playbackSettings.AdjustEmissivity ? playbackSettings.Emissivity : frame.MetaData.Emissivity;

            bool isCustomBackgroundTemperature = roi.RoiBackgroundMode != RoiBackgroundMode.Off || playbackSettings.AdjustBgTemp;
            roi.MetaData.BgTempC = roi.RoiBackgroundMode == RoiBackgroundMode.Background ? roi.BackgroundTemperature : playbackSettings.AdjustBgTemp ? playbackSettings.BackgroundTemp : frame.MetaData.BgTempC;
            BackgroundMode backgroundMode = isCustomBackgroundTemperature ? BackgroundMode.Manual : BackgroundMode.Manual;

            // The LUT is chosen only the first time; later calls keep it and just refresh its
            // cache.
            if (roi.MetaData.FrameLUT == null)
            {
                if (isCustomEmissivity || isCustomBackgroundTemperature)
                {
                    TemperatureLUT newFrameLUT = new TemperatureLUT(_temperatureCorrection, roi.MetaData.Emissivity, roi.MetaData.BgTempC, backgroundMode, frame.AmbientC);
                    roi.MetaData.FrameLUT = newFrameLUT;
                }
                else
                {
                    roi.MetaData.FrameLUT = _frameLUT;
                }
            }
            roi.MetaData.FrameLUT.BeginInvalidateCache(roi.MetaData.Emissivity, roi.MetaData.BgTempC, backgroundMode, frame.AmbientC);
            ushort[] lut = roi.MetaData.FrameLUT.LUT;

            ushort[] intFrameValues = frame.FrameData.IntegratedRawValues;
            int roiPixelsLength = roi.Pixels.Length;
            float temperature = 0f;

            if (roiPixelsLength > 0)
            {
                // Sums in ulong so large ROIs of 16-bit table values cannot overflow, for example
                // four pixels mapping to 3000, 3010, 3020 and 3030 sum to 12060 and average 3015
                // before conversion.
                ulong totalTemp = 0;
                for (int i = 0; i < roiPixelsLength; i++)
                {
                    int pixelIndex = roi.Pixels[i];
                    // Pixel indices beyond the integrated frame data are skipped in the sum.
                    if (pixelIndex < intFrameValues.Length)
                    {
                        totalTemp += lut[intFrameValues[pixelIndex]];
                    }
                }
                // Divides by the ROI's full pixel count; an ROI with no pixels returns 0.
                temperature = TemperatureConverter.ConvertDeciKelvinToCelsius((int)(totalTemp / (ulong)roiPixelsLength), false);
            }

            return temperature;
        }

        /// <summary>
        /// Runs on a thread-pool thread every 10 ms while playing. It advances one frame once the
        /// stopwatch reaches that frame's due time: with a start frame of 10 and 25 fps, frame 20
        /// is due at (20-10)*1000/25 = 400 ms. At the end it loops to frame 0 or stops, then
        /// restarts the one-shot timer only if still playing.
        /// </summary>
        private void PlaybackTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // The frame rate is read on every tick, so a settings change applies at once;
                // ShowPlaybackSettings also moves _playbackStartFrame to avoid a jump.
                var frameRate = DisplaySettings.PlaybackSettings.AdjustFrameRate ? DisplaySettings.PlaybackSettings.FrameRate : _rfReader.Header.FrameRate;
                var nextFrame = _currentFrameIndex + 1;
                var expectedElapsedTime = (int)((nextFrame - _playbackStartFrame) * 1000.0 / frameRate);
                if (_playbackStopWatch.ElapsedMilliseconds >= expectedElapsedTime)
                {
                    // The end is taken from the information panel's total, which
                    // UpdatePlayBackFileInfo sets to the reader's frame count.
                    if (nextFrame >= _playbackFileInfo.TotalFrames)
                    {
                        if (IsLooped)
                        {
                            CurrentFrameIndex = 0;
                            // Resetting the anchor and stopwatch makes frame 1 due one frame
                            // interval after the loop.
                            _playbackStartFrame = 0;
                            _playbackStopWatch.Reset();
                            _playbackStopWatch.Start();
                        }
                        else
                        {
                            IsPlaying = false;
                            _playbackTimer.Stop();
                            if (CurrentFrameIndex >= _totalPlaybackFrames - 1)
                            {
                                // Hook for derived players, called only when playback actually
                                // reached the last frame.
                                EndOfPlayBackFile();
                            }
                        }
                    }

                    // After a loop this moves from frame 0 straight to nextFrame, since nextFrame
                    // was computed before the rewind.
                    if (IsPlaying)
                    {
                        CurrentFrameIndex = nextFrame;
                    }
                }
                if (IsPlaying)
                {
                    _playbackTimer?.Start();
                }
            }
            catch (Exception exception)
            {
                ErrorLogService.Error(GetType(), "Error playing back file", exception, "PlaybackTimer_Elapsed");
            }
        }

        #region updateVariable methods        
        /// <summary>
        /// Copies integration and filter options from display settings into the camera settings
        /// passed to the pipeline and the exporters; does nothing if either is missing.
        /// </summary>
        private void UpdatePipelineSettingsFromDisplaySettings()
        {
            if (_cameraSettings == null || _displaySettings == null)
            {
                return;
            }

            _cameraSettings.FrameIntegration.IsImageIntegrationEnabled = DisplaySettings.IsImageIntegration;
            _cameraSettings.FrameIntegration.IsFilterAbove = DisplaySettings.IsFilterAbove;
            _cameraSettings.FrameIntegration.IsFilterBelow = DisplaySettings.IsFilterBelow;
            _cameraSettings.FrameIntegration.FilterAbove = DisplaySettings.FilterAbove;
            _cameraSettings.FrameIntegration.FilterBelow = DisplaySettings.FilterBelow;
            _cameraSettings.FrameIntegration.IntegratedFrames = (int)DisplaySettings.IntegrationFrames;
        }

        #endregion

        /// <summary>
        /// Reassigning the same index rereads, reprocesses and redraws the paused frame; during
        /// play the next tick does this anyway.
        /// </summary>
        internal void UpdatePlaybackFrameAtIndex()
        {
            if (!IsPlaying)
            {
                CurrentFrameIndex = _currentFrameIndex;
            }
        }

        #region Available methods

        /// <summary>
        /// Drawing skips ROIs that are not spots, so only spot ROIs appear on the graph.
        /// </summary>
        public void LoadRegionsOfInterest()
        {
            foreach (RegionOfInterest roi in RoiConfiguration.Rois.ToList())
            {
                DrawRoi(roi);
            }
        }

        /// <summary>
        /// Graph removal is sent to the UI thread and waited for, then the paused frame is redrawn
        /// without the ROI.
        /// </summary>
        private void RemoveRoi(RegionOfInterest roi) // Remove RoI draw
        {
            Application.Current.Dispatcher.Invoke(() => RoiGraphSource?.RemoveRoi(roi));
            UpdatePlaybackFrameAtIndex();
        }

        /// <summary>
        /// A method specific to the Main Window and RecManager Video player
        /// </summary>
        /// <param name="IsPlaying"></param>
        public virtual void PlayOrPause(bool IsPlaying)
        {
            // No-op in the base; the IsPlaying setter calls it so derived players can react.
            return;
        }

        /// <summary>
        /// A method specific to the RecManager Video player
        /// </summary>
        public virtual void CurrentFrameIndexChanged()
        {
            // No-op in the base; the frame navigation commands call it after changing the index.
            return;
        }

        /// <summary>
        /// Non-spot ROIs are not drawn. Connection types become connection nodes and others become
        /// shapes, and the node is added on the UI thread with Invoke, which waits for it.
        /// </summary>
        internal virtual void DrawRoi(RegionOfInterest roi)
        {
            if (roi.RoiApplicationType != RoiApplicationType.Spot)
            {
                return;
            }

            IRegionOfInterestNode roiNode = roi.RoiType.IsConnectionType() ? new RegionOfInterestConnection(roi) : new RegionOfInterestShape(roi);

            Application.Current.Dispatcher.Invoke(() => RoiGraphSource?.AddRoi(roiNode));
        }

        /// <summary>
        /// Replaces the pipeline for each loaded file, points it at the current LUT and processes
        /// the current frame with integration set to 0, then rebuilds the ambient alarm from the
        /// frame's ambient value.
        /// </summary>
        protected virtual void ProcessFrameValues()
        {
            _frameProcessPipeline = new FrameProcessPipeline();
            _frameProcessPipeline.FrameLUT = _frameLUT;
            _frameProcessPipeline.ProcessImage(_currentFrame, _deviceConfiguration, _cameraSettings, _roiConfiguration, 0); // Disable Image Integration during playback
            _currentFrame.AmbientAlarm = new Alarm(_ambientAlarmConfiguration, _currentFrame.AmbientC);
        }

        //Extremely important method, get updated for every new playback
        protected virtual void LoadDataFromPlaybackFile()
        {
            _deviceConfiguration = _rfReader.MetaData.DeviceConfiguration;
            _frameAlarmConfiguration = _cameraSettings.FrameAlarmConfiguration;
            _ambientAlarmConfiguration = _cameraSettings.AmbientAlarmConfiguration;
            // This also moves the slicing upper bound, through the TotalPlaybackFrames setter.
            TotalPlaybackFrames = _rfReader.FrameCount;
            IsErfxSlicingEnabled = false;
            CameraType = _rfReader.Header.CameraType;

            _temperatureCorrection = TemperatureCorrectionFactory.GetTemperatureCorrectionInstance(_rfReader.Header.CameraType, _rfReader.Header.CalLabel1, _rfReader.Header.CalLabel2, _rfReader.Header.ImageWidth, _rfReader.Header.ImageHeight);
        }

        //Extremely important method, get updated for every new playback frame index
        protected virtual void UpdateFrameValues(int frameIndex)
        {
            if (!File.Exists(_currentOpenFilePath))
                return;
            _rfReader.ReadFrame(_currentFrameIndex, ref _currentFrame);

            PlaybackSettings playbackSettings = DisplaySettings.PlaybackSettings;

            _currentFrame.MetaData.Emissivity = playbackSettings.AdjustEmissivity ? playbackSettings.Emissivity : _currentFrame.MetaData.Emissivity;
            _currentFrame.MetaData.BgTempC = playbackSettings.AdjustBgTemp ? playbackSettings.BackgroundTemp : _currentFrame.MetaData.BgTempC;

            // On-camera emissivity, window transmission and background settings are taken from
            // this frame, so they can vary across the recording.
            _frameLUT.Correction.SetRawInputModifiers(_currentFrame.MetaData.OnCameraEmissivity, _rfReader.Header.WindowTransmission, _currentFrame.MetaData.OnCameraBgMode != 0, _currentFrame.MetaData.OnCameraBgTemperatureC);
            // Rebuilt synchronously because ProcessImage on the next lines reads temperatures
            // through this table.
            _frameLUT.InvalidateCacheNow(_currentFrame.MetaData.Emissivity, _currentFrame.MetaData.BgTempC, _backgroundMode, _currentFrame.AmbientC);
            _frameProcessPipeline.FrameLUT = _frameLUT;
            _frameProcessPipeline.ProcessImage(_currentFrame, _rfReader.MetaData.DeviceConfiguration, _cameraSettings, _roiConfiguration, 0);// Disable Image Integration during playback 
            _currentFrame.AmbientAlarm = new Alarm(_ambientAlarmConfiguration, _currentFrame.AmbientC);
        }

        public virtual void EndOfPlayBackFile()
        {
        }

        /// <summary>
        /// Stops the timer and clears the loaded flags before resetting the index, so the reset
        /// rereads a frame without drawing it. The reset must run while the reader is still open,
        /// because the setter needs it. Frame tags are unregistered whether or not a reader was
        /// open.
        /// </summary>
        internal virtual void UnloadPlaybackFile()
        {
            try
            {
                if (_rfReader != null)
                {
                    StopPlaybackTimer();
                    IsPlaybackFileLoaded = false;
                    IsVideoFileLoaded = false;
                    TotalPlaybackTimeInSeconds = 0;
                    CurrentFrameIndex = 0; // To Fix issue with only first frame of playback file being available
                    _rfReader.Dispose();
                    _rfReader = null;
                }
            }
            catch (IOException)
            {
                CurrentFrameIndex = -1;
            }

            _registerUnregisterTag.UnRegisterFrameTags();
        }

        /// <summary>
        /// Unloading also turns slicing off.
        /// </summary>
        protected override void UnloadFile()
        {
            UnloadPlaybackFile();
            IsErfxSlicingEnabled = false;
        }

        /// <summary>
        /// Sizes the pane to the open file's image, or to the defaults without one, keeps both ROI
        /// editors at the same size, and redraws the ROIs for the new pane.
        /// </summary>
        protected override void ReinitializeVideoPane(Cameras cameraType)
        {
            int videoWidth = DEFAULT_WIDTH;
            int videoHeight = DEFAULT_HEIGHT;

            if (_rfReader != null)
            {
                videoWidth = _rfReader.Header.ImageWidth;
                videoHeight = _rfReader.Header.ImageHeight;
            }

            ReinitializeVideoPaneBase(cameraType, videoWidth, videoHeight);
            RoiControlVM.VideoWidth = RectangleRoiEditorControlVM.VideoWidth = VideoWidth;
            RoiControlVM.VideoHeight = RectangleRoiEditorControlVM.VideoHeight = VideoHeight;
            LoadRegionsOfInterest();
            UpdateMaximumPosition();
        }

        /// <summary>
        /// Saves only the current processed frame, with the current ROIs in its metadata. Unlike
        /// slicing, the header keeps the source's original time and time zone.
        /// </summary>
        protected override void SaveIMGXFrame(string imageSaveFilePath)
        {
            ImageFileHeader newErfHeader = new ImageFileHeader(_rfReader.Header.ProductCode, _rfReader.Header.CameraType, _currentFrame.MetaData.FrameDataType, _rfReader.Header.ImageWidth, _rfReader.Header.ImageHeight,
                _rfReader.Header.WindowTransmission, DisplaySettings.PlaybackSettings.AdjustFrameRate ? DisplaySettings.PlaybackSettings.FrameRate : _rfReader.Header.FrameRate, _rfReader.Header.CalLabel1, _rfReader.Header.CalLabel2,
                _rfReader.Header.DateTimeTicks, _rfReader.Header.OnCameraEmissivity, _rfReader.Header.OnCameraBgMode, _rfReader.Header.OnCameraBgTempC, _rfReader.Header.TimeZoneOffSet);
            try
            {
                using (IImageFileWriter newErfxWriter = ImageFileFactory.OpenWrite(imageSaveFilePath, newErfHeader))
                {
                    _rfReader.MetaData.DeviceConfiguration.RoiConfiguration.ImportRois(_roiConfiguration);
                    ImageFileMetaData im = new ImageFileMetaData(_rfReader.MetaData.DeviceConfiguration, _rfReader.MetaData.PaletteSettings, new ApplicationMetaData());
                    newErfxWriter.MetaData = im;
                    newErfxWriter.WriteFrame(_currentFrame);
                }
            }
            catch (IOException)
            {
                RadMessageBox.Alert(StringResources.FileIsInUseError);
            }
        }

        /// <summary>
        /// Runs once, guarded by _disposed. It signals the ROI thread, detaches events, stops the
        /// timer and unloads the file. It then disposes the ROI graph, waits for the thread to exit
        /// and releases the video server, recording list and palette. Last, it saves this view's
        /// display settings.
        /// </summary>
        public override void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                // Cleared first so the background thread is already stopping while the rest of the
                // teardown runs; the wait loop below relies on this.
                _isRoiMeanThreadrunning = false;
                UnregisterEvents();
                StopPlaybackTimer();
                UnloadPlaybackFile();  // Clear the Playback objects
                if (RoiGraphSource is not null)
                {
                    RoiGraphSource.Dispose(); // To remove setting changed events getting called
                    RoiGraphSource = null;
                }
                // Blocks the caller until the loop notices the flag, normally within about 100 ms
                // plus one ROI pass.
                while (_roiMeanAsBackgroundThread.IsAlive)
                {
                    Thread.Sleep(100);
                }

                _roiMeanAsBackgroundThread = null;

                if (_videoService != null)
                {
                    _videoService.UnRegisterVideoServer(Name);
                    _videoService = null;
                }

                if (_dbRecordingListVM != null)
                {
                    _dbRecordingListVM.Dispose();
                    _dbRecordingListVM = null;
                }               

                if (PaletteControlVM != null)
                {
                    PaletteControlVM.PaletteChanged -= PaletteControlVM_PaletteChanged;
                    PaletteControlVM.Dispose();
                    PaletteControlVM = null;
                }

                // Stores the settings under the same view id the constructor read them from.
                ru.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewId, _displaySettings.AsString()));
                ru.DisplaySettings = ru.DisplaySettings;
                if (_roiConfiguration != null)
                {
                    _roiConfiguration.RoiConfigurationChanged -= RoiConfiguration_RoiConfigurationChanged;
                }

                if (_frameProcessPipeline != null)
                {
                    _frameProcessPipeline = null;
                }
                base.Dispose();
            }
        }

        /// <summary>
        /// Saves the current display settings under this view id without disposing.
        /// </summary>
        internal void UpdateControlSetting()
        {
            ru?.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewId, _displaySettings.AsString()));
        }

        /// <summary>
        /// The handler is detached before disposal and the field nulled, so PlaybackStart always
        /// builds a fresh timer and a late tick cannot restart this one.
        /// </summary>
        private void StopPlaybackTimer()
        {
            if (_playbackTimer != null)
            {
                _playbackTimer.Stop();
                _playbackTimer.Elapsed -= PlaybackTimer_Elapsed;
                _playbackTimer.Dispose();
                _playbackTimer = null;
                _playbackStopWatch.Stop();
            }
        }

        /// <summary>
        /// Detaches every handler the constructor attached except the palette and ROI configuration
        /// handlers, which Dispose removes itself.
        /// </summary>
        private void UnregisterEvents()
        {
            DBRecordingListVM.PlaybackFileLoaded -= OnLoadPlaybackFile;
            DBRecordingListVM.PlaybackFileUnloaded -= OnUnloadPlaybackFile;
            RoiControlVM.ShapeComplete -= RoiControlVM_ShapeComplete;
            RoiControlVM.ZoomDiagramChanged -= RoiControlVM_ZoomDiagramChanged;
            RoiControlVM.RoiSettingsChanged -= RoiControlVM_RoiSettingsChanged;
            ru.DisplaySettings.DisplayUnitsChanged -= DisplaySettings_DisplayUnitsChanged;
        }

        #endregion
    }
}

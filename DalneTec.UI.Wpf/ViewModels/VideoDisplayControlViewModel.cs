/*
 * Binds one camera's live video to a WPF display. It takes frames, runs analysis, applies palettes
 * and draws ROI overlays. It reacts to device tags, and it controls live recording, timed image
 * capture and reference-image saving. Frames arrive through OnVideoUpdate after SetVideoReceiver
 * subscribes this object to the device's video receiver. Device state arrives through OnNext from
 * the TagStore and sets properties that drive the view and the status panel. Recording runs
 * through a LiveVideoRecordingProcess whose StatusChanged callback keeps IsRecording, looping and
 * the "IsVideoRecording" tag in step. Two System.Timers timers, one for recording counters and one
 * for timed acquisition, call back on pool threads, so UI work is marshalled through the
 * application dispatcher.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Recording;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.Tags;
using DalneTec.UI.Wpf.AOI;
using DalneTec.UI.Wpf.Enums;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Views;
using Microsoft.Win32;
using Prism.Commands;
using SciChart.Charting.Model.ChartSeries;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using Timer = System.Timers.Timer;
using DalneTec.Processors.Recording;
using DalneTec.Devices.IOModules;
using CommonServiceLocator;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class VideoDisplayControlViewModel : VideoControlViewModelBase, ISlowObserver<Tag>, IVideoObserver
    {
        #region Declarations
        /// <summary>
        /// Subscription to the device's video receiver; SetVideoReceiver and Dispose dispose it
        /// before dropping it.
        /// </summary>
        private IDisposable _videoReceiver = null;
        /// <summary>
        /// Subscription to the TagStore taken in the constructor; disposing it in Dispose stops
        /// OnNext callbacks.
        /// </summary>
        private IDisposable _unsubscriber;
        private VideoService _videoService;
        protected VideoRecordingService _videoRecordingService;
        private TagStore _tagStore;
        private LiveVideoRecordingProcess _recordingProcess;
        private Timer _recordingTimer;
        private Timer _imageAcquisitionTimer;
        /// <summary>
        /// These four hold the out results of the last Helper.ValidateRecording call in
        /// StartRecording and pick the error message when validation fails.
        /// </summary>
        protected bool _isDirectoryExist = false;
        protected bool _hasWriteAccess = false;
        protected bool _isSpaceAvailable = false;
        protected string _driveName = string.Empty;
        /// <summary>
        /// Number of the user-defined configuration now applied from a tag, or -1 when none is;
        /// OnNext uses it so the same number is not applied twice and only the loaded one is
        /// unloaded.
        /// </summary>
        private int _loadedUserRoi = -1;
        private double _hotPixelRatio;
        private VideoStatusLiveControlViewModel _videoStatusLiveControlVM;
        private bool _isDeviceEnabled = true;
        private bool _isConnected;
        private bool _isControlEnabled;
        private bool _isConnectionError;
        private string _connectionStatus = string.Empty;
        private string _ipAddress = "10.220.50.202";
        private ulong _maxFileSize;
        private int _totalRecordingTime;
        private bool _isRecordingFileCreated;
        private bool _isRecording;
        /// <summary>
        /// True only while a recorded file exists and no recording is running; see
        /// UpdateRecordingProcessingEnability.
        /// </summary>
        private bool _isRecordingProcessingEnabled = false;
        private DateTime _currentRecordingTime;
        private ulong _currentRecordingFileSize;
        private int _currentRecordingTimeInSeconds;
        /// <summary>
        /// Estimated bytes per recorded frame, set in ReinitializeVideoPane from the video size and
        /// used for the size estimates in CalculateRecordingSummary and CalculateRecordingTime.
        /// </summary>
        private int _recordingImageSize;
        /// <summary>
        /// Guards the swap of _currentFrame and its rendering in OnVideoUpdate, which runs on the
        /// video receiver's callback thread.
        /// </summary>
        private object _videoUpdateLock = new object();
        #endregion Declarations

        #region Constructors
        /// <summary>
        /// Order matters here: DisplaySettings must be loaded first because the control view
        /// models, the acquisition timer and GetRecordingSettings read it. RoiControlVM and
        /// PaletteControlVM must exist before CreateDialogServiceInstance assigns their dialogs.
        /// _recordingProcess must exist before the recording timer starts, because the timer's
        /// handler reads it. SetVideoReceiver runs near the end because it replays current tags
        /// through OnNext, which touches VideoControlVM, RoiControlVM and the status view model.
        /// </summary>
        public VideoDisplayControlViewModel(string deviceName, string viewId)
        {
            _viewId = viewId;
            DisplaySettings = Wpf.DisplaySettings.VideoDisplayLiveControlSettings.FromString(ru.DisplaySettings.GetControlSetting(_viewId).Value);
            _deviceService = ServiceLocator.Current.GetInstance<DeviceService>();
            _videoService = ServiceLocator.Current.GetInstance<VideoService>();
            _videoRecordingService = ServiceLocator.Current.GetInstance<VideoRecordingService>();
            _tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            // From here on OnNext can be called for any tag, and it filters by _deviceName itself.
            _unsubscriber = _tagStore.Subscribe(this);
            _deviceConfiguration = ru.DeviceSettings.GetDeviceConfiguration(deviceName);
            // Falls back to null when the device has no configuration or address; tags can later
            // replace the value through the IPAddress property.
            _ipAddress = _deviceConfiguration?.IPAddress?.ToString();
            _videoService.VideoServerChanged += VideoService_VideoServerChanged;
            ru.DeviceSettings.DeviceConfigurationChanged += DeviceSettings_DeviceConfigurationChanged;
            ru.DisplaySettings.DisplayUnitsChanged += DisplaySettings_DisplayUnitsChanged;
            RoiConfiguration.RoiConfigurationChanged += RoiConfiguration_RoiConfigurationChanged;
            InitializeAnalysisGridControl();
            DeviceName = deviceName;
            _videoStatusLiveControlVM = new VideoStatusLiveControlViewModel(deviceName);

            VideoControlVM = new VideoControlViewModel(DisplaySettings);
            VideoControlVM.InitializeSettings(CameraType, deviceName);
            VideoControlVM.AreFocusAndNucVisible = true;
            VideoControlVM.IsLiveMode = true;
            PaletteControlVM = new PaletteControlViewModel(DisplaySettings.PaletteSettings, DisplaySettings.UserDefinedConfigurations);
            PaletteControlVM.PaletteChanged += PaletteControlVM_PaletteChanged;
            RoiControlVM = new RoiControlViewModel(DisplaySettings.RoiSettings, _deviceConfiguration.RoiConfiguration, DisplaySettings.UserDefinedConfigurations, false)
            {
                IsVisible = DisplaySettings.RoiConfiguration.ShowRois,
                DeviceName = deviceName,
                DisabledRoiConfiguration = _deviceConfiguration.DisabledRoiConfiguration
            };
            RoiControlVM.ShapeComplete += RoiControlVM_ShapeComplete;
            RoiControlVM.ZoomDiagramChanged += RoiControlVM_ZoomDiagramChanged;
            RoiControlVM.RoiSettingsChanged += RoiControlVM_RoiSettingsChanged;
            RoiControlVM.ImportRoiFunctionCalled += RoiControlVM_ImportRoiFunctionCalled;
            VideoZoomControlVM = new VideoZoomControlViewModel(DisplaySettings);
            VideoCrossCursorControlVM = new VideoCrossCursorControlViewModel();
            RoiGraphSource = new RoiGraphSource(_deviceConfiguration.RoiConfiguration, _deviceConfiguration.DisabledRoiConfiguration, _displaySettings.RoiSettings, _deviceConfiguration.DeviceName, true);
            // A device without ROI groups gets an empty group set so that the
            // RoiGroupEnabledChanged subscription below and RoiGroupControlVM always have an
            // object to bind to.
            if (_deviceConfiguration.RoiGroupSettings == null)
            {
                _deviceConfiguration.RoiGroupSettings = new RoiGroupSettings(_deviceConfiguration.DeviceName, new ObservableCollection<RoiGroup>());
            }
            _deviceConfiguration.RoiGroupSettings.RoiGroupEnabledChanged += RoiGroupEnabledChanged;
            RoiGroupControlVM = new RoiGroupControlViewModel(_deviceConfiguration);
            RectangleRoiEditorControlVM = new RectangleRoiEditorControlViewModel(_deviceConfiguration.RoiConfiguration);
            // The group graph source is built over the disabled ROI set; RoiGroupEnabledChanged
            // reads it to find ROIs that can be enabled again.
            RoiGraphGroupSource = new RoiGraphSource(_deviceConfiguration.DisabledRoiConfiguration, new RoiConfiguration(), _displaySettings.RoiSettings, _deviceConfiguration.DeviceName, false);
            InitAcquisitionTimer();
            CreateCommandInstance();
            CreateDialogServiceInstance();
            // The process starts with settings built from the current LiveImageSettings; later
            // changes reach it through UpdateSettings.
            _recordingProcess = new LiveVideoRecordingProcess(GetRecordingSettings());
            _recordingProcess.StatusChanged += RecordingProcess_StatusChanged;
            _recordingProcess.FileErrorOccurred += RecordingProcess_FileErrorOccurred;
            InitRecordingTimer();
            SetVideoReceiver();
            // Set after SetVideoReceiver, which may already have switched IsPlaying on when a
            // receiver exists.
            VideoControlVM.ShowPlayButton = true;
        }
        #endregion Constructors

        #region Properties        
        public string ViewId
        {
            get { return _viewId; }
            set { _viewId = value; }
        }

        /// <summary>
        /// Saves the hot pixel ratio
        /// </summary>
        public double HotPixelRatio
        {
            get { return _hotPixelRatio; }
            set
            {
                _hotPixelRatio = value;
                RaisePropertyChanged(nameof(HotPixelRatio));
            }
        }
        public DeviceConfiguration DeviceConfiguration => _deviceConfiguration;

        public override RoiConfiguration RoiConfiguration => _deviceConfiguration.RoiConfiguration;

        /// <summary>
        /// Narrows the base class's settings object with an "as" cast, so it returns null if the
        /// base holds a different settings type.
        /// </summary>
        protected Wpf.DisplaySettings.VideoDisplayLiveControlSettings DisplaySettings
        {
            get { return _displaySettings as Wpf.DisplaySettings.VideoDisplayLiveControlSettings; }
            set { _displaySettings = value; }
        }

        /// <summary>
        /// Frame rate stored in the recording settings, which CalculateRecordingSummary caps at the
        /// camera's current FrameRate.
        /// </summary>
        public double RecordingFrameRate => DisplaySettings.LiveImageSettings.FrameRate;

        public VideoStatusLiveControlViewModel VideoStatusLiveControlVM
        {
            get => _videoStatusLiveControlVM;
            set
            {
                _videoStatusLiveControlVM = value;
            }
        }
        /// <summary>
        /// The last frame accepted by OnVideoUpdate; it stays available while paused so that paused
        /// redraws, captures and analysis still have an image.
        /// </summary>
        public ImageFrame CurrentFrame => _currentFrame;
        public ObservableCollection<IRenderableSeriesViewModel> ProfileDataSeries { get; set; }
        public ObservableCollection<IRenderableSeriesViewModel> XYDataSeries { get; set; }
        /// <summary>
        /// The setter does not raise a change for IsConnected itself; it updates the two derived
        /// flags, which do raise. Example: device enabled and connection lost gives
        /// IsControlEnabled false and IsConnectionError true.
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                // Only a change to connected clears the retract status; repeated true values or a
                // disconnect leave it as set by the "RetractByFault" tag.
                if (_isConnected != value && value)
                {
                    _videoStatusLiveControlVM.RetractStatusVisible = false;
                }

                _isConnected = value;
                IsControlEnabled = _isDeviceEnabled && _isConnected;
                IsConnectionError = _isDeviceEnabled && !_isConnected;
            }
        }
        /// <summary>
        /// Uses the same derivation as IsConnected, so a disabled device shows neither enabled
        /// controls nor a connection error.
        /// </summary>
        public bool IsDeviceEnabled
        {
            get { return _isDeviceEnabled; }
            set
            {
                _isDeviceEnabled = value;
                RaisePropertyChanged(nameof(IsDeviceEnabled));
                IsControlEnabled = _isDeviceEnabled && _isConnected;
                IsConnectionError = _isDeviceEnabled && !_isConnected;
            }
        }

        /// <summary>
        /// Maps the raw status tag text to a display string: only the exact value "Connecting"
        /// gives the establishing message, and any other value, including empty, reads as no
        /// connection.
        /// </summary>
        public string ConnectionStatusText
        {
            get
            {
                if (_connectionStatus == "Connecting")
                {
                    return StringResources.Device_EstablishingConnection;
                }
                return StringResources.System5_NoConnection;
            }
        }

        public bool IsControlEnabled
        {
            get { return _isControlEnabled; }
            set
            {
                _isControlEnabled = value;
                RaisePropertyChanged(nameof(IsControlEnabled));
            }
        }

        public bool IsConnectionError
        {
            get { return _isConnectionError; }
            set
            {
                _isConnectionError = value;
                RaisePropertyChanged(nameof(IsConnectionError));
            }
        }

        public string ConnectionStatus
        {
            get { return _connectionStatus; }
            // Raises ConnectionStatusText rather than ConnectionStatus because the view binds to
            // the translated text.
            set
            {
                _connectionStatus = value;
                RaisePropertyChanged(nameof(ConnectionStatusText));
            }
        }

        public double WindowTransmission { get; set; }

        public string IPAddress
        {
            get { return _ipAddress; }
            set
            {
                _ipAddress = value;
                RaisePropertyChanged(nameof(IPAddress));
            }
        }
        public ulong MaxFileSize
        {
            get => _maxFileSize;
            set
            {
                _maxFileSize = value;
                RaisePropertyChanged(nameof(MaxFileSize));
            }
        }
        public int TotalRecordingTime
        {
            get => _totalRecordingTime;
            set
            {
                _totalRecordingTime = value;
                RaisePropertyChanged(nameof(TotalRecordingTime));
            }
        }
        /// <summary>
        /// Every change re-evaluates IsRecordingProcessingEnabled, which also depends on
        /// IsRecording.
        /// </summary>
        public bool IsRecordingFileCreated
        {
            get => _isRecordingFileCreated;
            set
            {
                _isRecordingFileCreated = value;
                RaisePropertyChanged(nameof(IsRecordingFileCreated));
                UpdateRecordingProcessingEnability();
            }
        }
        public bool IsRecording
        {
            get => _isRecording;
            // Pushes the value to the status panel through Recording before notifying, then
            // recomputes whether recorded-file processing is allowed.
            set
            {
                _isRecording = value;
                Recording(value);
                RaisePropertyChanged(nameof(IsRecording));
                UpdateRecordingProcessingEnability();
            }
        }
        public bool IsRecordingProcessingEnabled
        {
            get { return _isRecordingProcessingEnabled; }
            set
            {
                _isRecordingProcessingEnabled = value;
                RaisePropertyChanged(nameof(IsRecordingProcessingEnabled));
            }
        }
        public DateTime CurrentRecordingTime
        {
            get => _currentRecordingTime;
            set
            {
                _currentRecordingTime = value;
                RaisePropertyChanged(nameof(CurrentRecordingTime));
            }
        }
        public ulong CurrentRecordingFileSize
        {
            get => _currentRecordingFileSize;
            set
            {
                _currentRecordingFileSize = value;
                RaisePropertyChanged(nameof(CurrentRecordingFileSize));
            }
        }
        public int CurrentRecordingTimeInSeconds
        {
            get => _currentRecordingTimeInSeconds;
            set
            {
                _currentRecordingTimeInSeconds = value;
                RaisePropertyChanged(nameof(CurrentRecordingTimeInSeconds));
            }
        }
        /// <summary>
        /// Recomputes the maximum file size estimate each time the frame size changes, so
        /// MaxFileSize tracks the video resolution.
        /// </summary>
        public int RecordingImageSize
        {
            get { return _recordingImageSize; }
            set
            {
                _recordingImageSize = value;
                CalculateRecordingSummary();
                RaisePropertyChanged(nameof(RecordingImageSize));
            }
        }
        #endregion Properties

        #region Events
        /// <summary>
        /// When the current user becomes a guest, the palette, zoom and ROI panels are hidden;
        /// other settings only get the base handling.
        /// </summary>
        protected override void SettingChanged(object sender, SettingChangedEventArgs e)
        {
            base.SettingChanged(sender, e);

            if (e.SettingName == "CurrentUser" && User == UserRole.Guest)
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
        /// A playing stream redraws itself with the next frame, so only a paused frame has to be
        /// redrawn to show the new units.
        /// </summary>
        private void DisplaySettings_DisplayUnitsChanged(object sender, EventArgs e)
        {
            if (!IsPlaying && _currentFrame != null)
            {
                UpdateVideoFrame(_currentFrame);
            }
        }

        /// <summary>
        /// Gives the overlay the current ROI display settings, redraws a paused frame and refreshes
        /// the rectangle editor's list from the active ROI configuration.
        /// </summary>
        private void RoiControlVM_RoiSettingsChanged()
        {
            RoiGraphSource.RoiSettings = _displaySettings.RoiSettings;
            UpdatePausedFrame();
            RectangleRoiEditorControlVM.UpdateRectangleRoiConfigurationList(_deviceConfiguration.RoiConfiguration);
        }

        /// <summary>
        /// Marks a newly completed shape so its pixel set is computed again before the next
        /// analysis.
        /// </summary>
        private void RoiControlVM_ShapeComplete(object sender, ShapeCompleteEventArgs e)
        {
            if (e.Shape != null)
            {
                e.Shape.RegionOfInterest.IsRoiPixelsCalculationNeeded = true;
            }
        }

        /// <summary>
        /// Importing an ROI file replaces the ROI set, so all existing ROI groups are deleted
        /// first.
        /// </summary>
        private void RoiControlVM_ImportRoiFunctionCalled(object sender, EventArgs e)
        {
            RoiGroupControlVM.DeleteAllRoiGroups();
        }

        /// <summary>
        /// A change only updates the existing overlay node and returns early; adds and removes
        /// change the overlay's node set, so the paused frame and the ROI editing state are
        /// refreshed only for those two cases.
        /// </summary>
        private void RoiConfiguration_RoiConfigurationChanged(object sender, RoiConfigurationChangedEventArgs e)
        {

            if (e.RoiChangeType == RoiChangeType.Change)
            {
                RoiGraphSource.UpdateRoi(e.Roi);
                return;
            }
            else if (e.RoiChangeType == RoiChangeType.Add)
            {
                DrawRoi(e.Roi);
            }
            else if (e.RoiChangeType == RoiChangeType.Remove)
            {
                RemoveRoi(e.Roi);
            }

            UpdatePausedFrame();
            EditableRoiEnabled();
        }

        /// <summary>
        /// Events for other devices are ignored. A rename rebinds the whole view to the new
        /// configuration, a removal stops recording, and a change rebuilds the video pane for the
        /// current camera type.
        /// </summary>
        private void DeviceSettings_DeviceConfigurationChanged(object sender, DeviceConfigurationChangedEventArgs e)
        {
            if (e.DeviceConfiguration.DeviceName == DeviceName)
            {
                if (e.DeviceChangeType == DeviceChangeType.Renamed)
                {
                    UpdateDevice(e.DeviceConfiguration.DeviceName);
                }
                else if (e.DeviceChangeType == DeviceChangeType.Remove)
                {
                    StopRecording();
                }
                else if (e.DeviceChangeType == DeviceChangeType.Change)
                {
                    ReinitializeVideoPane(CameraType);
                }
            }
        }

        /// <summary>
        /// Resubscribes when the video server for this device is replaced, so frames come from the
        /// new receiver.
        /// </summary>
        private void VideoService_VideoServerChanged(object sender, VideoServerChangedEventArgs e)
        {
            if (e.Name == DeviceName)
            {
                SetVideoReceiver();
            }
        }
        /// <summary>
        /// Runs on a timer pool thread. Ticks are skipped while disconnected or before any frame
        /// has arrived. Each capture is named from the current local time to the second, so two
        /// ticks within the same second produce the same path.
        /// </summary>
        private void ImageAcquisitionTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (!IsConnected || _currentFrame == null)
                {
                    return;
                }

                // Write access is checked before the folder is created; a failure shows a message
                // on the dispatcher and this tick captures nothing.
                if (Helper.HasWriteAccessToFolder(DisplaySettings.LiveImageSettings.AcquireSavePath))
                {
                    var saveFolderPath = DisplaySettings.LiveImageSettings.AcquireSavePath;
                    var time = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
                    var imageSaveFilePath = System.IO.Path.Combine(saveFolderPath, time);

                    Helper.CreateDirectoryIfNotExist(saveFolderPath);
                    CaptureImage(imageSaveFilePath, DisplaySettings.LiveImageSettings.TimedAcquireFormat, false);

                    // With the pause option, the first capture freezes playback and stops the
                    // timer; TogglePlayPause rebuilds the timer when playback resumes.
                    if (DisplaySettings.LiveImageSettings.ShouldTimedAcquirePause && IsPlaying)
                    {
                        StopVideo();
                        StopImageAcquisitionTimer();
                    }
                }
                else
                {
                    string message = StringResources.ErrorCannotWriteToFolder;
                    ShowMessageBox(message);
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error capturing image", ex, nameof(ImageAcquisitionTimer_Tick));
            }
        }
        /// <summary>
        /// Runs every 500 ms for as long as the timer lives and refreshes the size and time
        /// counters from the recording process.
        /// </summary>
        private void RecordingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            CalculateRecordingTime();
        }
        /// <summary>
        /// isInSingleShotMode must be computed before IsRecording is overwritten: it is true when
        /// this view model already thought it was not recording and the process is also idle. It is
        /// false when a recording this view model started has just ended on its own. Only that
        /// second case restarts a looped, untriggered recording. StopRecording clears _isRecording
        /// before stopping the process, so a manual stop counts as single-shot and does not
        /// restart.
        /// </summary>
        private void RecordingProcess_StatusChanged(object sender, EventArgs e)
        {
            bool isInSingleShotMode = !_isRecording && !_recordingProcess.IsRecording;
            IsRecording = _recordingProcess.IsRecording;

            // Whenever recording has stopped, the finished file becomes the current file, so erase
            // and processing act on it.
            if (!_isRecording)
            {
                _currentOpenFilePath = _recordingProcess.LastRecordFilePath;
                IsRecordingFileCreated = true;

                if (!isInSingleShotMode && !DisplaySettings.LiveImageSettings.IsTriggerEnabled)
                {
                    if (DisplaySettings.IsLooped)
                    {
                        //start recording again.
                        _recordingProcess.StartLiveRecording();
                    }
                }
            }


            //reset tcp register of "IsVideoRecording" when satisfied with the recording settings.
            if ((ru.CommunicationSettings.IsTCPEnabled && DisplaySettings.IsLooped && isInSingleShotMode) && _tagStore.ReadTagValue<bool>(new TagId(DeviceName, "IsVideoRecording")))
            {
                _tagStore.UpdateTag(new TagId(DeviceName, "IsVideoRecording"), false);
            }

            if (ru.CommunicationSettings.IsTCPEnabled && !DisplaySettings.IsLooped && _tagStore.ReadTagValue<bool>(new TagId(DeviceName, "IsVideoRecording")) && !_recordingProcess.IsRecording)
            {
                _tagStore.UpdateTag(new TagId(DeviceName, "IsVideoRecording"), false);
            }
        }

        /// <summary>
        /// Raised by the recording process, possibly off the UI thread, so the message box is built
        /// and shown on the dispatcher.
        /// </summary>
        private void RecordingProcess_FileErrorOccurred(object sender, string e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var messageBox = new RadMessageBox { WindowStartupLocation = WindowStartupLocation.CenterOwner, CancelButtonVisibility = Visibility.Collapsed};
                messageBox.DisplayDialog(e);
            });
        }
        /// <summary>
        /// The reference image is written to the path stored in this device's calculated-image view
        /// settings, so that view must exist. Validation errors are reported in order: missing
        /// directory, then missing write access, then full drive; if none of these is the cause, an
        /// empty message is shown.
        /// </summary>
        public void SaveReferenceImage()
        {
            try
            {
                var calculatedImageViewConfiguration = ru.ViewSettings.Views.FirstOrDefault(item => item.ViewId == ViewConfiguration.GetSystemViewID(DisplayView.CalculatedImage, DeviceName));
                if (calculatedImageViewConfiguration != null)
                {
                    var id = calculatedImageViewConfiguration.ViewId;
                    var CalculatedsettingsConfig = Wpf.DisplaySettings.CalculatedImageDisplayControlSettings.FromString(ru.DisplaySettings.GetControlSetting(id).Value);
                    var referenceImageSavePath = CalculatedsettingsConfig.CalculatedImageSettings.ReferenceImagePath;
                    var isDirectoryExist = false;
                    var hasWriteAccess = false;
                    var isSpaceAvailable = false;
                    var driveName = string.Empty;

                    if (Helper.ValidateRecording(Path.GetDirectoryName(referenceImageSavePath), 99.99, out isDirectoryExist, out hasWriteAccess, out isSpaceAvailable, out driveName))
                    {
                        SaveIMGXFrame(referenceImageSavePath);
                        // Reassigns the settings object to itself through its property setter
                        // after the save.
                        ru.DisplaySettings = ru.DisplaySettings;
                    }
                    else
                    {
                        string message = !isDirectoryExist ? string.Format(StringResources.Reference_Path_Location_Not_Found, referenceImageSavePath) :
                        (!hasWriteAccess ? StringResources.ErrorCannotWriteToFolder + " " + referenceImageSavePath :
                        (!isSpaceAvailable ? string.Format(driveName + " " + StringResources.Reference_DriveSpaceIsFullForRecording) : string.Empty));
                        ShowMessageBox(message);
                    }
                }
                else
                {
                    OnMessageBoxRequest(DeviceName + " " + StringResources.Calculated_Image_View_Not_Exist);
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error Saving image", ex, nameof(SaveReferenceImage));
            }
        }
        #endregion Events

        #region ICommands
        public IDialogService RecordingSettingsDialog { get; set; }
        
        public ICommand RecordingStartCommand { get; private set; }
        public ICommand RecordingStopCommand { get; private set; }
        public ICommand RecordingLoopCommand { get; private set; }
        public ICommand RecordingEraseCommand { get; private set; }
        public ICommand RecordingSettingsCommand { get; private set; }
        public ICommand PlayPauseToggleCommand { get; private set; }
        public ICommand ReferenceImageCommand { get; private set; }
        /// <summary>
        /// Resuming playback rebuilds the acquisition timer because a tick with the pause option
        /// stops and disposes it. A failure is logged and also shown in the exception dialog.
        /// </summary>
        private void TogglePlayPause()
        {
            try
            {
                IsPlaying = !IsPlaying;

                if (IsPlaying)
                {
                    InitAcquisitionTimer();
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while playing or pausing the video", ex, nameof(TogglePlayPause));

                var exceptionViewModel = new ExceptionWindowViewModel(ex);

                ExceptionWindowDialog.ShowDialog(exceptionViewModel);
            }
        }
        #endregion ICommands

        #region Others
        /// <summary>
        /// The RoiGroupEnabledChanged handler is moved from the old configuration's groups to the
        /// new one's, so groups of a replaced configuration no longer move ROIs here. Unlike the
        /// constructor, a missing group set is not created here. The overlay source is rebuilt for
        /// the new ROI configuration before the pane is reinitialized, and ReinitializeVideoPane
        /// then redraws the ROIs.
        /// </summary>
        public void UpdateDevice(string deviceName)
        {
            if (_deviceConfiguration != null && _deviceConfiguration.RoiGroupSettings != null)
            {
                _deviceConfiguration.RoiGroupSettings.RoiGroupEnabledChanged -= RoiGroupEnabledChanged;
            }
            _deviceConfiguration = ru.DeviceSettings.GetDeviceConfiguration(deviceName);
            if (_deviceConfiguration.RoiGroupSettings != null)
            {
                _deviceConfiguration.RoiGroupSettings.RoiGroupEnabledChanged += RoiGroupEnabledChanged;
            }
            AnalysisGridControlVM?.UpdateRoiConfiguration(_deviceConfiguration.RoiConfiguration);
            RoiControlVM.UpdateRoiConfiguration(_deviceConfiguration.RoiConfiguration);
            RoiControlVM.DeviceName = deviceName;
            RoiGraphSource = new RoiGraphSource(_deviceConfiguration.RoiConfiguration, _deviceConfiguration.DisabledRoiConfiguration, _displaySettings.RoiSettings, _deviceConfiguration.DeviceName, true);
            DeviceName = deviceName;
            ReinitializeVideoPane(CameraType);
        }

        /// <summary>
        /// Steps in order: the analysis is updated, then the palette is applied to the frame, then
        /// the status panel and finally the video pane are refreshed.
        /// </summary>
        public void UpdateVideoFrame(ImageFrame frame)
        {
            UpdateAnalysis(frame);
            ApplyColorPalette(frame);

            if (_videoStatusLiveControlVM != null)
            {
                _videoStatusLiveControlVM.UpdateStatus(frame);
            }
            UpdateVideoPane(false, false);
        }
        /// <summary>
        /// Only a paused view with a stored frame is redrawn, and analysis is forced at once
        /// because no new frame will trigger it.
        /// </summary>
        internal void UpdatePausedFrame()
        {
            if (!IsPlaying && _currentFrame != null)
            {
                UpdateVideoFrame(_currentFrame);
                UpdateAnalysisNow();
            }
        }

        public void UpdateControlSetting()
        {
            if (ru != null)
            {
                ru.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewId, _displaySettings.AsString()));
            }
        }

        /// <summary>
        /// Returns null before the first frame arrives; callers get the frame and the active ROI
        /// configuration as one pair.
        /// </summary>
        internal Tuple<ImageFrame, RoiConfiguration> GetAnalysisConfiguration()
        {
            if (CurrentFrame != null)
            {
                return new Tuple<ImageFrame, RoiConfiguration>(CurrentFrame, RoiConfiguration);
            }
            return null;
        }

        internal PaletteSettings GetPaletteSettingsOnline()
        {
            return _displaySettings?.PaletteSettings;
        }
        #endregion Others

        #region Private Methods - Commands
        /// <summary>
        /// Triggered recording and looping exclude each other. Toggling loop while a trigger is set
        /// first asks to disable the trigger; on confirmation the loop flag flips and the process
        /// gets the updated settings. Without a trigger only the loop flag flips.
        /// </summary>
        private void RecordingLoopHandler()
        {
            if (DisplaySettings.LiveImageSettings.IsTriggerEnabled)
            {
                var radMessageBox = new RadMessageBox { WindowStartupLocation = WindowStartupLocation.CenterOwner };
                radMessageBox.DisplayDialog(StringResources.DisableTriggerRecording + "\n\n" + StringResources.DoYouWantToContinue);
                if (radMessageBox.ConfirmOK)
                {
                    DisplaySettings.LiveImageSettings.IsTriggerEnabled = false;

                    IsLooped = !IsLooped;

                    _recordingProcess.UpdateSettings(GetRecordingSettings(), DisplaySettings.PaletteSettings);
                }
            }
            else
            {
                IsLooped = !IsLooped;
            }
        }
        /// <summary>
        /// Any playback view that has the same file open unloads it before the file is deleted.
        /// </summary>
        private void RecordingErase()
        {
            var radMessageBox = new RadMessageBox { WindowStartupLocation = WindowStartupLocation.CenterOwner };
            radMessageBox.DisplayDialog(StringResources.DeleteConfirm);
            if (radMessageBox.ConfirmOK)
            {
                CheckFileSelectedInPlayback();
                DeleteCurrentRecordedFile();
            }
        }

        /// <summary>
        /// Matches by file name only, so a playback file with the same name in another folder is
        /// unloaded as well.
        /// </summary>
        private void CheckFileSelectedInPlayback()
        {
            // PlaybackFile check when deleting
            var playbackControls = ServiceLocator.Current.GetInstance<ViewService>().GetActiveViewsByType(DisplayView.ImagerPlayer);
            foreach (var videoPlaybackControl in playbackControls)
            {
                if (videoPlaybackControl is VideoPlayBackControl vidPbc)
                {
                    var vidPbcVm = vidPbc.DataContext as VideoPlayBackControlViewModel;
                    if (Path.GetFileName(_currentOpenFilePath) == vidPbcVm.CurrentPlaybackFileName)
                    {
                        vidPbc.UnloadPlaybackFile();
                    }
                }
            }
        }
        private void ShowRecordingSettings()
        {
            // Without a camera its maximum frame rate is unknown, and the dialog would cap the
            // stored rate at zero.
            if (_camera == null)
            {
                return;
            }
            // The rate passed to the dialog is limited to the range from 1 to the camera maximum.
            // Example: with a camera maximum of 60, a stored rate of 0 or 120 is replaced by 60.
            if (FrameRate < 1 || FrameRate > _camera.GetFrameRate())
            {
                FrameRate = _camera.GetFrameRate();
            }

            var recordingSettingsVM = new RecordingSettingsViewModel(DisplaySettings.LiveImageSettings, DisplaySettings.IsLooped, _videoWidth, _videoHeight, FrameRate);
            if (RecordingSettingsDialog.ShowNewDialog(recordingSettingsVM) == true)
            {
                UpdateRecordingSettings(recordingSettingsVM);
            }
            // The dialog view model is disposed whether or not the dialog was confirmed.
            recordingSettingsVM?.Dispose();
        }

        /// <summary>
        /// Enabling a trigger turns looping off. The new settings then reach the recording process,
        /// the acquisition timer is rebuilt for any new interval, the summary is recomputed and the
        /// view's settings are written back to the display settings store.
        /// </summary>
        private void UpdateRecordingSettings(RecordingSettingsViewModel recordingSettingsVM)
        {
            DisplaySettings.LiveImageSettings = recordingSettingsVM.ReadAsSettings();

            if (DisplaySettings.LiveImageSettings.IsTriggerEnabled)
            {
                IsLooped = false;
            }

            _recordingProcess.UpdateSettings(GetRecordingSettings(), DisplaySettings.PaletteSettings);
            InitAcquisitionTimer();
            CalculateRecordingSummary();
            ru.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewId, _displaySettings.AsString()));
            ru.DisplaySettings = ru.DisplaySettings;
        }
        /// <summary>
        /// The recording timer is stopped and the counters are zeroed before the delete;
        /// RecordingStart restarts the timer. If the file is locked, an IOException shows the
        /// in-use alert and IsRecordingFileCreated stays true.
        /// </summary>
        private void DeleteCurrentRecordedFile()
        {
            _recordingTimer?.Stop();
            CurrentRecordingFileSize = 0;
            CurrentRecordingTimeInSeconds = 0;

            try
            {
                if (File.Exists(_currentOpenFilePath))
                {
                    File.Delete(_currentOpenFilePath);
                }
                IsRecordingFileCreated = false;
            }
            catch (IOException ex)
            {
                RadMessageBox.Alert(StringResources.FileIsInUseError);
            }
        }
        /// <summary>
        /// Processing is offered only for a finished file: a file must exist and no recording may
        /// be running.
        /// </summary>
        private void UpdateRecordingProcessingEnability()
        {
            if (_isRecordingFileCreated && !_isRecording)
            {
                IsRecordingProcessingEnabled = true;
            }
            else
            {
                IsRecordingProcessingEnabled = false;
            }
        }
        /// <summary>
        /// The stored frame rate is capped at the camera's rate when that rate is known (above
        /// zero). Sizes are in MiB with integer division. Example: 60 s at 30 fps gives 1800
        /// frames; with a 640x480 frame of 615696 bytes that is 1108252800 bytes, or 1056 MiB.
        /// </summary>
        private void CalculateRecordingSummary()
        {
            if (FrameRate > 0 && DisplaySettings.LiveImageSettings.FrameRate > (ushort)FrameRate)
            {
                DisplaySettings.LiveImageSettings.FrameRate = (ushort)FrameRate;
            }
            TotalRecordingTime = (int)DisplaySettings.LiveImageSettings.RecordingTime.TotalSeconds;
            var totalFrameCount = (ulong)(_totalRecordingTime * DisplaySettings.LiveImageSettings.FrameRate);
            MaxFileSize = ((ulong)(_recordingImageSize * (long)totalFrameCount)) / 1048576;
        }
        #endregion

        #region ISlowObserver
        /// <summary>
        /// Tags for other devices are dropped first. Most cases copy a tag value into a property;
        /// some also forward it to the status panel or a child view model.
        /// </summary>
        public virtual void OnNext(Tag tag)
        {
            if (_deviceName != tag.Id.DeviceName) { return; }

            switch (tag.Id.TagName)
            {
                case nameof(CameraDeviceTagId.IsConnected):
                    IsConnected = tag.GetValue<bool>();
                    break;
                case nameof(CameraDeviceTagId.IsDeviceEnabled):
                    IsDeviceEnabled = tag.GetValue<bool>();
                    break;
                case nameof(CameraDeviceTagId.ConnectionStatus):
                    ConnectionStatus = tag.GetValue<string>();
                    break;
                case nameof(CameraDeviceTagId.TemperatureRangeMin):
                    TemperatureRangeMin = tag.GetValue<double>();
                    break;
                case nameof(CameraDeviceTagId.TemperatureRangeMax):
                    TemperatureRangeMax = tag.GetValue<double>();
                    break;
               
                case nameof(CameraDeviceTagId.CalibrationLabel1):
                    CalibrationLabel1 = tag.GetValue<string>();
                    break;
                case nameof(CameraDeviceTagId.CalibrationLabel2):
                    CalibrationLabel2 = tag.GetValue<string>();
                    break;
                case nameof(CameraDeviceTagId.WindowTransmission):
                    WindowTransmission = tag.GetValue<double>();
                    break;
                case nameof(CameraDeviceTagId.BackgroundTemperature):
                    BackgroundTemperature = tag.GetValue<double>();
                    break;
                case nameof(CameraDeviceTagId.BackgroundTemperatureMode):
                    // The string value must name a BackgroundMode member, otherwise Enum.Parse
                    // throws.
                    BackgroundTemperatureMode = (BackgroundMode)Enum.Parse(typeof(BackgroundMode), tag.GetValue<string>());
                    if (AnalysisGridControlVM != null)
                    {
                        AnalysisGridControlVM.BackgroundMode = BackgroundTemperatureMode;
                    }
                    break;
                case nameof(CameraDeviceTagId.Emissivity):
                    Emissivity = tag.GetValue<double>();
                    if (_videoStatusLiveControlVM != null)
                    {
                        _videoStatusLiveControlVM.Emissivity= tag.GetValue<double>();
                    }
                    break;
                case "FocusType":
                    if (VideoControlVM != null)
                    {
                        VideoControlVM.FocusType = tag.GetValue<int>();
                    };
                    break;
                case nameof(CameraDeviceTagId.FrameRate):
                    FrameRate = tag.GetValue<int>();
                    break;
                case nameof(CameraDeviceTagId.IPAddress):
                    IPAddress = tag.GetValue<string>();
                    if (_videoStatusLiveControlVM != null)
                    {
                        _videoStatusLiveControlVM.IPAddress = IPAddress;
                    }
                    break;
                case nameof(CameraDeviceTagId.CameraType):
                    // The camera type is changed only when it differs, and on the dispatcher
                    // because the change rebuilds UI state.
                    var cameraType = Extensions.ReadCameraType(tag.GetValue<string>());
                    if (cameraType != CameraType)
                    {
                        Application.Current.Dispatcher.Invoke(() => CameraType = cameraType);
                        if (_videoStatusLiveControlVM != null)
                        {
                            _videoStatusLiveControlVM.CameraType = cameraType;
                        }
                    }
                    break;
                case "IsPlaying":
                    IsPlaying = tag.GetValue<bool>();
                    break;
                case "DetectorAlarm":
                    if (_videoStatusLiveControlVM != null)
                    {
                        _videoStatusLiveControlVM.DetectorAlarmStatus = (AlarmStatus)tag.GetValue<int>();
                    }
                    break;
                case "RetractByFault":
                    if (_videoStatusLiveControlVM != null)
                    {
                        _videoStatusLiveControlVM.RetractStatusVisible = tag.GetValue<bool>();
                    }
                    break;
                // A true value starts a fresh recording and first stops any recording in progress;
                // a false value stops recording.
                case "IsVideoRecording":
                    {
                        if (tag.GetValue<bool>())
                        {
                            if (_isRecording)
                            {
                                StopRecording();
                            }
                            StartRecording();
                        }
                        else
                        {
                            StopRecording();
                        }
                        break;
                    }
                // Saves a PNG named from the current local time into the recording folder; the tag
                // value itself is not used.
                case "IsSaveImage":
                    string saveFolderPath = ru.DataManagementSettings.RecordingPath;
                    var imageSaveFilePath = System.IO.Path.Combine(saveFolderPath, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"));
                    CaptureImage(imageSaveFilePath, FrameImageFormat.PNG, false);
                    break;
                case "SaveImgx":
                    var imgxSaveFolderPath = ru.DataManagementSettings.RecordingPath;
                    // The tag supplies a file name relative to the recording folder, and capture
                    // happens only if the resolved path stays inside that folder.
                    var imgxSaveFilePath = System.IO.Path.Combine(imgxSaveFolderPath, tag.GetValue<string>());
                    if (IsPathInsideFolder(imgxSaveFolderPath, imgxSaveFilePath))
                    {
                        CaptureImage(imgxSaveFilePath, FrameImageFormat.IMGX, false);
                    }
                    break;
                // After the import the tag is reset to empty, so the next write of the same path
                // is seen as a new request.
                case nameof(CameraDeviceTagId.LoadROIConfiguration):
                    {
                        var filePath = tag.GetValue<string>();
                        Application.Current.Dispatcher.Invoke(() => RoiControlVM.ImportROIConfiguration(filePath));
                        tag.SetValue(string.Empty);
                        break;
                    }
                case nameof(CameraDeviceTagId.SaveROIConfiguration):
                    string exportFilePath = tag.GetValue<string>();
                    // A blank path is ignored and the tag is not cleared; any other path is
                    // cleared even when it falls outside the recording folder and nothing is
                    // exported.
                    if (!string.IsNullOrWhiteSpace(exportFilePath))
                    {
                        var roiSaveFolderPath = ru.DataManagementSettings.RecordingPath;
                        var roiSaveFilePath = System.IO.Path.Combine(roiSaveFolderPath, exportFilePath);
                        if (IsPathInsideFolder(roiSaveFolderPath, roiSaveFilePath))
                        {
                            RoiControlVM.ExportROIConfiguration(roiSaveFilePath);
                        }
                        tag.SetValue(string.Empty);
                    }
                    break;
                case nameof(CameraDeviceTagId.ContinuousPaletteAutoRange):
                    bool isContinuousAuto = tag.GetValue<bool>();
                    PaletteControlVM.IsContinuousAuto = isContinuousAuto;
                    break;
                case nameof(CameraDeviceTagId.NUCInhibit):
                    bool isNUCInhibit = tag.GetValue<bool>();
                    VideoControlVM.UpdateNUCInhibitFromTag(isNUCInhibit);
                    break;
                default:
                    // Tag names such as "UserDefinedConfiguration3" parse to configuration 3. A
                    // true value applies it only while connected and only if it is not the one
                    // already loaded. A false value unloads it only if it is the loaded one. Names
                    // whose suffix is not an integer are ignored.
                    if (tag.Id.TagName.StartsWith("UserDefinedConfiguration"))
                    {
                        string userRoiText = tag.Id.TagName.Replace("UserDefinedConfiguration", "");
                        var configNumber = -1;
                        if (int.TryParse(userRoiText, out configNumber))
                        {
                            var value = tag.GetValue<bool>();
                            if (value && _loadedUserRoi != configNumber && IsConnected)
                            {
                                Application.Current.Dispatcher.Invoke(() => ApplyUserDefinedConfigurations(configNumber));
                                _loadedUserRoi = configNumber;
                            }
                            else if (!value && _loadedUserRoi == configNumber)
                            {
                                Application.Current.Dispatcher.Invoke(() => UnloadUserDefinedConfigurations(configNumber));
                                _loadedUserRoi = -1;
                            }
                        }
                    }
                    break;
            }
        }

        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
        #endregion

        #region IVideoObserver

        /// <summary>
        /// Frames are kept while playing, recording or waiting on a trigger, so a capture or
        /// triggered recording has a current frame even when the view is paused. A change in frame
        /// data length rebuilds the pane before the frame is stored. Only a playing view renders
        /// the frame.
        /// </summary>
        public virtual void OnVideoUpdate(string serverName, ImageFrame frame)
        {
            if (IsPlaying || _isRecording || DisplaySettings.LiveImageSettings.IsTriggerEnabled)
            {
                if (_videoSize != frame.FrameData.Length)
                {
                    Application.Current.Dispatcher.Invoke(() => ReinitializeVideoPane(CameraType));
                }
                lock (_videoUpdateLock)
                {
                    _currentFrame = frame;

                    if (IsPlaying)
                    {
                        UpdateVideoFrame(frame);
                    }
                }
            }
        }

        /// <summary>
        /// Without a connected camera the pane uses the default size. The recorded frame size is
        /// derived from the new dimensions. Example: 640x480 gives 16 + 640*481*2 = 615696 bytes.
        /// </summary>
        protected override void ReinitializeVideoPane(Cameras cameraType)
        {   
            _camera = _deviceService.GetDevice(_deviceName) as CameraBase;

            int width = DEFAULT_WIDTH;
            int height = DEFAULT_HEIGHT;

            if (_camera != null)
            {
                var cameraResolution = _camera.GetCameraResolution();
                width = cameraResolution[0];
                height = cameraResolution[1];
            }

            ReinitializeVideoPaneBase(cameraType, width, height);
            RoiControlVM.VideoWidth = RectangleRoiEditorControlVM.VideoWidth = VideoWidth;
            RoiControlVM.VideoHeight = RectangleRoiEditorControlVM.VideoHeight = VideoHeight;
            RecordingImageSize = (16 + (_videoWidth * (_videoHeight + 1) * 2));
            // Resubscribing replays the cached tags and sets IsPlaying again; the ROIs are then
            // redrawn for the new size.
            SetVideoReceiver();
            LoadRegionsOfInterest();
            UpdateMaximumPosition();
        }

        /// <summary>
        /// Needs a current frame, because the header copies its metadata. Window transmission is
        /// stored as thousandths, for example 0.5004 rounds to 0.5 and is stored as 500. A locked
        /// target file shows the in-use alert; other exceptions propagate to the caller.
        /// </summary>
        protected override void SaveIMGXFrame(string imageSaveFilePath)
        {
            string timeZoneData = System.TimeZoneInfo.Local.BaseUtcOffset.ToTimeZoneOffSet();

            var imageFileHeader = new ImageFileHeader(
                            ProductCode,
                            CameraType,
                            _currentFrame.MetaData.FrameDataType,
                            (ushort)_videoWidth,
                            (ushort)_videoHeight,
                            (ushort)(Math.Round(WindowTransmission, 3) * 1000),
                            DisplaySettings.LiveImageSettings.FrameRate,
                            CalibrationLabel1,
                            CalibrationLabel2,
                            DateTime.Now.Ticks,
                            _currentFrame.MetaData.OnCameraEmissivity,
                            _currentFrame.MetaData.OnCameraBgMode,
                            _currentFrame.MetaData.OnCameraBgTemperatureC,
                            timeZoneData);

            try
            {
                using (var writer = ImageFileFactory.OpenWrite(imageSaveFilePath, imageFileHeader))
                {
                    writer.MetaData = new ImageFileMetaData(_deviceConfiguration, DisplaySettings.PaletteSettings, new ApplicationMetaData());
                    writer.WriteFrame(_currentFrame);
                }
            }
            catch (IOException ex)
            {
                RadMessageBox.Alert(StringResources.FileIsInUseError);
            }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// The _disposed flag makes repeat calls no-ops. The tag and video subscriptions are
        /// dropped first so no callbacks arrive during teardown. UnregisterEvents runs before
        /// _recordingProcess and PaletteControlVM are nulled because it detaches from both. Display
        /// settings are written back last, before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                if (_unsubscriber != null)
                {
                    _unsubscriber.Dispose();
                    _unsubscriber = null;
                }
                if (_videoReceiver != null)
                {
                    _videoReceiver.Dispose();
                    _videoReceiver = null;
                }

                UnregisterEvents();
                StopTimers();

                if (RoiGraphSource != null)
                {
                    RoiGraphSource.Dispose();
                    RoiGraphSource = null;
                }

                if (PaletteControlVM != null)
                {
                    PaletteControlVM.Dispose();
                    PaletteControlVM = null;
                }

                if (_recordingProcess != null)
                {
                    _recordingProcess.Dispose();
                    _recordingProcess = null;
                }

                ru.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewId, _displaySettings.AsString()));
                ru.DisplaySettings = ru.DisplaySettings;
                base.Dispose();
            }
        }
        # endregion

        #region Private Methods
        /// <summary>
        /// Enabling a group moves each ROI with a matching name from the disabled set into the
        /// active set. Disabling moves matching overlay nodes the other way. Both loops walk ToList
        /// copies because the moves change the collections being read.
        /// </summary>
        private void RoiGroupEnabledChanged(RoiGroup roiGroup, bool isEnabled)
        {
            foreach (var availableRois in roiGroup.AvailableRoisList)
            {
                if (isEnabled)
                {
                    foreach (var disabledRoi in RoiGraphGroupSource.RoiConfiguration.Rois.ToList())
                    {
                        if (disabledRoi.Name == availableRois.Name)
                        {
                            _deviceConfiguration.DisabledRoiConfiguration.RemoveRoi(disabledRoi);
                            _deviceConfiguration.RoiConfiguration.AddRoi(disabledRoi);
                        }
                    }
                }
                else
                {
                    foreach (var existingRoi in RoiGraphSource.RoiNodes.ToList())
                    {
                        if (availableRois.Name == existingRoi.RegionOfInterest.Name && existingRoi.RegionOfInterest.Name == availableRois.Name)
                        {
                            _deviceConfiguration.DisabledRoiConfiguration.AddRoi(existingRoi.RegionOfInterest);
                            _deviceConfiguration.RoiConfiguration.RemoveRoi(existingRoi.RegionOfInterest);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Any previous subscription is disposed so at most one receiver feeds this view. Playback
        /// starts when a receiver exists. The current values of the listed tags are then fed
        /// through OnNext, so connection, camera type and temperature state show at once instead of
        /// waiting for the next tag change.
        /// </summary>
        private void SetVideoReceiver()
        {
            if (_videoReceiver != null)
            {
                _videoReceiver.Dispose();
                _videoReceiver = null;
            }

            var videoServer = _videoService.GetVideoReceiver(DeviceName);

            if (videoServer != null)
            {
                _videoReceiver = videoServer.SubscribeObserver(this);

                IsPlaying = true;
            }

            var tagIds = new TagId[] {
                new TagId(_deviceName, nameof(CameraDeviceTagId.IsConnected)),
                new TagId(_deviceName, nameof(CameraDeviceTagId.IsDeviceEnabled)),
                new TagId(_deviceName, nameof(CameraDeviceTagId.ConnectionStatus)),
                new TagId(_deviceName, nameof(CameraDeviceTagId.CameraType)),
                new TagId(_deviceName, nameof(CameraDeviceTagId.TemperatureRangeMin)),
                new TagId(_deviceName, nameof(CameraDeviceTagId.TemperatureRangeMax)),
                new TagId(_deviceName, nameof(CameraDeviceTagId.Emissivity)),
                new TagId(_deviceName, nameof(CameraDeviceTagId.WindowTransmission)),
                new TagId(_deviceName, nameof(CameraDeviceTagId.BackgroundTemperature)),
                new TagId(_deviceName, nameof(CameraDeviceTagId.BackgroundTemperatureMode))
            };

            foreach (var tagId in tagIds)
            {
                if (_tagStore.ContainsTag(tagId))
                {
                    var tag = _tagStore.GetTag(tagId);
                    if (tag != null)
                    {
                        OnNext(tag);
                    }
                }
            }
        }
        /// <summary>
        /// The timer auto-resets every 500 ms and runs for the life of the view, not just while
        /// recording.
        /// </summary>
        private void InitRecordingTimer()
        {
            _recordingTimer = new Timer(500);
            _recordingTimer.Elapsed += RecordingTimer_Elapsed;
            _recordingTimer.AutoReset = true;
            _recordingTimer.Start();
        }
        /// <summary>
        /// Any existing timer is torn down first, so each call leaves at most one acquisition
        /// timer. A new one is created only when timed acquisition is on and the interval rounds to
        /// at least 1 ms; for example 5 s gives an interval of 5000.
        /// </summary>
        private void InitAcquisitionTimer()
        {
            if (_imageAcquisitionTimer != null)
            {
                _imageAcquisitionTimer.Stop();
                _imageAcquisitionTimer.Elapsed -= ImageAcquisitionTimer_Tick;
                _imageAcquisitionTimer.Dispose();
                _imageAcquisitionTimer = null;
            }

            if (DisplaySettings.LiveImageSettings.IsTimedAcquiredEnabled)
            {
                if ((int)DisplaySettings.LiveImageSettings.TimeAcquiredInterval.TotalMilliseconds > 0)
                {
                    _imageAcquisitionTimer = new Timer()
                    {
                        Interval = (int)DisplaySettings.LiveImageSettings.TimeAcquiredInterval.TotalMilliseconds
                    };
                    _imageAcquisitionTimer.Elapsed += ImageAcquisitionTimer_Tick;
                    _imageAcquisitionTimer.Start();
                }
            }
        }
        private void StopVideo()
        {
            IsPlaying = false;
        }
        private void StopTimers()
        {
            StopRecordingTimer();
            StopImageAcquisitionTimer();
        }
        private void StopRecordingTimer()
        {
            if (_recordingTimer != null)
            {
                _recordingTimer.Stop();
                _recordingTimer.Elapsed -= RecordingTimer_Elapsed;
                _recordingTimer.Dispose();
                _recordingTimer = null;
            }
        }
        private void StopImageAcquisitionTimer()
        {
            if (_imageAcquisitionTimer != null)
            {
                _imageAcquisitionTimer.Stop();
                _imageAcquisitionTimer.Elapsed -= ImageAcquisitionTimer_Tick;
                _imageAcquisitionTimer.Dispose();
                _imageAcquisitionTimer = null;
            }
        }
        /// <summary>
        /// Recording always stops after RecordingTime. Trigger source, pre-record time
        /// (TriggerCachedTime, in seconds) and post-record time are set only when the trigger is
        /// enabled.
        /// </summary>
        private VideoRecordingSettings GetRecordingSettings()
        {
            var recordingSettings = DisplaySettings.LiveImageSettings;
            var settings = VideoRecordingSettings.CreateManualSettings(DeviceName, recordingSettings.FrameRate);
            settings.IsStopRecordingAfterTimePeriod = true;
            settings.TriggerRecordingStopTime = recordingSettings.RecordingTime;
            if (recordingSettings.IsTriggerEnabled)
            {
                settings.TriggerName = recordingSettings.TriggerSource;
                settings.TriggerPreRecordingTime = TimeSpan.FromSeconds(recordingSettings.TriggerCachedTime);
                settings.TriggerPostRecordingTime = recordingSettings.TriggerPostRecordingTime;
            }
            return settings;
        }
        /// <summary>
        /// Assigns dialog services to RoiControlVM and PaletteControlVM as well, so both must exist
        /// before this runs.
        /// </summary>
        private void CreateDialogServiceInstance()
        {
            RecordingSettingsDialog = new DialogService<RecordingSettingsWindow>();
            ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            ProgressWindowDialog = new DialogService<ProgressReportingWindow>();
            RoiControlVM.RoiSettingsDialog = new DialogService<RoiSettingsWindow>();
            RoiControlVM.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            PaletteControlVM.PaletteSettingsDialog = new DialogService<PaletteSettingsWindow>();
            PaletteControlVM.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
        }
        private void CreateCommandInstance()
        {
            RecordingStartCommand = new DelegateCommand(StartRecording);
            RecordingStopCommand = new DelegateCommand(StopRecording);
            RecordingLoopCommand = new DelegateCommand(RecordingLoopHandler);
            RecordingEraseCommand = new DelegateCommand(RecordingErase);
            RecordingSettingsCommand = new DelegateCommand(ShowRecordingSettings);
            PlayPauseToggleCommand = new DelegateCommand(TogglePlayPause);
            ReferenceImageCommand = new DelegateCommand(SaveReferenceImage);
        }
        /// <summary>
        /// Detaches the constructor's subscriptions; needs _deviceConfiguration, _recordingProcess,
        /// PaletteControlVM and RoiControlVM still set.
        /// </summary>
        private void UnregisterEvents()
        {
            if (_deviceConfiguration.RoiGroupSettings != null)
            {
                _deviceConfiguration.RoiGroupSettings.RoiGroupEnabledChanged -= RoiGroupEnabledChanged;
            }
            RoiConfiguration.RoiConfigurationChanged -= RoiConfiguration_RoiConfigurationChanged;
            _recordingProcess.StatusChanged -= RecordingProcess_StatusChanged;
            _recordingProcess.FileErrorOccurred -= RecordingProcess_FileErrorOccurred;
            _videoService.VideoServerChanged -= VideoService_VideoServerChanged;
            PaletteControlVM.PaletteChanged -= PaletteControlVM_PaletteChanged;
            RoiControlVM.ShapeComplete -= RoiControlVM_ShapeComplete;
            RoiControlVM.ZoomDiagramChanged -= RoiControlVM_ZoomDiagramChanged;
            RoiControlVM.RoiSettingsChanged -= RoiControlVM_RoiSettingsChanged;
            RoiControlVM.ImportRoiFunctionCalled -= RoiControlVM_ImportRoiFunctionCalled;
            ru.DeviceSettings.DeviceConfigurationChanged -= DeviceSettings_DeviceConfigurationChanged;
            ru.DisplaySettings.DisplayUnitsChanged -= DisplaySettings_DisplayUnitsChanged;
        }

        /// <summary>
        /// Connection-type ROIs get a connection node and all others a shape node; the node is
        /// added on the UI dispatcher and skipped if the overlay source is gone.
        /// </summary>
        protected virtual void DrawRoi(RegionOfInterest roi)
        {
            //Draw only Analysis ROIs
            if (roi.RoiApplicationType != RoiApplicationType.ImagePro) return;

            IRegionOfInterestNode roiNode;
            if (Extensions.IsConnectionType(roi.RoiType))
            {
                roiNode = new RegionOfInterestConnection(roi);
            }
            else
            {
                roiNode = new RegionOfInterestShape(roi);
            }

            Application.Current.Dispatcher.Invoke(() => RoiGraphSource?.AddRoi(roiNode));
        }
        protected virtual void RemoveRoi(RegionOfInterest roi)
        {
            Application.Current.Dispatcher.Invoke(() => RoiGraphSource?.RemoveRoi(roi));
        }

        /// <summary>
        /// Path, write access and free space are checked against the reserve level before anything
        /// starts. The message names the first failed check in that order.
        /// </summary>
        protected void StartRecording()
        {
            string path = GetRecordingPath();
            if (Helper.ValidateRecording(path, ru.DataManagementSettings.ReserveLevel, out _isDirectoryExist, out _hasWriteAccess,
                out _isSpaceAvailable, out _driveName))
            {
                RecordingStart();
            }
            else
            {
                string message = !_isDirectoryExist ? string.Format(StringResources.Drive_Location_Not_Found, path) :
                (!_hasWriteAccess ? StringResources.ErrorCannotWriteToFolder + " " + path :
                (!_isSpaceAvailable ? string.Format(_driveName + " " + StringResources.DriveSpaceIsFullForRecording) : string.Empty));
                ShowMessageBox(message);
            }
        }

        /// <summary>
        /// IsRecording is set before the process starts, so a StatusChanged raised during start
        /// sees this view as recording. Counters are reset and the timer restarted if erase stopped
        /// it. The process gets fresh settings and is unpaused before StartLiveRecording.
        /// </summary>
        protected virtual void RecordingStart()
        {
            IsRecording = true;

            CurrentRecordingFileSize = 0;
            CurrentRecordingTimeInSeconds = 0;
            CurrentRecordingTime = DateTime.Now;

            if (_recordingTimer != null && !_recordingTimer.Enabled)
            {
                _recordingTimer.Start();
            }
            CalculateRecordingSummary();

            _recordingProcess.UpdateSettings(GetRecordingSettings(), DisplaySettings.PaletteSettings);
            _recordingProcess.IsPaused = false;
            _recordingProcess.StartLiveRecording();

            _videoRecordingService.LiveRecording(true);
        }

        protected string GetRecordingPath()
        {
            return ru.DataManagementSettings.RecordingPath;
        }
        /// <summary>
        /// Shown through the dispatcher so timer and tag callbacks can call it from any thread.
        /// </summary>
        public void ShowMessageBox(string message)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var messageBox = new RadMessageBox { WindowStartupLocation = WindowStartupLocation.CenterOwner, CancelButtonVisibility = Visibility.Collapsed};
                messageBox.DisplayDialog(message);
            });
        }
        /// <summary>
        /// Clearing IsRecording before StopLiveRecording makes the StatusChanged handler treat this
        /// as a single-shot stop, so looping does not restart. The last file is then marked as the
        /// current recorded file.
        /// </summary>
        protected virtual void StopRecording()
        {
            IsRecording = false;

            if (_recordingProcess != null)
            {
                _recordingProcess.StopLiveRecording();
                _videoRecordingService.LiveRecording(false);
                _currentOpenFilePath = _recordingProcess.LastRecordFilePath;
                IsRecordingFileCreated = true;
            }
        }
        public virtual void Recording(bool isRecording)
        {
            if (_videoStatusLiveControlVM != null)
            {
                _videoStatusLiveControlVM.IsRecording = isRecording;
            }
        }

        /// <summary>
        /// Size in MiB, rounded down, from frames written so far. Example: 100 frames of 615696
        /// bytes plus 128 gives 61569728 bytes, or 58 MiB.
        /// </summary>
        protected virtual void CalculateRecordingTime()
        {
            CurrentRecordingFileSize = (ulong)(((long)_recordingProcess.CurrentFrame * _recordingImageSize) + 128) / 1048576;
            CurrentRecordingTimeInSeconds = (int)_recordingProcess.RecordTime.TotalSeconds;
        }
        internal virtual void UpdateROI(IRegionOfInterestNode roi)
        {
            roi.RegionOfInterest.IsRoiPixelsCalculationNeeded = true;
            UpdatePausedFrame();
        }
        /// <summary>
        /// Iterates over a copy of the active ROIs; DrawRoi skips those that are not ImagePro ROIs.
        /// </summary>
        public virtual void LoadRegionsOfInterest()
        {
            var loadedRois = RoiConfiguration.Rois.ToList();
            foreach (var roi in loadedRois)
            {
                DrawRoi(roi);
            }
        }
        /// <summary>
        /// Both palette and ROI parts of the configuration are applied, but unloading reverts only
        /// the ROI part.
        /// </summary>
        private void ApplyUserDefinedConfigurations(int configNumber)
        {
            PaletteControlVM.ApplyUserDefinedConfigurations(configNumber);
            RoiControlVM.ApplyUserDefinedConfigurations(configNumber);
        }
        private void UnloadUserDefinedConfigurations(int configNumber)
        {
            RoiControlVM.UnloadUserDefinedConfigurations(configNumber);
        }
        /// <summary>
        /// Both paths are resolved to full form, so ".." segments are evaluated before comparing.
        /// The trailing separator stops a sibling such as "D:\Records2" matching folder
        /// "D:\Records". An empty folder means the current directory. The comparison ignores case.
        /// </summary>
        private static bool IsPathInsideFolder(string folderPath, string filePath)
        {
            var folderFullPath = Path.GetFullPath(string.IsNullOrEmpty(folderPath) ? "." : folderPath);
            if (!folderFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                folderFullPath += Path.DirectorySeparatorChar;
            }
            var fileFullPath = Path.GetFullPath(filePath);
            return fileFullPath.StartsWith(folderFullPath, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}

/*
 * Provides the bottom-panel recording toolbar of a live camera display: it starts, stops and
 * deletes live recordings, edits recording settings, pauses the live view, saves the current frame
 * as an image, CSV or IMGX file, saves a reference image for the device's calculated-image view,
 * and exports the last recording to MP4, AVI or ERFX. Frames arrive through OnNewFrame and are
 * held in _currentFrame, which every save path reads. A LiveVideoRecordingProcess does the
 * recording, and its StatusChanged event drives IsRecording and IsRecordingFileCreated. Together
 * these two decide IsRecordingProcessingEnabled. A 500 ms timer polls the process for the running
 * file size and elapsed time. Dispose stops and disposes the timer, detaches the process events
 * and nulls the process, so the handlers that check it for null return early afterwards.
 */
using DalneTec.Common;
using DalneTec.Common.Imaging;
using DalneTec.Common.Licensing;
using DalneTec.Common.Recording;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.Processors.Recording;
using DalneTec.UI.Wpf.D2D;
using DalneTec.UI.Wpf.Enums;
using DalneTec.UI.Wpf.HelperClasses;
using DalneTec.UI.Wpf.Interfaces;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.ViewModels;
using DalneTec.UI.Wpf.VideoDisplay.Events;
using DalneTec.UI.Wpf.Views;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CommonServiceLocator;
using Application = System.Windows.Application;
using DisplaySettings = DalneTec.UI.Wpf.DisplaySettings;
using Timer = System.Timers.Timer;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    internal sealed class RecordingControlPlugin : MessageViewModel, IVideoDisplayPlugin
    {
        /// <summary>
        /// Starting folder for the export dialog. After each confirmed export it is replaced by the
        /// chosen file's folder, so the next export opens where the last one went.
        /// </summary>
        private string _lastFileSavePath = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
        private readonly Visual _iconVisual;
        private readonly Control _content;

        /// <summary>
        /// Not readonly because Dispose sets it to null. The status handler, StopRecording,
        /// UpdateRecordingSettings and the timer tick all null-check it, so they do nothing after
        /// disposal.
        /// </summary>
        private LiveVideoRecordingProcess _recordingProcess;
        /// <summary>
        /// Cast in the constructor from the base settings type, which throws InvalidCastException
        /// for any other settings type. The settings dialog edits it, and UpdateRecordingSettings
        /// persists it.
        /// </summary>
        private readonly DisplaySettings.VideoDisplayLiveControlSettings _displaySettings;
        private readonly VideoRecordingService _videoRecordingService;
        /// <summary>
        /// Null until the first frame arrives. CaptureImage and SaveIMGXFrame both return without
        /// writing while it is null.
        /// </summary>
        private ImageFrame _currentFrame;
        /// <summary>
        /// Created with a 500 ms interval. It is started in the constructor and is disposed only in
        /// Dispose.
        /// </summary>
        private readonly Timer _recordingTimer;
        /// <summary>
        /// Path of the last finished recording, taken from the process when it reports a stop.
        /// Erase and export both act on this file.
        /// </summary>
        private string _currentOpenFilePath;
        private bool _disposed;
        private readonly CameraBase _cameraBase;
        /// <summary>
        /// Stays null until InitializeFrameProcessPipeline runs. That call comes before every CSV
        /// save and every video export, both of which read it.
        /// </summary>
        private CameraSettings _cameraSettings;
        private readonly DeviceConfiguration _deviceConfiguration;
        private readonly IEventAggregator _eventAggregator;
        private int _videoWidth;
        private int _videoHeight;
        /// <summary>
        /// Guards ValidateCameraResolution so the camera resolution is re-read only on its first
        /// call after construction.
        /// </summary>
        private bool _isResolutionInitialized;

        public bool IsIconEnabled { get; set; } = true;

        private bool isSettingIconVisible = true;

        private bool _isRecording;
        private DateTime _currentRecordingTime;
        private ulong _currentRecordingFileSize;
        private int _currentRecordingTimeInSeconds;

        private bool _isRecordingControlsEnabled = true;
        private int _recordingImageSize;
        private int _totalRecordingTime;
        private bool _isRecordingFileCreated;
        private bool _isRecordingProcessingEnabled;
        /// <summary>
        /// Starts true so that the constructor's IsPlaying = true hits the setter's equality check,
        /// and no play/pause event is published during construction.
        /// </summary>
        private bool _isPlaying = true;
        private Thickness _margin;
        private string _deviceName = string.Empty;
        private double _frameRate;

        public string CalibrationLabel1 { get; set; } = string.Empty;
        public string CalibrationLabel2 { get; set; } = string.Empty;
        public string ViewID { get; set; } = string.Empty;

        /// <summary>
        /// Construction order matters. The content control comes first because the icon looks up
        /// its style and glyph in that control's resources. DeviceName and the display settings
        /// must be set before the recording process is built, since GetRecordingSettings reads
        /// both.
        /// </summary>
        public RecordingControlPlugin(string deviceName, DisplaySettings.VideoDisplayControlSettingsBase displaySettings, IEventAggregator eventAggregator, bool isBasicMode = false)
        {
            // Must exist before the Viewbox below, whose FindResource calls resolve against this
            // control's resources.
            _content = new RecordingControlPluginContent();

            var viewBox = new Viewbox
            {
                Child = new TextBlock
                {
                    Style = _content.FindResource("PathMenuTextBlockGlyphStyle") as Style,
                    Text = _content.FindResource("GlyphMediaManager") as string
                },
                Margin = new Thickness(5)
            };
            _iconVisual = viewBox;

            // Commands and dialog services are created before DataContext is set, so bindings find
            // them populated.
            CreateCommandInstance();

            // Set before the device lookups, because GetDevice and GetDeviceConfiguration both
            // take DeviceName.
            DeviceName = deviceName;

            _videoRecordingService = ServiceLocator.Current.GetInstance<VideoRecordingService>();
            _displaySettings = (DisplaySettings.VideoDisplayLiveControlSettings)displaySettings;

            _eventAggregator = eventAggregator;
            var deviceService = ServiceLocator.Current.GetInstance<DeviceService>();
            // The as cast gives null when the device is missing or is not a CameraBase.
            // Resolution, frame-rate and IMGX code check for that null.
            _cameraBase = deviceService.GetDevice(DeviceName) as CameraBase;
            ProductCode = ru.ProductCode;

            if (isBasicMode)
            {
                IsRecordingControlsEnabled = false;
            }
            
            _deviceConfiguration = deviceService.GetDeviceConfiguration(DeviceName);

            // Because _isPlaying already starts true, this returns early in the setter and
            // publishes nothing.
            IsPlaying = true;

            _content.DataContext = this;
            
            // Built once from the current live-image settings. StartRecording and
            // UpdateRecordingSettings push fresh settings into it later.
            _recordingProcess = new LiveVideoRecordingProcess(GetRecordingSettings());
            _recordingProcess.StatusChanged += RecordingProcess_StatusChanged;
            _recordingProcess.FileErrorOccurred += RecordingProcess_FileErrorOccurred;
            // InitRecordingTimer attaches the tick handler and starts the timer at once, so the
            // size and time summary is polled even while nothing is recording.
            _recordingTimer = new Timer(500);
            InitRecordingTimer();
            // Reads the resolution and sets RecordingImageSize, whose setter also runs
            // CalculateRecordingSummary.
            SetRecordingImageSize();
        }

        /// <summary>
        /// The process can raise this off the UI thread, so the dialog is shown through the
        /// dispatcher. Invoke blocks the raising thread until the delegate returns.
        /// </summary>
        private void RecordingProcess_FileErrorOccurred(object? sender, string msg)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                CreateRadMessageBox().DisplayDialog(msg);
                return;
            });
        }

        /// <summary>
        /// Keeps IsRecording in step with the process. When the process stops, this records the
        /// file path and flags that a file exists.
        /// </summary>
        private void RecordingProcess_StatusChanged(object? sender, EventArgs e)
        {
            if (_recordingProcess is null)
                return;
            // Is true when the plugin had already cleared its own flag, which happens when
            // StopRecording ran first. For example, the user presses stop, _isRecording becomes
            // false, the process then stops, and no loop restart follows. If the process stops on
            // its own, such as at the time limit, _isRecording is still true here, so the value is
            // false and a looped setup restarts.
            var isAlreadyStoppedBefore = !_isRecording && !_recordingProcess.IsRecording;
            IsRecording = _recordingProcess.IsRecording;

            if (!_isRecording)
            {
                _currentOpenFilePath = _recordingProcess!.LastRecordFilePath;
                IsRecordingFileCreated = true;
                // Loop mode starts a new recording only after a stop that the plugin did not
                // request itself.
                if (!isAlreadyStoppedBefore && _displaySettings.IsLooped)
                {
                    _recordingProcess.StartLiveRecording();
                }
            }
        }

        public Visual ToolbarIcon => _iconVisual;
        public PluginContentLocation ContentLocation => PluginContentLocation.Bottom;
        public Control PluginContent => _content;

        /// <summary>
        /// Reads as checked while paused, or when the ROI panel is hidden and play controls are
        /// shown.
        /// </summary>
        public bool IsIconChecked
        {
            get
            {
                return !IsPlaying || (!_displaySettings.ShowRoiPanel && _displaySettings.ShowPlayControls);
            }

            set
            {
                // Uses the non-short-circuit OR of booleans. While paused, ShowPlayControls is
                // forced to true whatever value is assigned; while playing, it follows the value.
                _displaySettings.ShowPlayControls = !IsPlaying |  value;
                RaisePropertyChanged(nameof(IsIconChecked));
            }
        }

        /// <summary>
        /// Always reports false and ignores assignments.
        /// </summary>
        public bool IsIconVisible { get => false; set { } }

        public IVideoDisplayPluginHost PluginHost { get; set; }

        /// <summary>
        /// Only stores the reference. Pausing the display is what replaces it with a new
        /// ImageFrame.
        /// </summary>
        public void OnNewFrame(ImageFrame frame) => _currentFrame = frame;

        public bool IsSettingIconVisible
        {
            get => isSettingIconVisible;
            set
            {
                isSettingIconVisible = value;
                RaisePropertyChanged(nameof(this.IsSettingIconVisible));
            }
        }

        public bool IsRecordingControlsEnabled
        {
            get => _isRecordingControlsEnabled;
            set
            {
                _isRecordingControlsEnabled = value;
                RaisePropertyChanged(nameof(this.IsRecordingControlsEnabled));
            }
        }

        /// <summary>
        /// Changes are deduplicated. A real change publishes the play/pause event before notifying
        /// bindings.
        /// </summary>
        public bool IsPlaying
        {
            get => _isPlaying;
            set
            {
                if (_isPlaying == value) return;

                _isPlaying = value;
                SetIsPlaying(value);

                // On pause, the held frame is replaced by a new ImageFrame constructed from it.
                // Later saves then work on this object, not on the one received in OnNewFrame.
                if (!_isPlaying && _currentFrame is not null)
                {
                    _currentFrame = new ImageFrame(_currentFrame);
                }
                RaisePropertyChanged(nameof(IsPlaying));
            }
        }

        /// <summary>
        /// Every assignment, even of the same value, re-evaluates IsRecordingProcessingEnabled.
        /// </summary>
        public bool IsRecording
        {
            get => _isRecording;
            private set
            {
                _isRecording = value;
                RaisePropertyChanged(nameof(IsRecording));
                UpdateRecordingProcessingEnability();
            }
        }

        public string DeviceName
        {
            get => _deviceName;
            set { _deviceName = value; RaisePropertyChanged(nameof(DeviceName)); }
        }

        /// <summary>
        /// Stored directly in the display settings and raises no change notification.
        /// </summary>
        public string SaveFramePath
        {
            get
            {
                return _displaySettings.SaveFramePath;
            }
            set
            {
                _displaySettings.SaveFramePath = value;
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
                this._currentRecordingTimeInSeconds = value;
                RaisePropertyChanged(nameof(CurrentRecordingTimeInSeconds));
            }
        }

        /// <summary>
        /// The setter runs CalculateRecordingSummary before notifying, so the clamped frame rate
        /// and TotalRecordingTime are already updated when bindings refresh.
        /// </summary>
        public int RecordingImageSize
        {
            get => _recordingImageSize;
            private set
            {
                _recordingImageSize = value;
                CalculateRecordingSummary();
                RaisePropertyChanged(nameof(RecordingImageSize));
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
        /// Set true by the status handler after a stop and false after a successful erase. Each
        /// change re-evaluates IsRecordingProcessingEnabled.
        /// </summary>
        public bool IsRecordingFileCreated
        {
            get => _isRecordingFileCreated;
            set
            {
                _isRecordingFileCreated = value;
                RaisePropertyChanged(nameof(this.IsRecordingFileCreated));
                UpdateRecordingProcessingEnability();
            }
        }

        public bool IsRecordingProcessingEnabled
        {
            get => _isRecordingProcessingEnabled;
            set
            {
                _isRecordingProcessingEnabled = value;
                RaisePropertyChanged(nameof(this.IsRecordingProcessingEnabled));
            }
        }

        /// <summary>
        /// Passes straight through to the display settings, which are also what the status handler
        /// reads to decide on loop restarts.
        /// </summary>
        public bool IsLooped
        {
            get => _displaySettings.IsLooped;
            set
            {
                _displaySettings.IsLooped = value;
                RaisePropertyChanged(nameof(IsLooped));
            }
        }

        /// <summary>
        /// Notifies only on an actual change of margin.
        /// </summary>
        public Thickness FullScreenRecControlMargin
        {
            get
            {
                return _margin;
            }
            set
            {
                if (_margin != value)
                {
                    _margin = value;
                    RaisePropertyChanged(nameof(FullScreenRecControlMargin));
                }
            }
        }

        /// <summary>
        /// Assigned once in the constructor and written into every IMGX header.
        /// </summary>
        public ProductCode ProductCode { get; private set; }

        public Visual VisualElement { get; set; }

        public IDialogService ExceptionWindowDialog { get; set; }
        public IDialogService RecordingSettingsDialog { get; set; }
        public IDialogService ProgressWindowDialog { get; set; }

        public ICommand RecordingStartCommand { get; private set; }
        public ICommand RecordingStopCommand { get; private set; }
        public ICommand RecordingEraseCommand { get; private set; }
        public ICommand RecordingSettingsCommand { get; private set; }
        public ICommand PlayPauseToggleCommand { get; private set; }
        public ICommand ReferenceImageCommand { get; private set; }
        public ICommand FrameSaveCommand { get; private set; }
        public ICommand ExportVideoCommand { get; private set; }

        /// <summary>
        /// Passing true always begins a new recording. A running one is stopped first, and because
        /// StopRecording clears IsRecording, StartRecording's guard then passes. Passing false only
        /// stops.
        /// </summary>
        internal void VideoRecordingCommand(bool isVideoRecording)
        {
            if (isVideoRecording)
            {
                //Stop recording if already recording
                if (_isRecording)
                {
                    StopRecording();
                }

                StartRecording();
            }
            else
            {
                this.StopRecording();
            }
        }


        /// <summary>
        /// Without a camera it returns and leaves width, height and image size at zero. For
        /// example, a 640 x 480 resolution gives 16 + 640 * 481 * 2 = 615,696 as the image size.
        /// </summary>
        private void SetRecordingImageSize()
        {
            if (_cameraBase is null)
                return;
            var resolution = _cameraBase.GetCameraResolution();
            _videoWidth = resolution[0];
            _videoHeight = resolution[1];
            RecordingImageSize = 16 + _videoWidth * (_videoHeight + 1) * 2;
        }

        private void StopTimers()
        {
            StopRecordingTimer();
        }

        /// <summary>
        /// Stops the timer, detaches its handler and disposes it. Dispose is the only caller, and a
        /// disposed timer cannot be started again.
        /// </summary>
        private void StopRecordingTimer()
        {
            if (_recordingTimer is not null)
            {
                _recordingTimer.Stop();
                _recordingTimer.Elapsed -= RecordingTimer_Elapsed;
                _recordingTimer.Dispose();
            }
        }

        /// <summary>
        /// Detaches both process handlers so a process that outlives this plugin no longer calls
        /// back into it.
        /// </summary>
        private void UnregisterEvents()
        {
            if (_recordingProcess is null)
                return;
            _recordingProcess.StatusChanged -= RecordingProcess_StatusChanged;
            _recordingProcess.FileErrorOccurred -= RecordingProcess_FileErrorOccurred;
        }

        /// <summary>
        /// Each command is a parameterless DelegateCommand without a can-execute predicate, so the
        /// commands themselves are always executable.
        /// </summary>
        private void CreateCommandInstance()
        {
            RecordingStartCommand = new DelegateCommand(this.StartRecording);
            RecordingStopCommand = new DelegateCommand(this.StopRecording);
            RecordingEraseCommand = new DelegateCommand(this.RecordingErase);
            RecordingSettingsCommand = new DelegateCommand(this.ShowRecordingSettings);
            PlayPauseToggleCommand = new DelegateCommand(this.TogglePlayPause);
            ReferenceImageCommand = new DelegateCommand(this.SaveReferenceImage);
            FrameSaveCommand = new DelegateCommand(this.FrameSave);
            ExportVideoCommand = new DelegateCommand(this.VideoExport);

            RecordingSettingsDialog = new DialogService<RecordingSettingContent>();
            ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            ProgressWindowDialog = new DialogService<ProgressReportingWindow>();
        }
        /// <summary>
        /// The first call also refreshes the resolution. IsRecording is set before the process
        /// starts, so a StatusChanged raised during the start already sees the flag true. Current
        /// settings are pushed every time, so edits made since construction apply.
        /// </summary>
        private void StartRecording()
        {
            ValidateCameraResolution();
            //check recording is already running , if then do nothing
            if (!IsRecording)
            {
                IsRecording = true;

                InitializeRecordingSummary();

                this._recordingProcess!.UpdateSettings(GetRecordingSettings(), this._displaySettings.PaletteSettings);
                this._recordingProcess.IsPaused = false;
                this._recordingProcess.StartLiveRecording();
                this._videoRecordingService.LiveRecording(true);
            }
        }

        /// <summary>
        /// Resets the visible counters. It restarts the timer only if it is stopped, which happens
        /// after an erase.
        /// </summary>
        private void InitializeRecordingSummary()
        {
            CurrentRecordingFileSize = 0;
            CurrentRecordingTimeInSeconds = 0;
            CurrentRecordingTime = DateTime.Now;
            if (_recordingTimer is not null && !_recordingTimer.Enabled)
            {
                _recordingTimer.Start();
            }
        }

        /// <summary>
        /// Clears IsRecording before stopping the process. The status handler then treats the
        /// resulting stop as user-requested and does not loop-restart. It is also safe to call when
        /// not recording, and after disposal the process call is skipped.
        /// </summary>
        private void StopRecording()
        {
            IsRecording = false;
            _recordingProcess?.StopLiveRecording();

            this._videoRecordingService.LiveRecording(false);
        }

        /// <summary>
        /// Deletes the last recording only after the user confirms in the message box.
        /// </summary>
        private void RecordingErase()
        {
            var radMessageBox = new RadMessageBox()
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                IsTopmost = true,
            };

            radMessageBox.DisplayDialog(StringResources.DeleteConfirm);
            if (radMessageBox.ConfirmOK)
            {
                DeleteCurrentRecordedFile();
            }
        }

        /// <summary>
        /// Stops the polling timer and zeroes the counters before deleting. The next StartRecording
        /// restarts the timer.
        /// </summary>
        private void DeleteCurrentRecordedFile()
        {
            _recordingTimer?.Stop();
            CurrentRecordingFileSize = 0;
            CurrentRecordingTimeInSeconds = 0;

            try
            {
                // File.Exists is false for a null path, so with no recording yet the delete is
                // skipped but the created flag is still cleared.
                if (File.Exists(_currentOpenFilePath))
                {
                    File.Delete(_currentOpenFilePath);
                }

                IsRecordingFileCreated = false;
            }
            catch (IOException)
            {
                RadMessageBox.Alert(StringResources.FileIsInUseError);
            }
        }

        /// <summary>
        /// Processing commands are enabled only when a recorded file exists and no recording is
        /// running.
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
        /// Clamps FrameRate into the range 1 to the camera's rate before the dialog opens. A
        /// FrameRate of 0, as before the first call, becomes the camera rate.
        /// </summary>
        private void ShowRecordingSettings()
        {
            if (_cameraBase is not null)
            {
                if (FrameRate < 1 || FrameRate > _cameraBase.GetFrameRate())
                {
                    FrameRate = _cameraBase.GetFrameRate();
                }
            }

            // do this validation each time before open recording setting window
            ValidateCameraResolution();

            // The dialog edits a copy built from the current settings. Changes apply only when
            // ShowNewDialog returns true, and the view model is disposed whether or not the dialog
            // was accepted.
            var recordingSettingVm = new RecordingSettingContentVM(_displaySettings.LiveImageSettings, FrameRate, _displaySettings.IsLooped, RecordingImageSize);
            var isSelected = RecordingSettingsDialog.ShowNewDialog(recordingSettingVm);
            if (isSelected == true)
            {
                UpdateRecordingSettings(recordingSettingVm);
            }

            recordingSettingVm?.Dispose();
        }

        /// <summary>
        /// The dialog's IsRecordingEnabled value becomes the loop flag. New settings reach the
        /// process at once, and InitRecordingTimer is safe to repeat because it detaches before
        /// attaching.
        /// </summary>
        private void UpdateRecordingSettings(RecordingSettingContentVM recordingSettingContentVM)
        {
            this._displaySettings.IsLooped = recordingSettingContentVM.IsRecordingEnabled;
            this._displaySettings.LiveImageSettings = recordingSettingContentVM.ReadAsSettings();
            this._recordingProcess?.UpdateSettings(GetRecordingSettings(), this._displaySettings.PaletteSettings);
            this.InitRecordingTimer();
            this.CalculateRecordingSummary();

            // Persists the serialized display settings under this view's ViewID. The next line
            // assigns the property to itself, which runs its setter again after the update.
            ru.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(ViewID, _displaySettings.AsString()));
            ru.DisplaySettings = ru.DisplaySettings;
        }

        /// <summary>
        /// Exceptions from publishing the play/pause event are logged and shown in the exception
        /// window instead of escaping the command.
        /// </summary>
        private void TogglePlayPause()
        {
            try
            {
                IsPlaying = !IsPlaying;
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while playing or pausing the video", ex, "TogglePlayPause");
                var vm = new ExceptionWindowViewModel(ex);
                this.ExceptionWindowDialog.ShowDialog(vm);
            }
        }


        /// <summary>
        /// If the remembered folder is missing, it falls back to the configured recording path and
        /// creates that folder.
        /// </summary>
        private void FrameSave()
        {
            if (!Directory.Exists(SaveFramePath))
            {
                SaveFramePath = ru.DataManagementSettings.RecordingPath;
                Helper.CreateDirectoryIfNotExist(SaveFramePath);
            }

            var saveFileDialog = new SaveFileDialog()
            {
                InitialDirectory = SaveFramePath,
                Filter = $"{StringResources.SaveFrame_PNGFilter}|*.png|{StringResources.SaveFrame_BitmapFilter}|*.bmp|{StringResources.SaveFrame_JPGFilter}|*.jpg|{StringResources.SaveFrame_CSVFilter}|*.csv|{StringResources.SaveFrame_IMGXFilter}|*.imgx",
                FileName = "CurrentFrame.png",
                DefaultExt = "png"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                var imageSaveFilePath = saveFileDialog.FileName;
                // The format comes from the chosen file name, not from the dialog's filter index.
                var imageFormat = Utility.GetFrameImageFormat(imageSaveFilePath);

                CaptureImage(imageSaveFilePath, imageFormat);
                // Remembers the folder for the next save. A null folder becomes an empty string,
                // which fails Directory.Exists and triggers the fallback next time.
                SaveFramePath = Path.GetDirectoryName(imageSaveFilePath) ?? string.Empty;
            }
        }

        /// <summary>
        /// The outer catch covers only the dialog and setup steps. Failures inside the background
        /// export tasks are reported through ReportExportError.
        /// </summary>
        private void VideoExport()
        {
            try
            {
                var saveFileDialog = new SaveFileDialog()
                {
                    FileName = "ImagerRecording",
                    DefaultExt = ".avi",
                    InitialDirectory = _lastFileSavePath,
                    Filter = $"{StringResources.VideoPlayback_MP4File}|*.mp4|{StringResources.VideoPlayback_AviFile}|*.avi|{StringResources.VideoPlayback_ErfxFile}|*.erfx"
                };
                if (saveFileDialog.ShowDialog() == true)
                {
                    // Builds _cameraSettings and the calibration labels here, before the
                    // background tasks read them.
                    InitializeFrameProcessPipeline();
                    _lastFileSavePath = Path.GetDirectoryName(saveFileDialog.FileName) ?? _lastFileSavePath;

                    // The progress window gets the same token source, so cancelling there reaches
                    // the running export.
                    var cancellationTokenSource = new CancellationTokenSource();
                    var progressReporter = new ProgressReporter();
                    var progressVm = new ProgressReportingWindowViewModel(progressReporter, cancellationTokenSource, false, true)
                    {
                        WindowTitle = StringResources.VideoPlayback_ExportVideo
                    };

                    // Save as AVI/mp4/erfx
                    switch (saveFileDialog.FilterIndex)
                    {
                        case 1:
                        case 2:
                            var videoFormat = saveFileDialog.FilterIndex == 1 ? Common.Enumerations.VideoFormat.Mp4 : Common.Enumerations.VideoFormat.Avi;

                            progressVm.ProgressTitle = saveFileDialog.FilterIndex == 1 ? StringResources.VideoPlayback_ExportMp4 : StringResources.VideoPlayback_ExportAvi;

                            // The export runs on a thread-pool task while the modal progress
                            // dialog below keeps the UI responsive.
                            Task.Run(() =>
                            {
                                try
                                {
                                    VideoControlExport.ExportToVideoFormat(saveFileDialog.FileName, progressReporter,
                                        videoFormat,
                                        this._displaySettings.PaletteSettings, this._cameraSettings,
                                        this._deviceConfiguration, this._currentOpenFilePath,
                                        cancellationTokenSource.Token, 0, 0);
                                }
                                catch (Exception ex) when (ex is not OperationCanceledException)
                                {
                                    ReportExportError(ex);
                                }
                            });
                            break;
                        case 3:
                            progressVm.ProgressTitle = StringResources.VideoPlayback_ExportErfx;
                            // ERFX export shows indeterminate progress and gets the progress view
                            // model itself rather than the progress reporter.
                            progressVm.IsIndeterminate = true;
                            progressVm.CanCancel = true;
                            Task.Run(() =>
                            {
                                try
                                {
                                    VideoControlExport.ExportErfx(progressVm, saveFileDialog.FileName, this._currentOpenFilePath, cancellationTokenSource.Token);
                                }
                                catch (Exception ex) when (ex is not OperationCanceledException)
                                {
                                    ReportExportError(ex);
                                }
                            });
                            break;
                    }

                    // Shown modally after the task is queued, so it returns only when the dialog
                    // closes.
                    ProgressWindowDialog.ShowNewDialog(progressVm);
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while exporting AVI", ex, "VideoExport");
                var vm = new ExceptionWindowViewModel(ex);
                this.ExceptionWindowDialog.ShowDialog(vm);
            }

        }

        /// <summary>
        /// Called from export tasks, so logging runs on the worker thread and the exception window
        /// is marshalled to the UI thread.
        /// </summary>
        private void ReportExportError(Exception ex)
        {
            ErrorLogService.Error(GetType(), "Error while exporting video", ex, "VideoExport");
            Application.Current.Dispatcher.Invoke(() =>
            {
                var vm = new ExceptionWindowViewModel(ex);
                this.ExceptionWindowDialog.ShowDialog(vm);
            });
        }

        /// <summary>
        /// Writes the current frame as IMGX to the reference image path configured for this
        /// device's calculated-image view. If that view does not exist, the user gets a message
        /// instead. Exceptions are only logged; no window is shown.
        /// </summary>
        private void SaveReferenceImage()
        {
            try
            {
                var view = ru.ViewSettings.Views.FirstOrDefault(item => item.ViewId ==
                    ViewConfiguration.GetSystemViewID(Common.Enumerations.DisplayView.CalculatedImage, this.DeviceName));

                if (view != null)
                {
                    var viewID = view.ViewId;
                    var config = DisplaySettings.CalculatedImageDisplayControlSettings.FromString(
                        ru.DisplaySettings.GetControlSetting(viewID).Value);
                    var referenceImagePath = config.CalculatedImageSettings.ReferenceImagePath;

                    var saveFolder = Path.GetDirectoryName(referenceImagePath);
                    // A null folder, for example a root or empty path, skips folder creation and
                    // goes straight to writing.
                    if (saveFolder != null)
                    {
                        if (!Directory.Exists(saveFolder))
                        {
                            Directory.CreateDirectory(saveFolder);
                        }
                    }
                    SaveIMGXFrame(referenceImagePath);
                    ru.DisplaySettings = ru.DisplaySettings;
                }
                else
                {
                    CreateRadMessageBox().DisplayDialog(this.DeviceName + " " + StringResources.Calculated_Image_View_Not_Exist);
                }

            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error Saving image", ex, "SaveReferenceImage");
            }
        }
        /// <summary>
        /// With the cancel button collapsed, these boxes offer only an acknowledgement.
        /// </summary>
        private static RadMessageBox CreateRadMessageBox()
        {
            return new RadMessageBox()
            {
                IsTopmost = true,
                CancelButtonVisibility = Visibility.Collapsed,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
        }

        /// <summary>
        /// Before the first frame there is nothing to save. CSV and IMGX paths without an extension
        /// get one appended. Every other format goes through the thermal image exporter.
        /// </summary>
        internal void CaptureImage(string imageSaveFilePath, FrameImageFormat imageFormat)
        {
            // Before the first frame there is nothing to save.
            if (_currentFrame is null)
                return;

            if (imageFormat == FrameImageFormat.CSV)
            {
                if (!Path.HasExtension(imageSaveFilePath))
                    imageSaveFilePath += ".csv";
                
                // SaveCSVFrame reads _cameraSettings and the calibration labels, which this call
                // refreshes first.
                InitializeFrameProcessPipeline();
                VideoControlExport.SaveCSVFrame(imageSaveFilePath, _currentFrame, this._cameraSettings, this._deviceConfiguration, this.CalibrationLabel1, this.CalibrationLabel2, _cameraBase.GetCameraType());

            }
            else if (imageFormat == FrameImageFormat.IMGX)
            {
                if (!Path.HasExtension(imageSaveFilePath))
                    imageSaveFilePath += ".imgx";

                SaveIMGXFrame(imageSaveFilePath);
            }
            else
            {
                // This scale is used when there is no plugin host or no thermal image layer.
                // Otherwise the layer's draw scale matches the saved image to what is on screen.
                var enlargeImageScale = 3.0f;

                var thermalImageLayer = PluginHost?.DisplayLayers?.GetLayer<ThermalImageLayer>();
                if (thermalImageLayer is not null)
                {
                    enlargeImageScale = thermalImageLayer.ScaleImageToDraw;
                }

                ExportThermalImage.SaveThermalImage(imageSaveFilePath, imageFormat, _currentFrame, 
                                                    this._displaySettings.PaletteSettings, 
                                                    this._deviceConfiguration, 
                                                    this._displaySettings.ImageRotation,
                                                    enlargeImageScale);
                
            }
        }

        /// <summary>
        /// Returns without writing if the camera or frame is missing. As a side effect, it
        /// refreshes CalibrationLabel1 and CalibrationLabel2 from the camera.
        /// </summary>
        private void SaveIMGXFrame(string imageSaveFilePath)
        {
            if (_cameraBase is null || _currentFrame is null)
                return;

            ValidateCameraResolution();
            CalibrationLabel1 = _cameraBase.GetCalibrationLabel(1);
            CalibrationLabel2 = _cameraBase.GetCalibrationLabel(2);

            // BaseUtcOffset is the zone's standard offset and does not include daylight saving.
            var timeZoneOffset = System.TimeZoneInfo.Local.BaseUtcOffset.ToTimeZoneOffSet();

            // Width and height are narrowed to ushort. The transmission factor is rounded to three
            // decimals and stored in thousandths, so 0.9567 becomes 0.957 and then 957.
            var headerData = new ImageFileHeader(this.ProductCode,
                                                _cameraBase.GetCameraType(),
                                                _currentFrame.MetaData.FrameDataType,
                                                (ushort)_videoWidth,
                                                (ushort)_videoHeight,
                                                (ushort)(Math.Round(_cameraBase.GetWindowTransmissionFactor(), 3) * 1000),
                                                this._displaySettings.LiveImageSettings.FrameRate,
                                                this.CalibrationLabel1,
                                                this.CalibrationLabel2,
                                                DateTime.Now.Ticks,
                                                _currentFrame.MetaData.OnCameraEmissivity,
                                                _currentFrame.MetaData.OnCameraBgMode,
                                                _currentFrame.MetaData.OnCameraBgTemperatureC,
                                                timeZoneOffset);
            try
            {
                using (var fileWriter = ImageFileFactory.OpenWrite(imageSaveFilePath, headerData))
                {
                    var deviceConfig = ru.DeviceSettings.GetDeviceConfiguration(DeviceName);

                    if (deviceConfig == null)
                        return;
                    // Records the id of the first dynamic ROI in the live configuration, or null
                    // if there is none.
                    string? dynamicRoiID = deviceConfig.RoiConfiguration.Rois.FirstOrDefault(roi => roi.IsDynamicRoi)?.Id;

                    // The XML round trip gives a separate configuration object, so removing the
                    // dynamic ROI below leaves the live configuration untouched.
                    var newConfig = DeviceConfiguration.FromXml(deviceConfig.AsXml());
                    var dynamicROI = newConfig.RoiConfiguration.Rois.FirstOrDefault(roi =>
                        roi.Id == dynamicRoiID);
                    if (dynamicROI != null)
                    {
                        newConfig.RoiConfiguration.RemoveRoi(dynamicROI);
                    }
                    fileWriter.MetaData = new ImageFileMetaData(newConfig, this._displaySettings.PaletteSettings,
                        new ApplicationMetaData());
                    fileWriter.WriteFrame(_currentFrame);
                }
            }
            catch (IOException)
            {
                RadMessageBox.Alert(StringResources.FileIsInUseError);
            }
        }

        public double FrameRate
        {
            get
            {
                return _frameRate;
            }
            set
            {
                _frameRate = value;
                RaisePropertyChanged(nameof(FrameRate));
            }
        }

        public string IconToolTip => StringResources.VideoControl_PlayControlsToolTip;

        /// <summary>
        /// Always stops after the configured recording time. Trigger source and pre/post times are
        /// copied only when triggering is enabled, with the cached time read as seconds.
        /// </summary>
        private VideoRecordingSettings GetRecordingSettings()
        {
            var recordingSettings = this._displaySettings.LiveImageSettings;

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
        /// Detaching before attaching keeps exactly one handler, however often this runs. It also
        /// restarts the timer after a settings change.
        /// </summary>
        private void InitRecordingTimer()
        {
            _recordingTimer.Elapsed -= RecordingTimer_Elapsed;
            _recordingTimer.Elapsed += RecordingTimer_Elapsed;
            _recordingTimer.AutoReset = true;
            _recordingTimer.Start();
        }

        /// <summary>
        /// System.Timers raises Elapsed on a thread-pool thread, so the summary properties change
        /// off the UI thread.
        /// </summary>
        private void RecordingTimer_Elapsed(object? sender, ElapsedEventArgs e) => this.CalculateRecordingTime();

        private void CalculateRecordingTime()
        {
            if (_recordingProcess is null)
                return;

            // File size is in whole MiB, with the multiplication done in long to avoid int
            // overflow. For example, 100 frames at 615,696 bytes plus 128 gives 61,569,728, which
            // divided by 1,048,576 truncates to 58.
            CurrentRecordingFileSize = (ulong)((long)_recordingProcess.CurrentFrame * _recordingImageSize + 128) / (1024 * 1024);
            CurrentRecordingTimeInSeconds = (int)_recordingProcess.RecordTime.TotalSeconds;
        }

        /// <summary>
        /// Caps the recording frame rate at FrameRate once FrameRate is positive. For example, 60
        /// becomes 30 when FrameRate is 30, and a FrameRate of 29.97 caps at 29 after the ushort
        /// cast. TotalRecordingTime is truncated to whole seconds.
        /// </summary>
        private void CalculateRecordingSummary()
        {

            if (FrameRate > 0)
            {
                if (_displaySettings.LiveImageSettings.FrameRate > (ushort)FrameRate)
                {
                    _displaySettings.LiveImageSettings.FrameRate = (ushort)FrameRate;
                }
            }

            TotalRecordingTime = (int)_displaySettings.LiveImageSettings.RecordingTime.TotalSeconds;
        }

        /// <summary>
        /// Builds a fresh CameraSettings that carries over the camera's frame integration, alarm,
        /// rate-of-change and lens-correction values, and refreshes the calibration labels. Without
        /// a camera, it uses default frame integration.
        /// </summary>
        private void InitializeFrameProcessPipeline()
        {
            if (_cameraBase is not null)
            {
                var originalCameraSetting = _cameraBase.CameraSettings;
                _cameraSettings = new CameraSettings(originalCameraSetting.FrameIntegration)
                {
                    FrameAlarmConfiguration = originalCameraSetting.FrameAlarmConfiguration,
                    AmbientAlarmConfiguration = originalCameraSetting.AmbientAlarmConfiguration,
                    FrameRocAlarmConfiguration = originalCameraSetting.FrameRocAlarmConfiguration,
                    FrameRocTimePeriod = originalCameraSetting.FrameRocTimePeriod,
                    FrameRocAlarmParameter = originalCameraSetting.FrameRocAlarmParameter,
                    LensCorrectionEnabled = originalCameraSetting.LensCorrectionEnabled
                };
                CalibrationLabel1 = _cameraBase!.GetCalibrationLabel(1);
                CalibrationLabel2 = _cameraBase!.GetCalibrationLabel(2);
            }
            else
            {
                this._cameraSettings = new CameraSettings(new FrameIntegration());
            }
        }

        /// <summary>
        /// Subscribers get the device name so they can react only to their own device. Export of
        /// analysis data is allowed only while paused.
        /// </summary>
        private void SetIsPlaying(bool isPlaying)
        {
            _eventAggregator.GetEvent<AnalysisControlPluginIconClickEvent>().Publish(new AnalysisControlPluginIconClickEventArgs
            {
                IsPlaying = isPlaying,
                CanExportAnalysisData = !isPlaying,
                Device = DeviceName
            });
        }

        /// <summary>
        /// Only the first call re-reads the resolution; later calls keep the cached size.
        /// </summary>
        private void ValidateCameraResolution()
        {
            if (_isResolutionInitialized is false)
            {
                SetRecordingImageSize();
                _isResolutionInitialized = true;
            }
        }

        /// <summary>
        /// Stopping the timer first means no tick polls the process during teardown. A repeat call
        /// skips the cleanup but still calls base.Dispose.
        /// </summary>
        public override void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                StopTimers();
                UnregisterEvents();
                _recordingProcess?.Dispose();
                _recordingProcess = null;
            }

            base.Dispose();
        }
    }
}

/*
 * Runs the bottom playback bar of a video display: it binds to a playback device found by name,
 * mirrors the device's state into bindable properties and turns user commands into device calls
 * and exports. At construction it tries to attach to the device at once; if that fails it waits
 * for the static DeviceService.DeviceRegistered event. Once attached, the device's frame position,
 * play state and file-loaded events are queued onto the WPF dispatcher. Those handlers write the
 * backing fields directly, while the CurrentFrame setter is the only path that pushes a frame
 * index to the device. The inclusive frame range in _erfxMinRange/_erfxMaxRange is shared by the
 * slicing dialog, the video export and the background ERFX slicer. Dispose unhooks the static
 * event and the device events.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Recording;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Enums;
using DalneTec.UI.Wpf.HelperClasses;
using DalneTec.UI.Wpf.Interfaces;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Services.Export;
using DalneTec.UI.Wpf.ViewModels;
using DalneTec.UI.Wpf.Views;
using DalneTec.UI.Wpf.VideoDisplay.Events;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using ServiceLocator = CommonServiceLocator.ServiceLocator;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    /// <summary>
    /// Its own content control is created in the constructor and uses this instance as its
    /// DataContext, so every public property and command here is a binding target of that view.
    /// </summary>
    internal sealed class PlaybackControlPlugin : VideoDisplayPluginWithContent
    {
        /// <summary>
        /// Stays null until TryAttachToDevice succeeds, and DetachFromDevice sets it back to null.
        /// Every command handler checks it first, and LoadFileCommand's can-execute depends on it
        /// alone.
        /// </summary>
        private IPlaybackDevice? _playbackDevice;
        /// <summary>
        /// Taken from the service locator and used only to look up the target device by name in
        /// TryAttachToDevice.
        /// </summary>
        private readonly DeviceService _deviceService;
        private readonly VideoDisplayControlSettingsBase _displaySettings;

        /// <summary>
        /// Set by the FilePath setter, and also written directly by OnDeviceFileLoadedChanged.
        /// IsSingleFrame reads its extension, and the CSV, IMGX and ERFX exports reopen the
        /// recording from this path.
        /// </summary>
        private string? _filePath;
        /// <summary>
        /// Written through CurrentFrame by user actions, which also seeks the device. The device
        /// event handlers write it directly, so a device-reported position is not sent back to the
        /// device.
        /// </summary>
        private int _currentFrame;
        /// <summary>
        /// Changed only through TotalFrames, because that setter also moves the end of the slice
        /// range.
        /// </summary>
        private int _totalFrames;
        private bool _isPlaying;
        private bool _isLooping;
        private bool _disposed;

        /// <summary>
        /// Set from the constructor's deviceName, or from viewId when the name is blank.
        /// OnDeviceRegistered compares it with registered device names, ignoring case.
        /// </summary>
        private string? _targetDeviceName;
        /// <summary>
        /// Folder of the last saved export. The frame export dialog and the video export dialog
        /// both start in it, and fall back to My Documents while it is null.
        /// </summary>
        private string? _lastFileSavePath;
        /// <summary>
        /// Folder that the recording browser was last showing. It is stored even when the browser
        /// was cancelled, and the next browser opens there.
        /// </summary>
        private string? _lastFilePath;

        /// <summary>
        /// Each controller is attached to one of the step buttons in the constructor and is
        /// disposed and cleared in Dispose.
        /// </summary>
        private FrameStepController? _nextFrameStepController;
        private FrameStepController? _prevFrameStepController;

        /// <summary>
        /// Start and end of the inclusive frame range that is exported. For example, the values 10
        /// and 19 give ten frames. The range setters keep min ≤ max, but several methods write
        /// these fields directly.
        /// </summary>
        private int _erfxMinRange;
        private int _erfxMaxRange;
        private bool _isErfxSlicingEnabled;
        private readonly SettingsBase _settings;

        /// <summary>
        /// True only while ResetSliceRange raises its notifications. While it is set, the range
        /// setters store the value without seeking the device.
        /// </summary>
        private bool _isInitializingSliceRange;
        private readonly IEventAggregator _eventAggregator;
        private readonly string? _deviceName;

        /// <summary>
        /// Reset when the device reports a newly loaded file and set by the first OnNewFrame after
        /// that. CanPlay requires it, so Play stays disabled until a frame has been shown.
        /// </summary>
        private bool _isFirstFrameLoaded;
        /// <summary>
        /// Default used until AttachToDevice replaces it with the device's own speed.
        /// </summary>
        private double _playbackSpeed = 1.0;
        public override bool IsIconEnabled { get; set; } = true;
        /// <summary>
        /// Starts checked. The IsIconChecked setter forces it to false while the ROI panel is
        /// shown.
        /// </summary>
        private bool _isIconChecked = true;


        /// <summary>
        /// Discovery is the last step because a successful attach calls RefreshCommands, which
        /// casts every command property. If the commands did not exist yet, that call would throw
        /// inside TryAttachToDevice, and the attach would be logged as failed.
        /// </summary>
        public PlaybackControlPlugin(VideoDisplayControlSettingsBase displaySettings, string viewId, string deviceName, SettingsBase settings, IEventAggregator eventAggregator)
        {
            _displaySettings = displaySettings;
            _deviceName = deviceName;
            _deviceService = ServiceLocator.Current.GetInstance<DeviceService>();
            _settings = settings;
            _eventAggregator = eventAggregator;



            var content = new PlaybackControlPluginContent();
            PluginContent = content;
            content.DataContext = this;


            // The step buttons are wired through controllers that call the same handlers as
            // NextFrameCommand and PreviousFrameCommand, so both paths step the device the same
            // way.
            _nextFrameStepController = new FrameStepController(OnNextFrame);
            _nextFrameStepController.AttachButton(content.PlaybackNextButton);

            _prevFrameStepController = new FrameStepController(OnPreviousFrame);
            _prevFrameStepController.AttachButton(content.PlaybackPreviousButton);

            // Prism DelegateCommand re-evaluates these predicates only when RaiseCanExecuteChanged
            // is called. RefreshCommands does that after every state change that affects them.
            LoadFileCommand = new DelegateCommand(OnLoadFile, () => _playbackDevice != null);
            FirstFrameCommand = new DelegateCommand(OnFirstFrame, CanSeekFrames);
            PreviousFrameCommand = new DelegateCommand(OnPreviousFrame, CanSeekFrames);
            NextFrameCommand = new DelegateCommand(OnNextFrame, CanSeekFrames);
            LastFrameCommand = new DelegateCommand(OnLastFrame, CanSeekFrames);
            PlayCommand = new DelegateCommand(OnPlay, CanPlay);
            PauseCommand = new DelegateCommand(OnPause, CanPause);
            ToggleLoopCommand = new DelegateCommand(OnToggleLoop, () => IsFileLoaded);
            ExportFrameCommand = new DelegateCommand(OnExportFrame, () => IsFileLoaded);
            // These two commands have no can-execute predicate, so they stay enabled even with no
            // device or no file.
            PlaybackSettingsCommand = new DelegateCommand(ShowPlaybackSettings);
            PlaybackPauseCommand = new DelegateCommand(PlaybackPause);
            // The default file name is built when the command runs, from the range at that moment.
            // For example, a range of 5 to 20 gives "PartialFrames_5-20".
            ErfxSlicingCommand = new DelegateCommand(() => SavePartialErfx($"PartialFrames_{_erfxMinRange}-{_erfxMaxRange}"), () => IsFileLoaded);
            ExportVideoCommand = new DelegateCommand(OnExportVideo, () => IsFileLoaded);



            StartDeviceDiscovery(viewId, _deviceName);
        }


        /// <summary>
        /// Gets/Sets the min range of frames to export from the ERFX file.
        /// </summary>
        public int ErfxMinRange
        {
            // A value above the current maximum is ignored and raises no notification. For
            // example, with a maximum of 99, setting 120 leaves the minimum unchanged. An accepted
            // value also seeks the device to that frame while slicing is on, so the user sees the
            // new boundary frame.
            get => _erfxMinRange;
            set
            {
                if (value <= _erfxMaxRange)
                {
                    _erfxMinRange = value;
                    RaisePropertyChanged(nameof(ErfxMinRange));
                    if (_isErfxSlicingEnabled && !_isInitializingSliceRange)
                        CurrentFrame = value;
                }
            }
        }

        /// <summary>
        /// Gets/Sets the max range of frames to export from the ERFX file.
        /// </summary>
        public int ErfxMaxRange
        {
            get => _erfxMaxRange;
            set
            {
                // Mirror of ErfxMinRange: a value below the current minimum is ignored. An
                // accepted value seeks to the new end frame while slicing is on and no reset is in
                // progress.
                if (value >= _erfxMinRange)
                {
                    _erfxMaxRange = value;
                    RaisePropertyChanged(nameof(ErfxMaxRange));
                    if (_isErfxSlicingEnabled && !_isInitializingSliceRange)
                        CurrentFrame = value;
                }
            }
        }

        /// <summary>
        /// Gets/Sets to indicate whether the ERFX is sliced or not.
        /// </summary>
        public bool IsErfxSlicingEnabled
        {
            get => _isErfxSlicingEnabled;
            set
            {
                // Turning slicing on always resets the range to the whole file, even if slicing
                // was already on. Turning it off leaves the range fields as they were.
                _isErfxSlicingEnabled = value;

                if (_isErfxSlicingEnabled)
                {
                    ResetSliceRange();
                }

                RaisePropertyChanged(nameof(IsErfxSlicingEnabled));
            }
        }

        /// <summary>
        /// Writes the fields directly instead of using the setters. The setters' min/max checks
        /// could reject one of the two values depending on the order of the assignments, and they
        /// would also seek the device. With 250 frames, the range becomes 0..249. With no frames,
        /// it becomes 0..0.
        /// </summary>
        private void ResetSliceRange()
        {
            _isInitializingSliceRange = true;

            _erfxMinRange = 0;
            _erfxMaxRange = Math.Max(0, _totalFrames - 1);

            RaisePropertyChanged(nameof(ErfxMinRange));
            RaisePropertyChanged(nameof(ErfxMaxRange));

            _isInitializingSliceRange = false;
        }
        /// <summary>
        /// The plugin's content is placed at the bottom of the video display.
        /// </summary>
        public override PluginContentLocation ContentLocation => PluginContentLocation.Bottom;

        public override string IconToolTip => "Playback Controls";

        public override bool IsIconVisible { get; set; }

        public override bool IsIconChecked
        {
            get => _isIconChecked;
            set
            {
                // While the ROI panel is shown, any request to check the icon becomes false.
                // Checking it then has no effect, and unchecking it still works.
                value = value && !_displaySettings.ShowRoiPanel;

                if (_isIconChecked == value) return;

                _isIconChecked = value;
                RaisePropertyChanged(nameof(IsIconChecked));
            }
        }

        public override IVideoDisplayPluginHost? PluginHost { get; set; }

        /// <summary>
        /// File path to the current loaded file (should be identical to device.CurrentFilePath)
        /// </summary>
        public string? FilePath
        {
            // FileInfoText is derived from the path, so it is notified together with FilePath.
            get => _filePath;
            set
            {
                _filePath = value;
                RaisePropertyChanged(nameof(FilePath));
                RaisePropertyChanged(nameof(FileInfoText));
            }
        }

        /// <summary>
        /// Formatted string showing file info.
        /// Example: (FileName.erfx FrameSource_Dimension)
        /// </summary>
        public string FileInfoText
        {
            get
            {
                // Empty while there is no device or no loaded file. Otherwise it shows the file
                // name and the device's image size, for example "(run1.erfx 640 x 480)".
                if (_playbackDevice is null || !_playbackDevice.IsFileLoaded) return string.Empty;

                string fileName = Path.GetFileName(_filePath) ?? string.Empty;
                string dimensions = $"{_playbackDevice.ImageWidth} x {_playbackDevice.ImageHeight}";

                return $"({fileName} {dimensions})";
            }
        }

        /// <summary>
        /// Current frame index.
        /// This is the source of truth for frame position - the device is updated to match this value.
        /// </summary>
        public int CurrentFrame
        {
            get => _currentFrame;
            set
            {
                // The value is stored first, then sent to the device only when the device's index
                // differs, which avoids a redundant seek. FramePosition and CurrentTime are
                // computed from this value, so they are notified with it.
                _currentFrame = value;
                if (_playbackDevice is not null && _playbackDevice.CurrentFrameIndex != value)
                {
                    _playbackDevice.CurrentFrameIndex = value;
                }
                RaisePropertyChanged(nameof(CurrentFrame));
                RaisePropertyChanged(nameof(FramePosition));
                RaisePropertyChanged(nameof(CurrentTime));
            }
        }

        /// <summary>
        /// Total frame count for the file currently playing.
        /// Kept independent of CurrentFrame position to avoid circular dependencies.
        /// </summary>
        public int TotalFrames
        {
            get => _totalFrames;
            set
            {
                // An unchanged count returns early and leaves the slice range untouched. A new
                // count moves the range end to count − 1, or 0 when there are no frames. The start
                // of the range is not touched; for example, a new count of 500 sets the end to
                // 499.
                if (_totalFrames == value)
                {
                    return;
                }
                _totalFrames = value;
                _erfxMaxRange = Math.Max(0, value - 1);
                // Notify UI that computed properties have changed
                RaisePropertyChanged(nameof(ErfxMaxRange));
                RaisePropertyChanged(nameof(TotalFrames));
                RaisePropertyChanged(nameof(FramePosition));
                RaisePropertyChanged(nameof(TotalTime));
            }
        }

        /// <summary>
        /// Formatted string combining CurrentFrame and TotalFrames for display.
        /// </summary>
        public string FramePosition => $"{CurrentFrame} / {TotalFrames}";

        /// <summary>
        /// Has no equality check and forwards every value to the attached device. A value set
        /// before attaching is only stored, and AttachToDevice then overwrites it with the device's
        /// speed.
        /// </summary>
        public double PlaybackSpeed
        {
            get => _playbackSpeed;
            set
            {
                _playbackSpeed = value;
                if (_playbackDevice is not null)
                {
                    _playbackDevice.PlaybackSpeed = value;
                }
                RaisePropertyChanged(nameof(PlaybackSpeed));
            }
        }

        /// <summary>
        /// Indicates whether playback is currently in progress.
        /// </summary>
        public bool IsPlaying
        {
            get => _isPlaying;
            set
            {
                // The equality guard keeps repeated assignments from republishing the play-state
                // event. A real change refreshes the button visibility and command states, then
                // publishes the new state through SetIsPlaying.
                if (_isPlaying == value)
                {
                    return;
                }
                _isPlaying = value;
                RaisePropertyChanged(nameof(IsPlaying));
                RefreshPlaybackUI();
                RefreshCommands();

                SetIsPlaying();
            }
        }

        /// <summary>
        /// Publishes the play state, whether analysis data can be exported (a file is loaded and
        /// nothing is playing) and this plugin's device name. It is called after every play-state
        /// change, file-loaded event and successful file load.
        /// </summary>
        private void SetIsPlaying()
        {
            var args = new AnalysisControlPluginIconClickEventArgs()
            {
                IsPlaying = _isPlaying,
                CanExportAnalysisData = IsFileLoaded && !_isPlaying,
                Device = _deviceName

            };
            // Other subscribers of the event aggregator receive this; the plugin does not read it
            // back.
            _eventAggregator.GetEvent<AnalysisControlPluginIconClickEvent>().Publish(args);
        }

        /// <summary>
        /// Indicates whether the play button should be visible.
        /// Visible for multi-frame files while not playing.
        /// </summary>
        public bool IsPlayButtonVisible => IsMultiFrame && !_isPlaying;

        /// <summary>
        /// Indicates whether the pause button should be visible.
        /// Visible for multi-frame files while playing.
        /// </summary>
        public bool IsPauseButtonVisible => IsMultiFrame && _isPlaying;

        /// <summary>
        /// Indicates whether playback should loop to start after reaching the end.
        /// </summary>
        public bool IsLooping
        {
            // Has no equality guard. Each assignment is forwarded to the device when one is
            // attached.
            get => _isLooping;
            set
            {
                _isLooping = value;
                if (_playbackDevice is not null)
                {
                    _playbackDevice.IsLooping = value;
                }
                RaisePropertyChanged(nameof(IsLooping));
            }
        }

        /// <summary>
        /// Whether the current playback device has a file loaded.
        /// </summary>
        public bool IsFileLoaded => _playbackDevice is not null && _playbackDevice.IsFileLoaded;

        /// <summary>
        /// Gets whether the currently loaded file is a single-frame playback file (.imgx).
        /// </summary>
        public bool IsSingleFrame => IsFileLoaded
                                     && ".imgx".Equals(Path.GetExtension(_filePath), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Gets whether the currently loaded file is multi-frame.
        /// </summary>
        public bool IsMultiFrame => !IsSingleFrame;


        /// <summary>
        /// Seeking is disabled while playing. RefreshPlaybackUI notifies this property together
        /// with the play/pause visibility.
        /// </summary>
        public bool IsPlaybackSeekingEnabled => IsFileLoaded && !IsPlaying;

        /// <summary>
        /// Formatted time string for the current frame position.
        /// </summary>
        public string CurrentTime
        {
            get
            {
                // Shows a fixed placeholder when nothing is loaded. Otherwise it asks the device
                // for the current playback offset and formats it with FormatDisplayTime, which may
                // turn it into a wall-clock time.
                if (_playbackDevice is null || !IsFileLoaded)
                {
                    return "00:00:00";
                }
                return FormatDisplayTime(_playbackDevice.GetCurrentPlaybackTime());
            }
        }

        /// <summary>
        /// Formatted string showing total playback time.
        /// Based on the estimated duration of the full file.
        /// </summary>
        public string TotalTime
        {
            get
            {
                if (_playbackDevice is null || !IsFileLoaded)
                {
                    return "00:00:00";
                }
                // Uses the device's estimated duration for the whole file, formatted the same way
                // as CurrentTime.
                return FormatDisplayTime(_playbackDevice.GetEstimatedDuration());
            }
        }

        /// <summary>
        /// Each command is created once in the constructor as a DelegateCommand. RefreshCommands
        /// depends on that when it casts them.
        /// </summary>
        public ICommand LoadFileCommand { get; }
        public ICommand FirstFrameCommand { get; }
        public ICommand PreviousFrameCommand { get; }
        public ICommand NextFrameCommand { get; }
        public ICommand LastFrameCommand { get; }
        public ICommand PlayCommand { get; }
        public ICommand PauseCommand { get; }
        public ICommand ToggleLoopCommand { get; }
        public ICommand ExportFrameCommand { get; }
        /// <summary>
        /// Although it has a private setter, it is assigned only in the constructor.
        /// </summary>
        public ICommand PlaybackSettingsCommand { get; private set; }
        public ICommand PlaybackPauseCommand { get; }
        public ICommand ErfxSlicingCommand { get; }
        public ICommand ExportVideoCommand { get; }


        /// <summary>
        /// A non-blank device name takes priority over the view id. If both are blank, the method
        /// returns and the plugin stays detached for its whole lifetime.
        /// </summary>
        private void StartDeviceDiscovery(string viewId, string deviceName)
        {
            if (!string.IsNullOrWhiteSpace(deviceName))
            {
                _targetDeviceName = deviceName;
            }
            else if (!string.IsNullOrWhiteSpace(viewId))
            {
                _targetDeviceName = viewId;
            }
            else
            {
                return;
            }

            // If the device is already registered, the plugin attaches at once and never
            // subscribes to the registration event.
            if (TryAttachToDevice())
            {
                return;
            }

            // The event is static, so the plugin stays subscribed until OnDeviceRegistered
            // attaches successfully or Dispose removes the handler.
            DeviceService.DeviceRegistered += OnDeviceRegistered;
        }

        private void OnDeviceRegistered(object? sender, DeviceRegisteredEventArgs e)
        {
            // Registrations of other devices are ignored; the name comparison ignores case.
            if (!string.Equals(e.DeviceName, _targetDeviceName, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // The attach is queued onto the UI thread because it updates bound properties. The
            // handler is removed only when the attach succeeds, so a later registration under the
            // same name can retry. If there is no Application or Dispatcher, nothing is queued.
            Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
            {
                if (TryAttachToDevice())
                {
                    DeviceService.DeviceRegistered -= OnDeviceRegistered;
                }
            }));
        }


        /// <summary>
        /// When slicing is off, the range is widened to the whole file for this export only. For
        /// example, with a range of 10..20 and 300 frames, the export uses 0..299. The finally
        /// block then restores 10..20 and renews the bindings.
        /// </summary>
        private void OnExportVideo()
        {
            if (!IsFileLoaded) return;

            int originalMinRange = _erfxMinRange;
            int originalMaxRange = _erfxMaxRange;

            try
            {
                if (IsErfxSlicingEnabled == false)
                {
                    _erfxMinRange = 0;
                    _erfxMaxRange = Math.Max(0, _totalFrames - 1);
                }
                // Uses the same save dialog and export paths as the slicing command, with its own
                // default file name.
                SavePartialErfx("ImagerRecording");
            }
            finally
            {
                // Runs once SavePartialErfx has returned or thrown.
                _erfxMinRange = originalMinRange;
                _erfxMaxRange = originalMaxRange;

                RaisePropertyChanged(nameof(ErfxMinRange));
                RaisePropertyChanged(nameof(ErfxMaxRange));
            }
        }
    
        /// <summary>
        /// Applies the ROIs and palette stored in the loaded recording, each only when its LoadFile
        /// flag in the playback settings is set. When the host is a VideoDisplayControlVM, the host
        /// applies them to its active pipeline. Otherwise the palette values and ROIs are copied
        /// into this display's settings.
        /// </summary>
        private void ApplyFileLoadSettingsFromMetadata()
        {
            if (_playbackDevice is null || !_playbackDevice.IsFileLoaded) return;

            try
            {
                var metadata = _playbackDevice.CurrentMetaData;
                if (metadata is null) return;

                var playbackSettings = _displaySettings.PlaybackSettings;
                var metadataRoiConfig = metadata.DeviceConfiguration?.RoiConfiguration;
                var deviceRoiConfig = _playbackDevice.DeviceConfiguration?.RoiConfiguration;

                // ROIs are imported into the device's ROI configuration only when the flag is set,
                // both configurations exist and they are different objects. Importing a
                // configuration into itself is skipped.
                if (playbackSettings.LoadFileRoiSettings && metadataRoiConfig is not null && deviceRoiConfig is not null && !ReferenceEquals(deviceRoiConfig, metadataRoiConfig))
                {
                    deviceRoiConfig.ImportRois(metadataRoiConfig, _playbackDevice.DeviceConfiguration?.DeviceName);
                }

                if (PluginHost is VideoDisplayControlVM host)
                {
                    // True when the file's ROIs are wanted and the display's ROI configuration is
                    // a different object from the device's. The host receives this flag to decide
                    // how to handle the ROIs.
                    var hasDistinctConfig = playbackSettings.LoadFileRoiSettings
                         && !ReferenceEquals(_displaySettings.RoiConfiguration, deviceRoiConfig);

                    host.ApplyPlaybackMetadataToActivePipeline(
                        metadata.PaletteSettings,
                        metadataRoiConfig,
                        playbackSettings.LoadFilePaletteSettings,
                        hasDistinctConfig,
                        _playbackDevice.DeviceConfiguration?.DeviceName ?? _targetDeviceName);
                }
                else
                {
                    // Copies the seven palette values one by one onto the existing PaletteSettings
                    // object; the object itself is not replaced.
                    if (playbackSettings.LoadFilePaletteSettings && metadata.PaletteSettings is not null)
                    {
                        _displaySettings.PaletteSettings.PaletteState = metadata.PaletteSettings.PaletteState;
                        _displaySettings.PaletteSettings.PaletteRangeMinC = metadata.PaletteSettings.PaletteRangeMinC;
                        _displaySettings.PaletteSettings.PaletteRangeMaxC = metadata.PaletteSettings.PaletteRangeMaxC;
                        _displaySettings.PaletteSettings.SelectedPalette = metadata.PaletteSettings.SelectedPalette;
                        _displaySettings.PaletteSettings.IsPaletteInverted = metadata.PaletteSettings.IsPaletteInverted;
                        _displaySettings.PaletteSettings.SplitTopLevel = metadata.PaletteSettings.SplitTopLevel;
                        _displaySettings.PaletteSettings.SplitMidLevel = metadata.PaletteSettings.SplitMidLevel;
                    }
                    if (playbackSettings.LoadFileRoiSettings)
                    {
                        // The ROIs are imported under the target device name, and only when the
                        // recording actually carries an ROI configuration.
                        if (metadata.DeviceConfiguration?.RoiConfiguration is not null)
                            _displaySettings.RoiConfiguration.ImportRois(metadata.DeviceConfiguration.RoiConfiguration, _targetDeviceName);
                    }

                }

            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so OnDeviceFileLoadedChanged still goes on
                // to apply the playback settings and refresh the UI.
                ErrorLogService.Error(GetType(), "Failed to apply playback file metadata settings", ex, nameof(ApplyFileLoadSettingsFromMetadata));
            }
        }

        /// <summary>
        /// Tries to locate and attach to a playback capable device.
        /// </summary>
        private bool TryAttachToDevice()
        {
            try
            {
                // A missing device is logged and returns false. StartDeviceDiscovery then keeps
                // waiting for the device to register.
                var device = _deviceService.GetDevice(_targetDeviceName);

                if (device is null)
                {
                    ErrorLogService.Error(GetType(), $"PlaybackControlPlugin: Device '{_targetDeviceName}' was not found.", nameof(TryAttachToDevice));
                    return false;
                }

                // Only a device that implements IPlaybackDevice is attached.
                if (device is IPlaybackDevice playbackDevice)

                {
                    AttachToDevice(playbackDevice);
                    return true;
                }
                else
                {
                    // The type name and assembly go into the log so the wrong device type can be
                    // identified; the method then reports failure.
                    var assemblyName = device.GetType().Assembly.FullName ?? device.GetType().Assembly.GetName().Name ?? "unknown";

                    ErrorLogService.Error(GetType(), $"PlaybackControlPlugin: Device '{_targetDeviceName}' found but does not implement IPlaybackDevice (Type: {device.GetType().FullName}, Assembly: {assemblyName})", nameof(TryAttachToDevice));
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by AttachToDevice, is logged and leads to
                // the false at the end.
                ErrorLogService.Error(GetType(), $"PlaybackControlPlugin: Exception while trying to attach to device '{_targetDeviceName}'", ex, nameof(TryAttachToDevice));
            }

            return false;
        }

        /// <summary>
        /// Opens a file dialog and requests the device to load the selected recording.
        /// </summary>
        private void OnLoadFile()
        {
            // The command's can-execute already requires a device, so this guard only matters when
            // the method is called another way.
            if (_playbackDevice is null)
            {
                ErrorLogService.Error(GetType(), "No playback device available.", nameof(OnLoadFile));
                return;
            }

            // The browser starts in the folder it showed last time, or in the configured recording
            // path on first use.
            var vm = new RecordingFileBrowserViewModel((_lastFilePath ?? _settings.DataManagementSettings.RecordingPath));

            try
            {
                var view = new RecordingFileBrowserView(vm)
                {
                    Owner = Application.Current?.MainWindow
                };


                // The view is disposed as soon as the dialog has closed and its result has been
                // read.
                using (view)
                {
                    bool? result = view.ShowDialog();
                    // A cancelled dialog, or one with no selected path, returns without touching
                    // the current file or playback.
                    if (result != true)
                    {
                        return;
                    }

                    string? selectedPath = vm.SelectedFilePath;
                    if (string.IsNullOrWhiteSpace(selectedPath))
                    {
                        return;
                    }

                    // Playback is paused before the device loads the new file. This also clears
                    // IsPlaying, which publishes the stopped state.
                    if (IsPlaying)
                    {
                        _playbackDevice.Pause();
                        IsPlaying = false;
                    }

                    // A failed load is only logged, and the plugin's state is left as it was
                    // before.
                    if (!_playbackDevice.LoadFile(selectedPath))
                    {
                        ErrorLogService.Error(GetType(), $"Failed to load file '{selectedPath}'.", nameof(OnLoadFile));
                        return;
                    }

                    // Resets playback state right away. The device's FileLoadedChanged handler
                    // later runs on the dispatcher and resets the same values again. Setting
                    // CurrentFrame to 0 also seeks the device if its index differs.
                    IsPlaying = false;
                    FilePath = selectedPath;
                    CurrentFrame = 0;
                    TotalFrames = _playbackDevice.TotalFrameCount;
                    RefreshCommands();
                    SetIsPlaying();
                }
            }
            finally
            {
                // Runs on every exit path, including cancel, so the next browser opens in the
                // folder the user last looked at.
                _lastFilePath = vm.RecordingFolder;
            }
        }

        /// <summary>
        /// Requests the playback device to start playback. Loops back to start if already at the end.
        /// </summary>
        private void OnPlay()
        {
            // IsPlaying is not set here. It changes when the device raises PlaybackStateChanged.
            if (_playbackDevice is null || !IsFileLoaded)
            {
                return;
            }

            // If we're at the last frame, go back to the start
            if (_playbackDevice.TotalFrameCount > 0 &&
                _playbackDevice.CurrentFrameIndex >= _playbackDevice.TotalFrameCount - 1)
            {
                _playbackDevice.GoToStart();
            }

            _playbackDevice.Play();
        }

        /// <summary>
        /// Determines whether playback can start based on the presence of a file and the current state.
        /// </summary>
        private bool CanPlay()
        {
            // The first-frame condition keeps Play disabled between a file load and the first
            // frame being displayed.
            return IsFileLoaded && IsFirstFrameLoaded && !IsPlaying;
        }

        /// <summary>
        /// Requests the playback device to pause.
        /// </summary>
        private void OnPause()
        {
            // Like Play, the paused state reaches the UI through the device's state event.
            _playbackDevice?.Pause();
        }

        /// <summary>
        /// Determines whether playback can pause based on the presence of a file and the current state.
        /// </summary>
        private bool CanPause()
        {
            return IsFileLoaded && IsPlaying;
        }

        /// <summary>
        /// Jumps to the first frame.
        /// </summary>
        private void OnFirstFrame()
        {
            // Each seek command only calls the device. The new index comes back through
            // FramePositionChanged, which updates CurrentFrame.
            _playbackDevice?.GoToStart();
        }

        /// <summary>
        /// Steps to the previous frame.
        /// </summary>
        private void OnPreviousFrame()
        {
            _playbackDevice?.StepBackward();
        }

        /// <summary>
        /// Steps to the next frame.
        /// </summary>
        private void OnNextFrame()
        {
            _playbackDevice?.StepForward();
        }

        /// <summary>
        /// Jumps to the last frame.
        /// </summary>
        private void OnLastFrame()
        {
            _playbackDevice?.GoToEnd();
        }

        /// <summary>
        /// Determines whether frame seeking is allowed.
        /// </summary>
        private bool CanSeekFrames()
        {
            // This does not look at IsPlaying. Seeking controls that must be disabled during
            // playback bind to IsPlaybackSeekingEnabled instead.
            return IsFileLoaded;
        }

        /// <summary>
        /// Toggles the IsLooping setting.
        /// </summary>
        private void OnToggleLoop()
        {
            IsLooping = !IsLooping;
        }

        /// <summary>
        /// Exports the current frame by opening a save dialog and handing the actual
        /// encoding off to the frame export service.
        /// </summary>
        private void OnExportFrame()
        {
            // Takes the device's current frame and exports it in the format picked by the file
            // name in the save dialog. Errors, including a missing source file, are logged and end
            // the export.
            if (_playbackDevice is null || !IsFileLoaded) return;

            try
            {
                var currentFrame = _playbackDevice.GetCurrentFrame();

                // A frame without temperature values is not exported.
                if (currentFrame?.FrameData?.DeciKValues is null)
                {
                    ErrorLogService.Error(GetType(), "No frame data available to export.", nameof(OnExportFrame));
                    return;
                }

                SaveFileDialog dlg = new()
                {
                    Title = StringResources.ExportFrame,
                    InitialDirectory = _lastFileSavePath ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    Filter = $"{StringResources.SaveFrame_PNGFilter}|*.png|" +
                                           $"{StringResources.SaveFrame_BitmapFilter}|*.bmp|" +
                                           $"{StringResources.SaveFrame_JPGFilter}|*.jpg|" +
                                           $"{StringResources.SaveFrame_CSVFilter}|*.csv|" +
                                           $"{StringResources.SaveFrame_IMGXFilter}|*.imgx",
                    FileName = "CurrentFrame.png",
                    DefaultExt = "png"
                };

                if (dlg.ShowDialog() != true) return;

                var fileName = dlg.FileName;
                // The chosen folder is remembered for the next frame or video export.
                _lastFileSavePath = Path.GetDirectoryName(fileName);

                // The export format is derived from the chosen file name, not from the filter
                // index.
                var format = Utility.GetFrameImageFormat(fileName);

                switch (format)
                {
                    case FrameImageFormat.JPEG:
                    case FrameImageFormat.PNG:
                    case FrameImageFormat.BMP:
                        PlaybackFrameExportService.SaveFrameAsImage(fileName, format, currentFrame, _displaySettings.PaletteSettings, _playbackDevice.DeviceConfiguration);
                        break;
                    case FrameImageFormat.CSV:
                        SaveCsvFrame(fileName, currentFrame);
                        break;
                    case FrameImageFormat.IMGX:
                        SaveImgxFrame(fileName, currentFrame);
                        break;
                    // Any format not listed above is saved as PNG under the chosen file name.
                    default:
                        PlaybackFrameExportService.SaveFrameAsImage(fileName, FrameImageFormat.PNG, currentFrame, _displaySettings.PaletteSettings, _playbackDevice.DeviceConfiguration);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error exporting frame", ex, nameof(OnExportFrame));
            }
        }

        /// <summary>
        /// Delegates CSV export to the frame export service while handling plugin-specific concerns
        /// such as filename normalization.
        /// </summary>
        private void SaveCsvFrame(string fileName, ImageFrame frame)
        {
            // Returns without exporting when there is no device configuration. A missing source
            // recording throws, and OnExportFrame catches and logs that. A name without an
            // extension gets ".csv" added.
            if (_playbackDevice is null || _playbackDevice.DeviceConfiguration is null) return;
            if (string.IsNullOrWhiteSpace(_filePath) || !File.Exists(_filePath))
                throw new FileNotFoundException("Source playback file not found.", _filePath);
            if (!Path.HasExtension(fileName)) fileName += ".csv";

            // The source recording is reopened only to read the calibration labels and camera type
            // from its header. The using declaration closes it when the method returns.
            using var imageFile = ImageFileFactory.OpenRead(_filePath);
            // The CSV receives the device's current frame integration settings, wrapped in a
            // CameraSettings object.
            var frameIntegrationSettings = new CameraSettings(_playbackDevice.GetFrameIntegrationSettings());
            PlaybackFrameExportService.SaveFrameAsCsv(
                fileName,
                frame,
                frameIntegrationSettings,
                _playbackDevice.DeviceConfiguration,
                imageFile.Header.CalLabel1,
                imageFile.Header.CalLabel2,
                imageFile.Header.CameraType);
        }

        /// <summary>
        /// Delegates single-frame IMGX export to the frame export service.
        /// </summary>
        private void SaveImgxFrame(string fileName, ImageFrame frame)
        {
            // Has the same source-file requirement as the CSV export. The open source file and the
            // playback settings go to the export service together with the frame.
            if (string.IsNullOrWhiteSpace(_filePath) || !File.Exists(_filePath))
                throw new FileNotFoundException("Source playback file not found.", _filePath);

            using var imageFile = ImageFileFactory.OpenRead(_filePath);
            var playbackSettings = _displaySettings.PlaybackSettings;
            PlaybackFrameExportService.SaveFrameAsImgx(
                fileName,
                frame,
                imageFile,
                playbackSettings,
                _playbackDevice?.DeviceConfiguration);
        }

        /// <summary>
        /// Hours are not wrapped at 24. For example, 1 day 2 h 3 min 4 s gives TotalHours ≈ 26.05,
        /// so the result is "26:03:04". The hour has no padding, so 45 seconds gives "0:00:45".
        /// </summary>
        private static string FormatElapsed(TimeSpan ts)
        {
            int hours = (int)ts.TotalHours;
            return $"{hours:D}:{ts.Minutes:D2}:{ts.Seconds:D2}";
        }

        /// <summary>
        /// In Real mode, the offset is added to the recording's start time and shown as a 24-hour
        /// clock time. For example, a start of 13:59:30 plus 45 s gives "14:00:15". In every other
        /// mode, the elapsed offset is formatted by FormatElapsed.
        /// </summary>
        private string FormatDisplayTime(TimeSpan offset)
        {
            if (_playbackDevice is null)
                return "00:00:00";

            if (_displaySettings.PlaybackSettings.DisplayTime == DisplayTime.Real)
            {
                DateTime recordingStart = _playbackDevice.GetRecordingStartTime();
                DateTime current = recordingStart.Add(offset);
                return current.ToString("H:mm:ss");
            }

            return FormatElapsed(offset);
        }

        /// <summary>
        /// Sends the saved playback settings to the device. It is called after every file load,
        /// every attach and every accepted settings dialog.
        /// </summary>
        private void ApplyPlaybackSettingsToDevice()
        {
            if (_playbackDevice is null)
            {
                return;
            }

            var playbackSettings = _displaySettings.PlaybackSettings;
            // The device's integration settings are read, six fields are overwritten, and the
            // object is written back. Any other fields keep the device's values.
            var integration = _playbackDevice.GetFrameIntegrationSettings();
            integration.IsImageIntegrationEnabled = playbackSettings.IsImageIntegrated;
            integration.IntegratedFrames = (int)playbackSettings.IntegrationFrames;
            integration.IsFilterAbove = playbackSettings.IsFilterAbove;
            integration.FilterAbove = playbackSettings.FilterAbove;
            integration.IsFilterBelow = playbackSettings.IsFilterBelow;
            integration.FilterBelow = playbackSettings.FilterBelow;
            _playbackDevice.SetFrameIntegrationSettings(integration);

            // When frame-rate adjustment is off, the device receives 0 instead of the configured
            // rate.
            _playbackDevice.SetFrameRate(playbackSettings.AdjustFrameRate ? playbackSettings.FrameRate : 0);

            // Emissivity is sent only when adjustment is on. Turning the option off sends nothing,
            // so the device keeps whatever value it had.
            if (playbackSettings.AdjustEmissivity)
            {
                _playbackDevice.SetEmissivity(playbackSettings.Emissivity);
            }

            // The background temperature is either set to manual with the configured value, or its
            // mode is disabled.
            if (playbackSettings.AdjustBgTemp)
            {
                _playbackDevice.SetBackgroundTemperatureMode(BackgroundMode.Manual);
                _playbackDevice.SetBackgroundTemperature(playbackSettings.BackgroundTemp);
            }
            else
            {
                _playbackDevice.SetBackgroundTemperatureMode(BackgroundMode.Disabled);
            }

            // The time texts are notified again so the bindings read them after the device
            // settings have changed.
            RaisePropertyChanged(nameof(CurrentTime));
            RaisePropertyChanged(nameof(TotalTime));
        }

        private void ShowPlaybackSettings()
        {
            try
            {
                // The dialog starts with the current slicing state so the user can change it
                // together with the other playback options.
                var playBackSettingsVM = new PlayBackSettingsViewModel(_displaySettings.PlaybackSettings, _settings) { IsErfxSlicingEnabled = _isErfxSlicingEnabled };
                var dialogService = new DialogService<PlayBackSettingsView>();

                if (dialogService.ShowNewDialog(playBackSettingsVM) == true)
                {
                    // User clicked "Save" so we save the updated settings
                    _displaySettings.PlaybackSettings = playBackSettingsVM.ReadAsSettings();

                    ApplyPlaybackSettingsToDevice();

                    if (_playbackDevice is not null)
                    {
                        // The plugin's own speed and looping values are sent to the device again
                        // after the new settings are applied.
                        _playbackDevice.PlaybackSpeed = PlaybackSpeed;
                        _playbackDevice.IsLooping = IsLooping;
                    }

                    // Setting true always resets the range to the whole file, even when slicing
                    // was already on. Setting false leaves the range as it is.
                    IsErfxSlicingEnabled = playBackSettingsVM.IsErfxSlicingEnabled;

                    RaisePropertyChanged(nameof(PlaybackSpeed));
                    RaisePropertyChanged(nameof(IsLooping));
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while showing playback settings", ex, nameof(ShowPlaybackSettings));
            }
        }

        private void SavePartialErfx(string defaultFileName)
        {

            try
            {
                // Returns without a dialog when no file is loaded or the source recording no
                // longer exists on disk.
                if (_playbackDevice is null || !IsFileLoaded || !File.Exists(_filePath)) return;

                var saveFileDialog = new SaveFileDialog
                {
                    FileName = $"{defaultFileName}",
                    DefaultExt = ".avi",
                    InitialDirectory = _lastFileSavePath ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    Filter = $"{StringResources.VideoPlayback_MP4File}|*.mp4|{StringResources.VideoPlayback_AviFile}|*.avi|{StringResources.VideoPlayback_ErfxFile}|*.erfx"
                };

                // A cancelled dialog ends the method without exporting anything.
                if (saveFileDialog.ShowDialog() == true)
                {
                    _lastFileSavePath = Path.GetDirectoryName(saveFileDialog.FileName);

                    // The token source is disposed when this method returns, after ShowNewDialog
                    // has returned.
                    using var cancellationTokenSource = new CancellationTokenSource();

                    var progressReporter = new ProgressReporter();
                    var progressVm = new ProgressReportingWindowViewModel(progressReporter, cancellationTokenSource, showLog: false, closeOnComplete: true)
                    {
                        WindowTitle = StringResources.VideoPlayback_ExportVideo
                    };

                    // FilterIndex is 1-based and follows the order of the Filter string: 1 is MP4,
                    // 2 is AVI and 3 is ERFX.
                    switch (saveFileDialog.FilterIndex)
                    {
                        case 1: // MP4
                            progressVm.ProgressTitle = StringResources.VideoPlayback_ExportMp4;
                            // The export runs on the thread pool and is not awaited. The range
                            // fields are read when the task's lambda runs, not when it is queued.
                            _ = Task.Run(() => VideoControlExport.ExportToVideoFormat(saveFileDialog.FileName, progressReporter, VideoFormat.Mp4, _displaySettings.PaletteSettings, null, null, _filePath, cancellationTokenSource.Token, _erfxMinRange, _erfxMaxRange));
                            break;
                        case 2: // AVI
                            progressVm.ProgressTitle = StringResources.VideoPlayback_ExportAvi;
                            _ = Task.Run(() => VideoControlExport.ExportToVideoFormat(saveFileDialog.FileName, progressReporter, VideoFormat.Avi, _displaySettings.PaletteSettings, null, null, _filePath, cancellationTokenSource.Token, _erfxMinRange, _erfxMaxRange));
                            break;
                        case 3:
                            progressVm.ProgressTitle = StringResources.VideoPlayback_ExportErfx;
                            progressVm.IsIndeterminate = true;
                            progressVm.CanCancel = true;
                            // Slicing reports its own progress through progressVm rather than
                            // through the reporter, so the window is set to indeterminate and can
                            // be cancelled.
                            _ = Task.Run(() => SliceAndSavePartialErfx(saveFileDialog.FileName, progressVm, cancellationTokenSource.Token));
                            break;
                    }

                    var dialogService = new DialogService<ProgressReportingWindow>();
                    // The progress window is shown once the background work has been queued, and
                    // it is bound to the same reporter, view model and token source.
                    dialogService.ShowNewDialog(progressVm);
                }

            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while exporting partial video", ex, nameof(SavePartialErfx));
            }
        }

        /// <summary>
        /// Runs on a background thread. It copies the frames of the current inclusive range from
        /// the open recording into a new ERFX file. Progress moves from 10 to 20 during setup, from
        /// 20 to 100 across the frames, and is then set to 100. A cancelled or IO-failed run
        /// deletes the partial output file. Other errors are only logged, and the file is left in
        /// place.
        /// </summary>
        internal void SliceAndSavePartialErfx(string erfxSaveFilePath, ProgressReportingWindowViewModel progressVm, CancellationToken ct)
        {
            try
            {
                // A cancel requested before any file is opened stops the work before anything is
                // written.
                ct.ThrowIfCancellationRequested();
                progressVm.Progress = 10;

                if (!File.Exists(_filePath))
                {
                    throw new FileNotFoundException($"Source file not found: {_filePath}");
                }
                using (var sourceFile = ImageFileFactory.OpenRead(_filePath))
                {
                    ct.ThrowIfCancellationRequested();

                    // The new header keeps the source's image and camera fields but uses the
                    // current time and the local time zone's base offset.
                    var erfxHeader = new ImageFileHeader(
                        productCode: sourceFile.Header.ProductCode,
                        cameraType: sourceFile.Header.CameraType,
                        frameDataType: sourceFile.Header.FrameDataType,
                        imageWidth: sourceFile.Header.ImageWidth,
                        imageHeight: sourceFile.Header.ImageHeight,
                        windowTransmission: sourceFile.Header.WindowTransmission,
                        frameRate: sourceFile.Header.FrameRate,
                        calLabel1: sourceFile.Header.CalLabel1,
                        calLabel2: sourceFile.Header.CalLabel2,
                        dateTimeTicks: DateTime.Now.Ticks,
                        onCameraEmiss: sourceFile.Header.OnCameraEmissivity,
                        onCameraBgMode: sourceFile.Header.OnCameraBgMode,
                        onCameraBgTempC: sourceFile.Header.OnCameraBgTempC,
                        timeZoneOffSet: TimeZoneInfo.Local.BaseUtcOffset.ToTimeZoneOffSet()
                    );

                    progressVm.Progress = 20;


                    // Disposing the destination at the end of this block completes the written
                    // file, and the source is closed right after it.
                    using (var destFile = ImageFileFactory.OpenWrite(erfxSaveFilePath, erfxHeader))
                    {
                        // Only the device configuration and palette are taken from the source
                        // metadata. The application metadata is new.
                        destFile.MetaData = new ImageFileMetaData(sourceFile.MetaData?.DeviceConfiguration, sourceFile.MetaData?.PaletteSettings, new ApplicationMetaData());


                        // The count is inclusive. For example, a range of 10..19 gives 10 frames.
                        var totalFrames = _erfxMaxRange - _erfxMinRange + 1;
                        var processedFrames = 0;

                        // One ImageFrame is reused for every read; ReadFrame receives it by
                        // reference and may replace it.
                        var frame = new ImageFrame();
                        try
                        {
                            for (int i = _erfxMinRange; i <= _erfxMaxRange; i++)
                            {
                                ct.ThrowIfCancellationRequested();
                                // A null frame after the read is skipped and not counted, so the
                                // progress can stay below 100 until the final assignment.
                                sourceFile.ReadFrame(i, ref frame);
                                if (frame is not null)
                                {
                                    destFile.WriteFrame(frame);
                                    processedFrames++;
                                    // Maps the frames written onto 20..100. For example, 50 of 100
                                    // frames gives 20 + 0.5 × 80 = 60.
                                    progressVm.Progress = 20 + (int)((double)processedFrames / totalFrames * 80);
                                }
                            }
                        }
                        finally
                        {
                            // Whatever frame the variable holds at the end is disposed, including
                            // after a cancel or an exception inside the loop.
                            frame?.Dispose();
                        }

                        progressVm.Progress = 100;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // A cancel removes the partial file, and a failure to delete it is logged.
                DeletePartialErfxFile(erfxSaveFilePath, "Failed to delete cancelled ERFX file");
            }
            catch (IOException ex)
            {
                ErrorLogService.Error(GetType(), "IO error while slicing and saving partial ERFX", ex, nameof(SliceAndSavePartialErfx));
                // After the partial file is removed, the range reset is queued on the dispatcher
                // because it raises binding notifications.
                DeletePartialErfxFile(erfxSaveFilePath, "Failed to delete incomplete ERFX file");
                // After an IO failure the slice range is reset to the whole file. This is
                // marshalled to the UI thread without seeking.
                Application.Current?.Dispatcher?.BeginInvoke(new Action(ResetSliceRange));
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while slicing and saving partial ERFX", ex, nameof(SliceAndSavePartialErfx));
            }
        }

        /// <summary>
        /// Deletes the file if it exists. Any failure is logged under the slicer's method name with
        /// the message the caller chose, and is not rethrown.
        /// </summary>
        private void DeletePartialErfxFile(string erfxSaveFilePath, string deleteFailedMessage)
        {
            try
            {
                if (File.Exists(erfxSaveFilePath))
                {
                    File.Delete(erfxSaveFilePath);
                }
            }
            catch (Exception deleteEx)
            {
                ErrorLogService.Error(GetType(), deleteFailedMessage, deleteEx, nameof(SliceAndSavePartialErfx));
            }
        }
        /// <summary>
        /// Like OnPause, but it catches and logs device exceptions. Its command has no predicate,
        /// so it can run with no device, in which case it does nothing.
        /// </summary>
        private void PlaybackPause()
        {
            try
            {
                _playbackDevice?.Pause();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while pausing playback", ex, nameof(PlaybackPause));
            }
        }

        /// <summary>
        /// Raises CanExecuteChanged on all commands to refresh UI state.
        /// </summary>
        private void RefreshCommands()
        {
            ((DelegateCommand)LoadFileCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)FirstFrameCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)PreviousFrameCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)NextFrameCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)LastFrameCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)PlayCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)PauseCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)ToggleLoopCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)ExportFrameCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)ErfxSlicingCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)ExportVideoCommand).RaiseCanExecuteChanged();           
        }

        /// <summary>
        /// Notifies bindings whose visibility is driven by playback state.
        /// </summary>
        private void RefreshPlaybackUI()
        {
            RaisePropertyChanged(nameof(IsPlayButtonVisible));
            RaisePropertyChanged(nameof(IsPauseButtonVisible));
            RaisePropertyChanged(nameof(IsPlaybackSeekingEnabled));
        }

        /// <summary>
        /// Only the plugin sets it. It is cleared when the device reports a loaded file and set by
        /// the first OnNewFrame after that. Every change refreshes the commands, because CanPlay
        /// depends on it.
        /// </summary>
        public bool IsFirstFrameLoaded
        {
            get => _isFirstFrameLoaded;
            private set
            {
                if (_isFirstFrameLoaded == value)
                {
                    return;
                }

                _isFirstFrameLoaded = value;
                RaisePropertyChanged(nameof(IsFirstFrameLoaded));
                RefreshCommands();
            }
        }

        /// <summary>
        /// Only the first frame after a reset changes anything. Every later frame returns at once,
        /// so the per-frame cost is one flag check.
        /// </summary>
        public override void OnNewFrame(ImageFrame frame)
        {
            if (IsFirstFrameLoaded)
            {
                return;
            }

            IsFirstFrameLoaded = true;
        }

        /// <summary>
        /// Handles frame position updates raised by the device. Ensures the viewmodel updates on the dispatcher
        /// and only refreshes properties when the value actually changes.
        /// </summary>
        private void OnDeviceFramePositionChanged(object? sender, FramePositionChangedEventArgs e)
        {
            // BeginInvoke queues the update onto the UI thread, whichever thread raises the event.
            // Writing the field rather than the property keeps the device from being seeked back
            // to the position it just reported.
            Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
            {
                if (_currentFrame != e.FrameIndex)
                {
                    _currentFrame = e.FrameIndex;
                    RaisePropertyChanged(nameof(CurrentFrame));
                    RaisePropertyChanged(nameof(FramePosition));
                    RaisePropertyChanged(nameof(CurrentTime));
                }
            }));
        }

        /// <summary>
        /// Keeps the UI synchronized with play status changes initiated by the device or external triggers.
        /// </summary>
        private void OnDevicePlaybackStateChanged(object? sender, PlaybackStateChangedEventArgs e)
        {
            // Follows the same sequence as the IsPlaying setter, but on the UI thread. This keeps
            // the plugin in step when playback stops or starts on the device's own initiative,
            // such as at the end of a file.
            Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
            {
                if (_isPlaying != e.IsPlaying)
                {
                    _isPlaying = e.IsPlaying;
                    RaisePropertyChanged(nameof(IsPlaying));
                    RefreshPlaybackUI();
                    RefreshCommands();

                    SetIsPlaying();
                }
            }));
        }

        /// <summary>
        /// Syncs UI elements when the device signals a file load/unload event. Resets playback state
        /// on load and re-applies file metadata and playback settings once the file is ready.
        /// </summary>
        private void OnDeviceFileLoadedChanged(object? sender, FileLoadedChangedEventArgs e)
        {
            // Runs at once on the thread that raised the event, before the queued work, so Play is
            // disabled as soon as a load is reported.
            if (e.IsLoaded)
            {
                IsFirstFrameLoaded = false;
            }
            Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
            {
                if (e.IsLoaded && _playbackDevice is not null)
                {
                    // The device's path wins over the path the plugin holds. FileInfoText is
                    // notified further down for both load and unload.
                    if (_filePath != _playbackDevice.CurrentFilePath)
                    {
                        _filePath = _playbackDevice.CurrentFilePath;
                        RaisePropertyChanged(nameof(FilePath));
                    }
                    // Writing the field avoids sending a seek to the device; the position is only
                    // notified.
                    _currentFrame = 0;
                    RaisePropertyChanged(nameof(CurrentFrame));

                    // The TotalFrames setter already moves the end of the range. The lines below
                    // reset the whole range again in every case, including when the count did not
                    // change.
                    if (_totalFrames != _playbackDevice.TotalFrameCount)
                    {
                        TotalFrames = _playbackDevice.TotalFrameCount;
                    }

                    // Reset ERFX slicing state for the newly loaded file
                    IsErfxSlicingEnabled = false;
                    // After slicing is turned off, the range is set back to the whole file. For
                    // example, a file of 300 frames gives 0..299.
                    _erfxMinRange = 0;
                    _erfxMaxRange = Math.Max(0, _totalFrames - 1);
                    RaisePropertyChanged(nameof(ErfxMinRange));
                    RaisePropertyChanged(nameof(ErfxMaxRange));

                    // The file's ROIs and palette are applied before the playback settings are
                    // sent to the device.
                    ApplyFileLoadSettingsFromMetadata();
                    ApplyPlaybackSettingsToDevice();
                }

                // These notifications run for unloads as well. On an unload, the fields keep their
                // values and only the derived properties and commands are refreshed.
                RaisePropertyChanged(nameof(IsFileLoaded));
                RaisePropertyChanged(nameof(IsSingleFrame));
                RaisePropertyChanged(nameof(IsMultiFrame));
                RefreshPlaybackUI();
                RaisePropertyChanged(nameof(FileInfoText));
                RefreshCommands();

                SetIsPlaying();
            }));
        }

        /// <summary>
        /// Binds the plugin to a device by subscribing to all relevant events and initializing the UI
        /// with the current device state.
        /// </summary>
        private void AttachToDevice(IPlaybackDevice device)
        {
            // Attaching the same device again does nothing, so its events are never subscribed
            // twice.
            if (_playbackDevice == device)
            {
                return;
            }

            _playbackDevice = device;

            // The handlers are hooked up before the state is copied, so a change raised in between
            // still reaches the plugin.
            device.FramePositionChanged += OnDeviceFramePositionChanged;
            device.PlaybackStateChanged += OnDevicePlaybackStateChanged;
            device.FileLoadedChanged += OnDeviceFileLoadedChanged;

            // The device's current state is copied in through the property setters. Because the
            // values already match the device, the CurrentFrame setter does not seek.
            FilePath = device.CurrentFilePath;
            TotalFrames = device.TotalFrameCount;
            CurrentFrame = device.CurrentFrameIndex;
            PlaybackSpeed = device.PlaybackSpeed;
            IsLooping = device.IsLooping;
            // A connected device that is not paused counts as playing. The setter also publishes
            // that state.
            IsPlaying = device.IsPaused == false && device.IsConnected;

            // File metadata is applied only when a file is already loaded, but the playback
            // settings are always sent to the device.
            if (device.IsFileLoaded)
            {
                ApplyFileLoadSettingsFromMetadata();
            }

            ApplyPlaybackSettingsToDevice();

            RaisePropertyChanged(nameof(CurrentTime));
            RaisePropertyChanged(nameof(TotalTime));
            RaisePropertyChanged(nameof(IsFileLoaded));
            RaisePropertyChanged(nameof(IsSingleFrame));
            RaisePropertyChanged(nameof(IsMultiFrame));
            RefreshPlaybackUI();
            RefreshCommands();
        }

        /// <summary>
        /// Unsubscribes from device events and clears UI state.
        /// </summary>
        private void DetachFromDevice()
        {
            // Handlers are removed before the reference is cleared. With no device left, the
            // setters below only reset the plugin and send nothing to the device.
            if (_playbackDevice != null)
            {
                _playbackDevice.FramePositionChanged -= OnDeviceFramePositionChanged;
                _playbackDevice.PlaybackStateChanged -= OnDevicePlaybackStateChanged;
                _playbackDevice.FileLoadedChanged -= OnDeviceFileLoadedChanged;
                _playbackDevice = null;
            }

            FilePath = null;
            // Setting the count to 0 also moves the end of the slice range to 0.
            TotalFrames = 0;
            CurrentFrame = 0;
            IsPlaying = false;
            IsErfxSlicingEnabled = false;

            RaisePropertyChanged(nameof(IsFileLoaded));
            RaisePropertyChanged(nameof(IsSingleFrame));
            RaisePropertyChanged(nameof(IsMultiFrame));
            RefreshPlaybackUI();
            RefreshCommands();
        }

        /// <summary>
        /// Cleans up event subscriptions.
        /// </summary>
        public override void Dispose()
        {
            // The flag makes repeated calls harmless. The static registration handler is removed
            // because a static event keeps its subscribers alive; the device events are then
            // removed by DetachFromDevice.
            if (!_disposed)
            {
                _nextFrameStepController?.Dispose();
                _nextFrameStepController = null;
                _prevFrameStepController?.Dispose();
                _prevFrameStepController = null;
                DeviceService.DeviceRegistered -= OnDeviceRegistered;
                DetachFromDevice();
                _disposed = true;
            }
        }
    }
}

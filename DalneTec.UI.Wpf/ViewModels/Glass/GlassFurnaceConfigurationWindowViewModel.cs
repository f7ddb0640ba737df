/*
 * Backs the glass-furnace configuration dialog. It copies the shared GlassFurnaceSettings into
 * bindable properties and streams live frames from the selected camera. It also keeps the furnace
 * geometry (batch trapezoid, ignore-corner points, flame rectangles, target and marker lines) in
 * line with the current frame size, and writes everything back on Apply or Save. Frames arrive in
 * OnVideoUpdate under a lock, and a change in frame size reinitializes the pane on the dispatcher
 * thread, which rescales the geometry through InitialiseAllRadDiagramItems and ResetTrapezoid. A
 * two-second timer polls tags for camera connection and flame-processor status. The constructor
 * must set the tag store and device list before LoadSettings runs, because the property setters it
 * calls read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using DalneTec.Common;
using DalneTec.Common.DeviceInformation;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.Glass;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.IO;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Api.Level2;
using DalneTec.Processors.Onnx;
using DalneTec.Tags;
using DalneTec.UI.Wpf.Controls;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Views;
using Prism.Commands;

namespace DalneTec.UI.Wpf.ViewModels.Glass;

/// <summary>
/// View model for the furnace dialog and observer of camera frames. It owns a subscription to the
/// video service and a polling timer, and Dispose releases both.
/// </summary>
public class GlassFurnaceConfigurationWindowViewModel : VideoControlViewModelBase, IVideoObserver, IDisposable

    {
        /// <summary>
        /// Marker line distances in image pixels. ResetTrapezoid scales them with the vertical
        /// factor and caps them, and SaveSettings stores this same list instance back into the
        /// furnace settings.
        /// </summary>
        public List<float> MarkerLines { get; set; } = [];

        #region Private Fields

        private readonly GlassFurnaceSettings _furnaceSettings;
        private readonly VideoService _videoService;
        /// <summary>
        /// Serialises OnVideoUpdate calls so _currentFrame, the pane update and the flame min/max
        /// readings are not interleaved between two frames.
        /// </summary>
        private readonly object _videoUpdateLock = new();
        /// <summary>
        /// Subscription token returned by SubscribeObserver; null while no camera feed is attached.
        /// Disposing it ends delivery of frames to OnVideoUpdate.
        /// </summary>
        private IDisposable _videoReceiver;

        // IO pairs
        private readonly TagId _isLeftFlameActiveTagID = new("GlassFlameProcessor", "IsLeftFlameActive");
        private readonly TagId _isRightFlameActiveTagID = new("GlassFlameProcessor", "IsRightFlameActive");

        private readonly List<string> _deviceNames;
        private readonly BatchConfigurationControlViewModel _batchVM;
        private readonly RoiConfiguration _roiConfiguration;
        
        //Textfile logging
        private readonly TagId _loggingReversalCounterTagId = new("GlassFurnaceBatch", "LoggingReversalCounter");

        private readonly List<string> _modelNames;
        private readonly List<LoggingFileExtensions> _reversalAnalysisLoggingFormat;
        private bool _batchView;
        private double _batchLineLabel;
        private int _batchLinePercent;

        /// <summary>
        /// Rebuilt from DeviceName on every status poll, so the connection check follows whichever
        /// device is currently selected.
        /// </summary>
        private TagId _isConnectedTagId;
        private TagId _isEnabledTagId;
        private DalneTec.Tags.Tag _flameProcessorCompleteTag;
        private readonly TagId _flameProcessorCompleteTagId = new("GlassFlameProcessor", "FlameProcessorExecuted");
        private DalneTec.Tags.Tag _reversalCounterTag;
        
        // Tag stuff
        private DalneTec.Tags.Tag _isConnectedTag;
        private DalneTec.Tags.Tag _isEnabledTag;
        private readonly TagStore _tagStore;

        private readonly WallTemperatureCalculations _wallTemperatureCalculations;
        /// <summary>
        /// Set by UpdateSelectedDevice so the next frame of a different size keeps the old
        /// dimensions that method already stored; OnVideoUpdate clears it after that frame.
        /// </summary>
        private bool _deviceChanged = false;
        private int _furnaceSettingVersion;
        
        private string _modelName;
        private int _modelIndex;
        private bool _flameProcessorExecuted;
        /// <summary>
        /// Yellow until FlameProcessorExecuted first changes value; after that the setter switches
        /// it between green and red.
        /// </summary>
        private System.Windows.Media.Color _flameProcessorStatusColor = System.Windows.Media.Colors.Yellow;
        /// <summary>
        /// Maps model keys to display names from ModelFileHandler; LoadModelsFromFile replaces it
        /// and copies its values into ModelNames after the traditional entry.
        /// </summary>
        public Dictionary<int, string> _modelDict = new();
        private bool _markerlineSelected;
        private bool _enableBatchThreshold;
        private int _selectedReversalAnalysisLoggingFormat;
        private bool _showMarkerLines;
        private bool _showBatchline;
        private bool _showTargetline;
        private bool _cameraView;
        private double _furnaceLength;
        private double _furnaceWidth;

        /// <summary>
        /// Also used as the MaxProjectionDistance fallback while no frame size is known yet.
        /// </summary>
        private const int MaxBatchPercent = 100;
        private const int MaxPercentToIgnoreInBatchLine = 5;
        private int _segmentationSliderTicks;
        private int _segmentationModelPercentage;
        private bool _isFlameContinuous;
        private bool _isFlameAlternating;
        private GlassFlameDetectionType _flameDetectionType;
        private bool _flameDetectionType_AI;
        private GlassFlowDirection _flowDirection;
        private bool _isFlamePixelFilter;
        private int _flameFilterThreshold;
        private double _leftFlameMax;
        private double _leftFlameMin;
        private double _rightFlameMax;
        private double _rightFlameMin;
        private int _batchOffset;
        private int _batchRange;
        private bool _ignoreCorners;
        private bool _isBatchSaved;
        private TimeSpan _frameSavePeriod;
        private TimeSpan _historicalWaitTime;
        private TimeSpan _flameBurpTimeout;
        private string _errorStatus;
        private bool _flameDetectionBoxes;
        private int _reversalLoggingCounter;
        private bool _pngExtension;
        private bool _flameModelDetected = true;
        /// <summary>
        /// Starts at 10, the same value MinProjectionDistance reports, until LoadSettings
        /// overwrites it from the stored settings.
        /// </summary>
        private int _selectedProjectionDistance = 10;
        private bool _enableWallMeasurement = true;
        private int _warningPercentTargetline = 5;
        private int _alarmPercentTargetline = 10;
        public string MarkerlineExceedWarningMessage = StringResources.GlassConfiguration_MarkerlineExceedWarning;
        /// <summary>
        /// Upper bound for the warning percentage; AlarmStartPercentTargetline stops at this value
        /// instead of adding one.
        /// </summary>
        private readonly int _maxAlarmWarningPercentTargetline = 30;
        private bool _cameraConnected;
        private bool _showGlassArea = true;
        private bool _showFlameArea = true;
        private bool _isFlameFrameFilter = true;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so Timer_Elapsed and the
        /// property notifications it triggers run off the UI thread.
        /// </summary>
        private System.Timers.Timer _timer = new();

        #endregion Private Fields

        #region Public Constructors

        public GlassFurnaceConfigurationWindowViewModel()
        {
            // Fetched first because the device list below and UpdateSelectedDevice, reached from
            // the DeviceName setter inside LoadSettings, both need it.
            _deviceService = CommonServiceLocator.ServiceLocator.Current.GetInstance<DeviceService>();

            _videoService = CommonServiceLocator.ServiceLocator.Current.GetInstance<VideoService>();
            // Lets the dialog re-subscribe when the video server for the selected device is
            // replaced; Dispose removes this handler again.
            _videoService.VideoServerChanged += VideoService_VideoServerChanged;

            _roiConfiguration = new RoiConfiguration();
            // The ROI editor is created hidden with default ROI settings and shares
            // _roiConfiguration, which the RoiConfiguration override exposes.
            RoiControlVM = new RoiControlViewModel(new RoiSettings(), _roiConfiguration, null)
            {
                IsVisible = false,
            };

            _batchVM = new BatchConfigurationControlViewModel();
            
            // Device names keep the order in which the device service returns them; the first one
            // is the fallback camera when the stored name is blank.
            var devs = _deviceService.GetDevicesInformation();
            _deviceNames = [];
            foreach (var dev in devs)
            {
                _deviceNames.Add(dev.Name);
            }

            _modelNames = [];
            LoadModelsFromFile();
            // Index 0 always exists because LoadModelsFromFile inserts the traditional model entry
            // before any model file names.
            ModelName = ModelNames[0];
            // Lists every LoggingFileExtensions value as returned by Enum.GetValues, for the
            // reversal logging format selector.
            _reversalAnalysisLoggingFormat =
                Enum.GetValues(typeof(LoggingFileExtensions))
                    .Cast<LoggingFileExtensions>()
                    .ToList();
            _furnaceSettings = CommonServiceLocator.ServiceLocator.Current.GetInstance<GlassFurnaceSettings>();

            // The palette object comes from the furnace settings, so palette edits made through
            // PaletteControlVM are the ones SaveSettings writes back.
            _displaySettings = new VideoDisplayLiveControlSettings
            {
                PaletteSettings = _furnaceSettings.PaletteSettings
            };

            VideoZoomControlVM = new VideoZoomControlViewModel(_displaySettings)
            {
                ImageRotation = _furnaceSettings.ImageRotation
            };
            
            _wallTemperatureCalculations = new WallTemperatureCalculations();
            
            // Tag stuff
            _tagStore = CommonServiceLocator.ServiceLocator.Current.GetInstance<TagStore>();
            
            // Must run after _tagStore is assigned: LoadSettings reads the reversal counter tag,
            // and the DeviceName setter it calls polls the connection tags.
            LoadSettings();

            // PaletteSettings in VideoDisplayLiveControlSettings depends on the loaded settings -> therefore create only after initialization of settings
            PaletteControlVM = new PaletteControlViewModel(_displaySettings.PaletteSettings);

            // Only when the stored camera name is blank and at least one device exists; going
            // through the setter also switches the video feed to that device.
            if (string.IsNullOrWhiteSpace(DeviceName) && _deviceNames.Any())
            {
                DeviceName = _deviceNames.FirstOrDefault();
            }

            ApplyCommand = new DelegateCommand(() => OnApply());
            SaveCommand = new DelegateCommand(() => OnSave());
            CancelCommand = new DelegateCommand(() => OnCancel());
            
            // A null device name becomes an empty string so a TagId can still be built;
            // UpdateCameraConnectionStatus rebuilds these on every poll anyway.
            _isConnectedTagId = new TagId(DeviceName ?? string.Empty, "IsConnected");
            _isConnectedTag = _tagStore.GetTag(_isConnectedTagId);

            _isEnabledTagId = new TagId(DeviceName ?? string.Empty, "IsDeviceEnabled");
            _isEnabledTag = _tagStore.GetTag(_isEnabledTagId);

            _flameProcessorCompleteTag = _tagStore.GetTag(_flameProcessorCompleteTagId);
            // Clears the shared processor flag so the status can only turn green once something
            // sets the tag to true again after the dialog opened.
            _flameProcessorCompleteTag.SetValue(false);
            
            _timer.Elapsed += Timer_Elapsed;
            _timer.Interval = 2000; // Checks status every two seconds
            _timer.Start();
        }

        /// <summary>
        /// Rebuilds the model choices from model files of the Unet and YOLOv8 types, with the
        /// traditional segmentation entry kept at index 0. ModelIndex and ModelName use that entry
        /// to turn the batch threshold on.
        /// </summary>
        private void LoadModelsFromFile()
        {
            var modelTypesToCheck = new List<ModelType> { ModelType.Unet, ModelType.YOLOv8 };
            _modelDict.Clear();
            // The dictionary returned here replaces the cleared one, so only the names found now
            // are listed.
            _modelDict = ModelFileHandler.GetModelNames(BaseModelType.GlassBatchSegmentation, modelTypesToCheck);

            ModelNames.Clear();
            ModelNames.Add(StringResources.GlassConfiguration_SegmentationTraditionalModel);
            foreach (var model in _modelDict)
            {
                // A null string value becomes an empty entry, so list positions stay aligned with
                // the dictionary order.
                ModelNames.Add(model.Value.ToString() ?? string.Empty);
            }
            RaisePropertyChanged(nameof(ModelNames));
        }

        /// <summary>
        /// Runs every 2000 ms on a timer thread: it refreshes CameraConnected and copies the
        /// processor flag tag into FlameProcessorExecuted, whose setter picks the status color.
        /// </summary>
        private void Timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            UpdateCameraConnectionStatus();
            FlameProcessorExecuted = _flameProcessorCompleteTag.GetValue<bool>();
        }

        /// <summary>
        /// The camera counts as connected only when both the IsConnected and IsDeviceEnabled tags
        /// of the selected device are true. CameraConnected is set only when that result differs,
        /// so a steady state raises no notifications.
        /// </summary>
        private void UpdateCameraConnectionStatus()
        {
            _isConnectedTagId = new TagId(DeviceName ?? string.Empty, "IsConnected");
            _isConnectedTag = _tagStore.GetTag(_isConnectedTagId);

            _isEnabledTagId = new TagId(DeviceName ?? string.Empty, "IsDeviceEnabled");
            _isEnabledTag = _tagStore.GetTag(_isEnabledTagId);

            // A null connection tag triggers one more lookup of both tags; if either is still
            // missing, the camera is reported as disconnected.
            if (_isConnectedTag == null)
            {
                _isConnectedTag = _tagStore.GetTag(_isConnectedTagId);
                _isEnabledTag = _tagStore.GetTag(_isEnabledTagId);

                if (_isConnectedTag == null || _isEnabledTag == null)
                {
                    CameraConnected = false;
                    return;
                }
            }
            if (CameraConnected != (_isConnectedTag.GetValue<bool>() && _isEnabledTag.GetValue<bool>()))
            {
                CameraConnected = _isConnectedTag.GetValue<bool>() && _isEnabledTag.GetValue<bool>();
            }
        }
        #endregion Public Constructors

        #region Properties

        // Commands
        public ICommand ApplyCommand { get; private set; }

        public ICommand SaveCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        // General properties
        public string TemperatureUnit
        {
            // String form of the configured temperature unit, read each time the binding asks.
            get => ru.DisplaySettings.TemperatureUnits.ToString();
        }

        /// <summary>
        /// Changing the device marks SelectedDeviceChanged, re-polls the connection tags and
        /// switches the video feed. It then re-announces MaxProjectionDistance, because the switch
        /// can change VideoHeight.
        /// </summary>
        public string DeviceName
        {
            get => base.DeviceName;
            set
            {
                base.DeviceName = value;
                SelectedDeviceChanged = true;
                base.RaisePropertyChanged(nameof(DeviceName));
                
                UpdateCameraConnectionStatus();
                UpdateSelectedDevice();
                RaisePropertyChanged(nameof(MaxProjectionDistance));
            }
        }

        public int FurnaceSettingVersion
        {
            get => _furnaceSettingVersion;
            set
            {
                _furnaceSettingVersion = value;
                base.RaisePropertyChanged(nameof(FurnaceSettingVersion));
            }
        }



        public List<string> DeviceNames => _deviceNames;

        /// <summary>
        /// Position 0 is the traditional model entry: selecting it enables the batch threshold and
        /// disables the sensitivity control, and any other index does the reverse.
        /// </summary>
        public int ModelIndex
        {
            get {
                return _modelIndex;
            }
            set {
                _modelIndex = value;
                if (_modelIndex == 0) {
                    EnableBatchThreshold = true;
                }
                else {
                    EnableBatchThreshold = false;
                }
                EnableChangeSensitivity = !EnableBatchThreshold;
                RaisePropertyChanged(nameof(EnableBatchThreshold));
                RaisePropertyChanged(nameof(EnableChangeSensitivity));
                RaisePropertyChanged(nameof(ModelIndex));
            }
        }

        /// <summary>
        /// Notifies only on a real change, so the timer polling the same value every two seconds
        /// does not flood bindings; true shows green, false red.
        /// </summary>
        public bool FlameProcessorExecuted
        {
            get => _flameProcessorExecuted;
            set
            {
                if (_flameProcessorExecuted != value)
                {
                    _flameProcessorExecuted = value;

                    FlameProcessorStatusColor = value ? System.Windows.Media.Colors.Green : System.Windows.Media.Colors.Red;
                    RaisePropertyChanged(nameof(FlameProcessorExecuted));
                }
            }
        }
        public System.Windows.Media.Color FlameProcessorStatusColor
        {
            get => _flameProcessorStatusColor;
            set
            {
                _flameProcessorStatusColor = value;
                RaisePropertyChanged(nameof(FlameProcessorStatusColor));
            }
        }
        /// <summary>
        /// Enables the batch threshold only when the name equals the traditional model string, the
        /// same rule ModelIndex applies to position 0. EnableChangeSensitivity is always the
        /// opposite.
        /// </summary>
        public string ModelName {
            get {
                return _modelName;
            }
            set {
                _modelName = value;
                if (_modelName.Equals(StringResources.GlassConfiguration_SegmentationTraditionalModel)) {
                    EnableBatchThreshold = true;
                }
                else {
                    EnableBatchThreshold = false;
                }
                EnableChangeSensitivity = !EnableBatchThreshold;
                RaisePropertyChanged(nameof(EnableBatchThreshold));
                RaisePropertyChanged(nameof(EnableChangeSensitivity));
                RaisePropertyChanged(nameof(ModelName));
            }
        }

        /// <summary>
        /// Plain auto-property; the ModelIndex and ModelName setters raise its change notification
        /// for it.
        /// </summary>
        public bool EnableChangeSensitivity { get; set; }

        public int SelectedProjectionDistance {
            get => _selectedProjectionDistance;
            set 
            {
                _selectedProjectionDistance = value;
                RaisePropertyChanged(nameof(SelectedProjectionDistance));
            } 
        }

        public int MinProjectionDistance {
            get => 10;
        }

        /// <summary>
        /// A quarter of the frame height, for example 120 for a 480-pixel frame. While no frame
        /// size is known (height 0) it falls back to 100.
        /// </summary>
        public int MaxProjectionDistance {
            get {
                if (VideoHeight == 0) {
                    return MaxBatchPercent;
                }
                return VideoHeight/4;
            }

        }
        public bool EnableWallMeasurement {
            get => _enableWallMeasurement;
            set {
                _enableWallMeasurement = value;
                RaisePropertyChanged(nameof(EnableWallMeasurement));
            } 
        }

        /// <summary>
        /// Thicker connection lines on wide images: widths up to 1000 give 2, wider frames give 4.
        /// </summary>
        public int RadDiagramConnectionStrokeThickness {
            get {
                if (VideoWidth <= 1000) {
                    return 2;
                }
                return 4;
            }
        }

        /// <summary>
        /// Also re-announces AlarmStartPercentTargetline, which is derived from this value.
        /// </summary>
        public int WarningPercentTargetline {
            get => _warningPercentTargetline;
            set 
            {
                _warningPercentTargetline = value;
                RaisePropertyChanged(nameof(WarningPercentTargetline));
                RaisePropertyChanged(nameof(AlarmStartPercentTargetline));
            } 
        }

        public int AlarmPercentTargetline {
            get => _alarmPercentTargetline;
            set
            {
                _alarmPercentTargetline = value;
                RaisePropertyChanged(nameof(AlarmPercentTargetline));
            }
        }

        public int MaxAlarmWarningPercentTargetline {
            get => _maxAlarmWarningPercentTargetline;
        }

        /// <summary>
        /// Lowest allowed alarm percentage, one above the warning: a warning of 5 gives 6. At the
        /// cap of 30 it stays 30, so the alarm range never passes the maximum.
        /// </summary>
        public int AlarmStartPercentTargetline {
            get {
                if (_warningPercentTargetline == _maxAlarmWarningPercentTargetline) {
                    return _maxAlarmWarningPercentTargetline;
                }
                return _warningPercentTargetline + 1;
            }

        }
        
        // This property is used when a Markerline is chosen and plan to be moved
        // This does not affect the saved configuration
        public bool MarkerlineSelected {
            get {
                return _markerlineSelected;
            }
            set {
                _markerlineSelected = value;
                RaisePropertyChanged(nameof(MarkerlineSelected));
            }
        }

        public List<string> ModelNames => _modelNames;

        public bool EnableBatchThreshold {
            get {
                return _enableBatchThreshold;
            }
            set {
                _enableBatchThreshold = value;
                RaisePropertyChanged(nameof(EnableBatchThreshold));
            }
        }

        public List<LoggingFileExtensions> ReversalAnalysisLoggingFormat => _reversalAnalysisLoggingFormat;

        /// <summary>
        /// Holds the numeric value of the LoggingFileExtensions choice, since LoadSettings and
        /// SaveSettings cast it both ways. A value of 1 turns PNGExtension on and any other value
        /// turns it off.
        /// </summary>
        public int SelectedReversalAnalysisLoggingFormat {
            get {
                return _selectedReversalAnalysisLoggingFormat;
            }
            set {
                _selectedReversalAnalysisLoggingFormat = value;
                if (_selectedReversalAnalysisLoggingFormat == 1) {
                    _pngExtension = true;
                }
                else {
                    _pngExtension = false;
                }
                RaisePropertyChanged(nameof(PNGExtension));
                RaisePropertyChanged(nameof(SelectedReversalAnalysisLoggingFormat));
            }
        }

        public bool ShowMarkerlines {
            get {
                return _showMarkerLines;
            }
            set {
                _showMarkerLines = value;
                RaisePropertyChanged(nameof(ShowMarkerlines));
            }
        }

        public bool ShowBatchline {
            get {
                return _showBatchline;
            }
            set {
                _showBatchline = value;
                RaisePropertyChanged(nameof(ShowBatchline));
            }
        }

        public bool ShowTargetline {
            get {
                return _showTargetline;
            }
            set {
                _showTargetline = value;
                RaisePropertyChanged(nameof(ShowTargetline));
            }
        }

        public bool CameraView {
            get {
                return _cameraView;
            }
            set {
                _cameraView = value;
                RaisePropertyChanged(nameof(CameraView));
            }
        }

        public bool BatchView {
            get {
                return _batchView;
            }
            set {
                _batchView = value;
                RaisePropertyChanged(nameof(BatchView));
            }
        }

        public bool ShowGlassArea {
            get {
                return _showGlassArea;
            }
            set {
                _showGlassArea = value;
                RaisePropertyChanged(nameof(ShowGlassArea));
            }
        }

        public bool ShowFlameArea {
            get {
                return _showFlameArea;
            }
            set {
                _showFlameArea = value;
                RaisePropertyChanged(nameof(ShowFlameArea));
            }
        }

        // Record-keeping
        public double FurnaceLength {
            get => _furnaceLength;
            set {
                _furnaceLength = value;
                RaisePropertyChanged(nameof(FurnaceLength));
            }
        }

        public double FurnaceWidth {
            get => _furnaceWidth;
            set {
                _furnaceWidth = value;
                RaisePropertyChanged(nameof(FurnaceWidth));
            }
        }

        public int BatchLineSliderTicks {
            get => 50;
        }

        /// <summary>
        /// Label shown for the batch line slider: 5 minus a tenth of the percent, rounded to one
        /// decimal. For example 23 gives 2.7, and 50 gives 0.
        /// </summary>
        public float BatchLineLabel
        {
            get
            {
                var value = (5f - BatchLinePercent / 10f);
                return MathF.Round(value, 1);
            }
        }

        /// <summary>
        /// Values above 50, the BatchLineSliderTicks count, are clamped to 50; there is no lower
        /// clamp, so -10 would show a label of 6.
        /// </summary>
        public int BatchLinePercent
        {
            get => _batchLinePercent;
            set
            {
                if (value > 50) {
                    value = 50;
                }
                _batchLinePercent = value;
                RaisePropertyChanged(nameof(BatchLinePercent));
                RaisePropertyChanged(nameof(BatchLineLabel));
            }
        }
        public int SegmentationSliderTicks {
            get => _segmentationSliderTicks;
            set {
                _segmentationSliderTicks = value;
                RaisePropertyChanged(nameof(SegmentationSliderTicks));
            }
        }
        public int SelectedModelConfidenceLevel
        {
            get => _segmentationModelPercentage;
            set
            {
                _segmentationModelPercentage = value;
                RaisePropertyChanged(nameof(SelectedModelConfidenceLevel));
            }
        }

        public bool IsFlameContinuous {
            get => _isFlameContinuous;
            set {
                _isFlameContinuous = value;
                RaisePropertyChanged(nameof(IsFlameContinuous));
            }
        }
        public bool IsFlameAlternating {
            get => _isFlameAlternating;
            set {
                _isFlameAlternating = value;
                RaisePropertyChanged(nameof(IsFlameAlternating));
            }
        }
        /// <summary>
        /// Keeps two derived flags in step: FlameDetectionType_AI is true only for Auto_AI, and
        /// FlameDetectionBoxes is hidden for Auto_AI and IO but shown for every other type.
        /// </summary>
        public GlassFlameDetectionType FlameDetectionType {
            get => _flameDetectionType;
            set {
                _flameDetectionType = value;
                if (_flameDetectionType == GlassFlameDetectionType.Auto_AI) {
                    FlameDetectionType_AI = true;
                }
                else {
                    FlameDetectionType_AI = false;
                }
                if (_flameDetectionType == GlassFlameDetectionType.Auto_AI || _flameDetectionType == GlassFlameDetectionType.IO) {
                    FlameDetectionBoxes = false;
                }
                else {
                    FlameDetectionBoxes = true;
                }
                RaisePropertyChanged(nameof(FlameDetectionType));
            }
        }
        public bool FlameDetectionType_AI {
            get => _flameDetectionType_AI;
            set {
                _flameDetectionType_AI = value;
                RaisePropertyChanged(nameof(FlameDetectionType_AI));
            }
        }

        public GlassFlowDirection FlowDirection {
            get => _flowDirection;
            set {
                _flowDirection = value;
                RaisePropertyChanged(nameof(FlowDirection));
            }
        }
        public bool IsFlamePixelFilter {
            get => _isFlamePixelFilter;
            set {
                _isFlamePixelFilter = value;
                RaisePropertyChanged(nameof(IsFlamePixelFilter));
            }
        }
        public bool IsFlameFrameFilter {
            get => _isFlameFrameFilter;
            set {
                _isFlameFrameFilter = value;
                RaisePropertyChanged(nameof(IsFlameFrameFilter));
            }
        }

        public int FlameFilterThreshold {
            get => _flameFilterThreshold;
            set {
                _flameFilterThreshold = value;
                RaisePropertyChanged(nameof(FlameFilterThreshold));
            }
        }
        /// <summary>
        /// These rectangles raise no change notification themselves; ResetTrapezoid and
        /// InitialiseAllRadDiagramItems raise it by hand after replacing them.
        /// </summary>
        public Rect LeftFlameArea { get; set; }
        public Rect RightFlameArea { get; set; }
        public double LeftFlameMax {
            get => _leftFlameMax;
            set {
                _leftFlameMax = value;
                RaisePropertyChanged(nameof(LeftFlameMax));
            }
        }
        public double LeftFlameMin {
            get => _leftFlameMin;
            set {
                _leftFlameMin = value;
                RaisePropertyChanged(nameof(LeftFlameMin));
            }
        }
        public double RightFlameMax {
            get => _rightFlameMax;
            set {
                _rightFlameMax = value;
                RaisePropertyChanged(nameof(RightFlameMax));
            }
        }
        public double RightFlameMin {
            get => _rightFlameMin;
            set {
                _rightFlameMin = value;
                RaisePropertyChanged(nameof(RightFlameMin));
            }
        }

        public int BatchOffset
        {
            get => _batchOffset;
            set
            {
                _batchOffset = value;
                RaisePropertyChanged(nameof(BatchOffset));
            }
        }

        public int BatchRange
        {
            get => _batchRange;
            set
            {
                _batchRange = value;
                RaisePropertyChanged(nameof(BatchRange));
            }
        }

        /// <summary>
        /// Set true by the DeviceName setter, then recomputed in SaveSettings by comparing the
        /// stored camera name with the current one.
        /// </summary>
        public bool SelectedDeviceChanged { get; set; }

        public float TargetBatchLine { get; set; }

        /// <summary>
        /// The batch trapezoid corners in rotated image coordinates. ResetTrapezoid writes indices
        /// 0 to 3, so the list needs at least four points.
        /// </summary>
        public List<Point> BatchArea {  get; set; }

        public bool IgnoreCorners {
            get => _ignoreCorners;
            set
            {
                _ignoreCorners = value;
                RaisePropertyChanged(nameof(IgnoreCorners));
            }
        }

        public List<Point> BottomLeftIgnorePoints { get; set; }

        public List<Point> BottomRightIgnorePoints { get; set; }
        public bool IsBatchSaved {
            get => _isBatchSaved;
            set
            {
                _isBatchSaved = value;
                RaisePropertyChanged(nameof(IsBatchSaved));
            }
        }
        /// <summary>
        /// Periods under 10 seconds are refused with a modal message and the previous value is
        /// kept: 5 s is rejected, 10 s accepted. Raising the notification anyway makes the bound
        /// control snap back to the kept value.
        /// </summary>
        public TimeSpan FrameSavePeriod
        {
            get => _frameSavePeriod;
            set
            {
                if (value.TotalSeconds < 10)
                {
                    TimeSpan temp = _frameSavePeriod;
                    // raise warning here
                    new RadMessageBox {
                            CancelButtonVisibility = System.Windows.Visibility.Collapsed,
                            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
                        }
                        .DisplayDialog(StringResources.GlassConfiguration_ContinuousTimeBelowRangeWarning);
                    _frameSavePeriod = temp;
                    RaisePropertyChanged(nameof(FrameSavePeriod));
                    return;
                }
                _frameSavePeriod = value;
                RaisePropertyChanged(nameof(FrameSavePeriod));
            }
        }
        public TimeSpan HistoricalWaitTime {
            get => _historicalWaitTime;
            set 
            {
                _historicalWaitTime = value;
                RaisePropertyChanged(nameof(HistoricalWaitTime));
            } 
        }
        public TimeSpan FlameBurpTimeout {
            get => _flameBurpTimeout;
            set
            {
                _flameBurpTimeout = value;
                RaisePropertyChanged(nameof(FlameBurpTimeout));
            }
        }
        public string ErrorStatus {
            get => _errorStatus;
            set {
                _errorStatus = value;
                RaisePropertyChanged(nameof(ErrorStatus));
            }
        }
        public bool FlameDetectionBoxes {
            get => _flameDetectionBoxes;
            set {
                _flameDetectionBoxes = value;
                RaisePropertyChanged(nameof(FlameDetectionBoxes));
            }
        }
        /// <summary>
        /// Writes through to the shared reversal counter tag, so _reversalCounterTag must be
        /// fetched before the first assignment, as LoadSettings does.
        /// </summary>
        public int ReversalLoggingCounter {
            get => _reversalLoggingCounter;
            set {
                _reversalLoggingCounter = value;
                _reversalCounterTag.SetValue(value);
                RaisePropertyChanged(nameof(ReversalLoggingCounter));
            }
        }
        public bool PNGExtension {
            get => _pngExtension;
            set
            {
                _pngExtension = value;
                RaisePropertyChanged(nameof(PNGExtension));
            }
        }
        #region BatchVM Properties
        public BatchConfigurationControlViewModel BatchVM => _batchVM;
        #endregion BatchVM Properties

        #region Roi Properties
        public override RoiConfiguration RoiConfiguration => _roiConfiguration;
        #endregion

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Safe to call repeatedly; after the first call the token is null and nothing further
        /// happens.
        /// </summary>
        public void UnregisterVideoReceiver()
        {
            if (_videoReceiver != null)
            {
                _videoReceiver.Dispose();
                _videoReceiver = null;
            }
        }

        /// <summary>
        /// Does nothing when the video service has no receiver for the device name. It does not
        /// drop an existing subscription, so callers pair it with UnregisterVideoReceiver, as
        /// SetVideoReceiver does.
        /// </summary>
        public void AddVideoReceiver()
        {
            var receiver = _videoService.GetVideoReceiver(DeviceName);
            if (receiver != null)
            {
                _videoReceiver = receiver.SubscribeObserver(this);
            }
        }

        public void SetVideoReceiver()
        {
            UnregisterVideoReceiver();
            AddVideoReceiver();
        }

        /// <summary>
        /// This gets called when a new frame from the camera has been received. The most recent frame is kept,
        /// the video pane is updated and, in alternating flame mode, the flame temperatures are recalculated.
        /// </summary>
        /// <param name="serverName"> The name of the video server</param>
        /// <param name="frame"> The Image Frame</param>
        public void OnVideoUpdate(string serverName, ImageFrame frame)
        {
            lock (_videoUpdateLock)
            {
                // Could be better to not have to get the frame every video update
                _currentFrame = frame;
                // A frame whose size differs from the pane triggers a synchronous rebuild on the
                // dispatcher thread while the lock is held. The rebuild later rescales the
                // geometry from the old size.
                if (VideoWidth != frame.MetaData.FrameWidth || VideoHeight != frame.MetaData.FrameHeight)
                {
                    // After a device switch, UpdateSelectedDevice has already stored the old size,
                    // so it is not overwritten with the half-updated pane size.
                    if (!_deviceChanged)
                    {
                        // This is needed when turning off Edit Settings without saving
                        OldDeviceWidth = VideoWidth;
                        OldDeviceHeight = VideoHeight;
                    }
                    Application.Current.Dispatcher.Invoke(
                        new Action(() => ReinitializeVideoPane(CameraType))
                    );
                }
                ApplyColorPalette(frame);
                UpdateVideoPane();

                _deviceChanged = false;
                // Only alternating flame mode measures the two flame rectangles on each frame;
                // sentinel results leave the previous readings untouched.
                if (IsFlameAlternating)
                {
                    if (_currentFrame != null) {
                        var leftMinMax = CalculateFlameMinMax(LeftFlameArea);
                        if (leftMinMax.Item1 < int.MaxValue) {
                            // Raw values are deci-Kelvin per pixel and are shown in Celsius.
                            LeftFlameMin = TemperatureConverter.ConvertDeciKelvinToCelsius(leftMinMax.Item1);
                        }
                        if (leftMinMax.Item2 > int.MinValue) {
                            LeftFlameMax = TemperatureConverter.ConvertDeciKelvinToCelsius(leftMinMax.Item2);
                        }
                        
                        var rightMinMax = CalculateFlameMinMax(RightFlameArea);
                        if (rightMinMax.Item1 < int.MaxValue) {
                            RightFlameMin = TemperatureConverter.ConvertDeciKelvinToCelsius(rightMinMax.Item1);
                        }
                        if (rightMinMax.Item2 > int.MinValue) {
                            RightFlameMax = TemperatureConverter.ConvertDeciKelvinToCelsius(rightMinMax.Item2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-subscribes only when the changed server belongs to the selected device; events of any
        /// other argument type are ignored.
        /// </summary>
        private void VideoService_VideoServerChanged(object sender, EventArgs e)
        {
            if (e is VideoServerChangedEventArgs args)
            {
                if (args.Name != DeviceName)
                {
                    return;
                }
                SetVideoReceiver();
            }
        }
        /// <summary>
        /// Returns (int.MaxValue, int.MinValue) when there is no frame, when the frame size does
        /// not match VideoWidth times VideoHeight, or when the area reaches past the right or bottom
        /// edge of the image.
        /// Callers treat those sentinel values as "no reading" and keep the previous temperatures.
        /// </summary>
        private unsafe (int, int) CalculateFlameMinMax(Rect flameArea) {
            int minValue = int.MaxValue;
            int maxValue = int.MinValue;
            if (_currentFrame != null) {
                var framedatalength = _currentFrame.FrameData.Length;
                var width = VideoWidth;
                var height = VideoHeight;
                // The row offset width * y only matches the buffer layout when the frame holds
                // exactly width times height values.
                if (framedatalength != width*height) {
                    return (minValue, maxValue);
                }
                // Only Bottom and Right are checked here. A negative left or top edge is clamped
                // to zero at the loop starts, so the loops never read before the buffer.
                if (flameArea.Bottom < 0 || flameArea.Right < 0) {
                    return (minValue, maxValue);
                }
                if (flameArea.Bottom > height || flameArea.Right > width) {
                    return (minValue, maxValue);
                }
                fixed (ushort* dataPtr = _currentFrame.FrameData.DeciKValues)
                {
                    // Loops run from the clamped top-left edge up to, but not including, Bottom
                    // and Right. For example, at width 640 the rectangle (100, 50, 20, 30) scans
                    // rows 50–79 and columns 100–119, 600 pixels at index x + 640*y. A zero-width
                    // rectangle scans nothing and returns the sentinels.
                    for (int y = Math.Max(0, (int)flameArea.Y); y < flameArea.Bottom; y++) {
                        var yMultipliedWithWidth = width * y;
                        for (int x = Math.Max(0, (int)flameArea.X); x < flameArea.Right; x++) {
                            var value = dataPtr[x + yMultipliedWithWidth];
                            if (value > maxValue) {
                                maxValue = value;
                            }
                            if (value < minValue) {
                                minValue = value;
                            }
                        }
                    }
                }
            }
            return (minValue, maxValue);
        }

        /// <summary>
        /// Stores the current pane size as the old size and marks the switch so OnVideoUpdate keeps
        /// those values. It then drops the old feed and rebuilds the pane only for a connected
        /// camera; otherwise no feed stays attached until a server change or reconnect.
        /// </summary>
        private void UpdateSelectedDevice()
        {
            OldDeviceWidth = VideoWidth;
            OldDeviceHeight = VideoHeight;
            _deviceChanged = true;
            _camera = _deviceService.GetDevice(DeviceName) as CameraBase;

            UnregisterVideoReceiver();

            if (_camera != null && _camera.IsConnected)
            {
                // Call ReinitializeVideoPane with the camera type.
                ReinitializeVideoPane(_camera.GetCameraType());
            }
        }

        public float OldDeviceWidth { get; set; }
        public float OldDeviceHeight { get; set; }

        /// <summary>
        /// Always drops the current subscription first so frames are never delivered twice. With no
        /// camera, or a disconnected one, it returns without a feed. Otherwise it subscribes,
        /// resizes the base pane to the camera resolution and refits all drawn items.
        /// </summary>
        protected override void ReinitializeVideoPane(Cameras cameraType)
        {
            UnregisterVideoReceiver();

            var width = DEFAULT_WIDTH;
            var height = DEFAULT_HEIGHT;

            if (_camera != null)
            {
                // Element 0 of the resolution is the width and element 1 the height.
                var resolution = _camera.GetCameraResolution();
                width = resolution[0];
                height = resolution[1];
            }
            
            if (_camera == null || !_camera.IsConnected)
            {
                return;
            }
            
            AddVideoReceiver();
            ReinitializeVideoPaneBase(cameraType, width, height);

            InitialiseAllRadDiagramItems();
            // The pane height may have changed, and MaxProjectionDistance is derived from it.
            RaisePropertyChanged(nameof(MaxProjectionDistance));
        }

        public bool CameraConnected
        {
            get => _cameraConnected;
            set
            {
                _cameraConnected = value;
                RaisePropertyChanged(nameof(CameraConnected));
            }
        }

        /// <summary>
        /// Rescales the furnace geometry from an old frame size to the current one. When both old
        /// dimensions are 0, it first lays out a default trapezoid, then resets the ignore points
        /// and flame rectangles and caps the target and marker lines by the trapezium distance.
        /// </summary>
        public void ResetTrapezoid(float oldWidth, float oldHeight)
        {
            var rotatedW = VideoZoomControlVM.RotatedWidth;
            var rotatedH = VideoZoomControlVM.RotatedHeight;

            var tempOldWidth = oldWidth;
            var tempOldHeight = oldHeight;
            if (oldHeight == 0 && oldWidth == 0)
            {
                // Example for a 640×480 rotated image: padding 50 gives the corners (0,360),
                // (210,160), (462,160) and (639,360).
                var padding = (VideoZoomControlVM.RotatedWidth > 1000) ? 200 : 50;
                BatchArea[0] = new Point(0, (rotatedH - rotatedH/4));
                BatchArea[1] = new Point(rotatedW / 4 + padding, rotatedH / 3);
                BatchArea[2] = new Point((rotatedW * 4 / 5 - padding), rotatedH / 3);
                BatchArea[3] = new Point(rotatedW - 1, (rotatedH - rotatedH/4));
            }
            
            var horizontalScalingFactor = 1f;
            var verticalScalingFactor = 1f;

            // For 90° and 270° the rotated width corresponds to the sensor height, so the factors
            // swap. Either way, going from 320×240 to 640×480 gives 2 on both axes, and an old
            // size of 0 gives 1.
            if (VideoZoomControlVM.ImageRotation == (double)ImageRotation.Rotate0 ||
                VideoZoomControlVM.ImageRotation == (double)ImageRotation.Rotate180)
            {
                horizontalScalingFactor = tempOldWidth != 0 ? (VideoWidth / tempOldWidth) : 1;
                verticalScalingFactor = tempOldHeight != 0 ? (VideoHeight / tempOldHeight) : 1;
            }
            else
            {
                horizontalScalingFactor = tempOldHeight != 0 ? (VideoHeight / tempOldHeight) : 1;
                verticalScalingFactor = tempOldWidth != 0 ? (VideoWidth / tempOldWidth) : 1;
            }
            for (var i = 0; i < BatchArea.Count; i++)
            {
                var point = BatchArea[i];
                point.X = point.X * horizontalScalingFactor;
                point.Y = point.Y * verticalScalingFactor;
                BatchArea[i] = point;
            }
                
            var tempArea = new List<System.Drawing.PointF>();
            foreach (var point in BatchArea) {
                tempArea.Add(new System.Drawing.PointF((float)point.X, (float)point.Y));
            }

            // Both ignore pairs are parked 100 pixels beyond the bottom-right corner.
            // InitialiseAllRadDiagramItems treats any point beyond the image as unset and moves it
            // to its corner default.
            BottomLeftIgnorePoints.Clear();
            BottomLeftIgnorePoints.Add(new Point(rotatedW + 100, rotatedH + 100));
            BottomLeftIgnorePoints.Add(new Point(rotatedW + 100, rotatedH + 100));
            
            BottomRightIgnorePoints.Clear();
            BottomRightIgnorePoints.Add(new Point(rotatedW + 100, rotatedH + 100));
            BottomRightIgnorePoints.Add(new Point(rotatedW + 100, rotatedH + 100));
            
            // For 640×480 this yields a left flame area of (160,160,100,96) and a right one of
            // (412,160,100,96), whose right edge sits at four fifths of the width.
            LeftFlameArea = new Rect(rotatedW / 4, rotatedH / 3, 100, rotatedH / 5);
            RaisePropertyChanged(nameof(LeftFlameArea));
            RightFlameArea = new Rect((rotatedW * 4 / 5) - 100, rotatedH / 3, 100, rotatedH / 5);
            RaisePropertyChanged(nameof(RightFlameArea));

            // Without a positive rotated size, the wall calculation and the line rescaling below
            // are skipped; the trapezoid and rectangles above are already updated.
            if (VideoZoomControlVM.RotatedHeight <= 0 || VideoZoomControlVM.RotatedWidth <= 0) {
                return;
            }
            _wallTemperatureCalculations.Initialize(rotatedW, rotatedH, tempArea);
            var maxDistance = _wallTemperatureCalculations.FindMaxDistanceFromTrapezium();

            var offset = 50; 
            TargetBatchLine *= verticalScalingFactor;
            // A target line past the maximum distance, or still at 0, is moved to half of that
            // distance.
            if (TargetBatchLine > maxDistance || TargetBatchLine == 0) {
                TargetBatchLine = maxDistance / 2;
            }
            // This is the same list instance as MarkerLines, so the loop edits it in place. Each
            // line is scaled, and any line past the maximum is pulled back to 70 pixels inside it
            // (offset 50 plus 20).
            var tempMarkerLines = MarkerLines;
            var lowerThreshold = offset + 20; // Adding a little bit of padding just in case, so that the Markerline won't be added at the top
            for (var i = 0; i < tempMarkerLines.Count; i++)
            {
                tempMarkerLines[i] *= verticalScalingFactor;
                if (tempMarkerLines[i] > maxDistance)
                {
                    tempMarkerLines[i] = maxDistance - lowerThreshold;
                }
            }
            // The field is set directly, skipping the notification until
            // InitialiseAllRadDiagramItems raises it. The int cast truncates, so 25 scaled by 1.5
            // becomes 37.
            _selectedProjectionDistance = (int)(SelectedProjectionDistance * verticalScalingFactor);
            MarkerLines = tempMarkerLines;

            RaisePropertyChanged(nameof(MarkerLines));
            RaisePropertyChanged(nameof(RadDiagramConnectionStrokeThickness));
        }

        
        /// <summary>
        /// This should set all of the radDiagram positions
        /// </summary>
        private void InitialiseAllRadDiagramItems()
        {
            // Any exception is logged and not rethrown, so items already adjusted before the
            // failure keep their new values.
            try
            {
                var rotatedWidth = VideoZoomControlVM.RotatedWidth;
                var rotatedHeight = VideoZoomControlVM.RotatedHeight;
                var oldW = OldDeviceWidth;
                var oldH = OldDeviceHeight;

                var heightChanged = (int)oldH != VideoHeight;
                var widthChanged = (int)oldW != VideoWidth;
                
                // When reached through OnVideoUpdate, this runs on the dispatcher thread, which
                // the 100 ms pause blocks.
                Thread.Sleep(100);
                // Geometry is rescaled when the size differs from a known old width, or when the
                // settings are still flagged as defaults. The flag is cleared right after, so only
                // the first initialization uses the defaults.
                if (((heightChanged || widthChanged) && oldW != 0) || _furnaceSettings.DefaultFurnaceSettings)
                {
                    ResetTrapezoid(oldW, oldH);
                }
                
                var pointsCount = BatchArea.Count;
                _furnaceSettings.DefaultFurnaceSettings = false;

                // Unless the trapezoid lies entirely past the right and bottom edges, each corner
                // beyond an edge is pulled one pixel inside it. For example, at width 640 an X of
                // 700 becomes 639.
                if (!(BatchArea[0].X >= rotatedWidth && BatchArea[1].X >= rotatedWidth && BatchArea[1].Y >= rotatedHeight && BatchArea[2].Y >= rotatedHeight))
                {
                    for (var i = 0; i < pointsCount; i++)
                    {
                        if (BatchArea[i].X >= rotatedWidth)
                        {
                            BatchArea[i] = new Point(rotatedWidth - 1, BatchArea[i].Y);
                        }
                        if (BatchArea[i].Y >= rotatedHeight)
                        {
                            BatchArea[i] = new Point(BatchArea[i].X, rotatedHeight - 1);
                        }
                    }
                }
                
                // Each ignore list must hold exactly two points; any other count is replaced by
                // two parked points, which the checks below then move to their defaults.
                if (BottomLeftIgnorePoints.Count != 2) {
                    BottomLeftIgnorePoints.Clear();
                    BottomLeftIgnorePoints.Add(new Point(rotatedWidth + 100, rotatedHeight + 100));
                    BottomLeftIgnorePoints.Add(new Point(rotatedWidth + 100, rotatedHeight + 100));
                }
                // Left defaults for 640×480: the first point goes to (0,360) and the second to
                // (160,480), covering the bottom-left corner.
                if (BottomLeftIgnorePoints[0].X > rotatedWidth) {
                    BottomLeftIgnorePoints[0] = new Point(0, BottomLeftIgnorePoints[0].Y);
                }
                if (BottomLeftIgnorePoints[0].Y > rotatedHeight) {
                    BottomLeftIgnorePoints[0] = new Point(BottomLeftIgnorePoints[0].X, rotatedHeight / 4 * 3);
                }
                if (BottomLeftIgnorePoints[1].X > rotatedWidth) {
                    BottomLeftIgnorePoints[1] = new Point(rotatedWidth / 4, BottomLeftIgnorePoints[1].Y);
                }
                if (BottomLeftIgnorePoints[1].Y > rotatedHeight) {
                    BottomLeftIgnorePoints[1] = new Point(BottomLeftIgnorePoints[1].X, rotatedHeight);
                }

                
                if (BottomRightIgnorePoints.Count != 2) {
                    BottomRightIgnorePoints.Clear();
                    BottomRightIgnorePoints.Add(new Point(rotatedWidth + 100, rotatedHeight + 100));
                    BottomRightIgnorePoints.Add(new Point(rotatedWidth + 100, rotatedHeight + 100));
                }
                // Right defaults for 640×480: the first point goes to (640,360) and the second to
                // (480,480), covering the bottom-right corner.
                if (BottomRightIgnorePoints[0].X > rotatedWidth) {
                    BottomRightIgnorePoints[0] = new Point(rotatedWidth, BottomRightIgnorePoints[0].Y);
                }
                if (BottomRightIgnorePoints[0].Y > rotatedHeight) {
                    BottomRightIgnorePoints[0] = new Point(BottomRightIgnorePoints[0].X, rotatedHeight / 4 * 3);
                }
                if (BottomRightIgnorePoints[1].X > rotatedWidth) {
                    BottomRightIgnorePoints[1] = new Point(rotatedWidth / 4 * 3, BottomRightIgnorePoints[1].Y);
                }
                if (BottomRightIgnorePoints[1].Y > rotatedHeight) {
                    BottomRightIgnorePoints[1] = new Point(BottomRightIgnorePoints[1].X, rotatedHeight);
                }

                // A flame rectangle that does not fit the image is replaced by a fixed rectangle
                // that does not depend on the image size.
                if (LeftFlameArea.Right > rotatedWidth || LeftFlameArea.Bottom > rotatedHeight) {
                    LeftFlameArea = new Rect(100, 100, 100, 300);
                    RaisePropertyChanged(nameof(LeftFlameArea));
                }
                if (RightFlameArea.Right > rotatedWidth || RightFlameArea.Bottom > rotatedHeight) {
                    RightFlameArea = new Rect(500, 100, 100, 300);
                    RaisePropertyChanged(nameof(RightFlameArea));
                }
                // Re-reads the shared counter, in case it changed while the pane was being
                // rebuilt.
                ReversalLoggingCounter = _reversalCounterTag.GetValue<int>();
                
                RaisePropertyChanged(nameof(BatchArea));
                RaisePropertyChanged(nameof(BottomLeftIgnorePoints));
                RaisePropertyChanged(nameof(BottomRightIgnorePoints));
                RaisePropertyChanged(nameof(MarkerLines));
                RaisePropertyChanged(nameof(ReversalLoggingCounter));
                RaisePropertyChanged(nameof(TargetBatchLine));
                RaisePropertyChanged(nameof(SelectedProjectionDistance));

            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error initialising point areas", ex, nameof(InitialiseAllRadDiagramItems));
            }
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>Applies the current settings Configuration to the active Configuration</summary>
        private void OnApply()
        {
            // Settings are written only when validation passes; on failure ErrorStatus holds the
            // message and the dialog stays open.
            if (Validate())
            {
                SaveSettings();
            }
        }

        /// <summary>Saves the Configuration</summary>
        private void OnSave()
        {
            if (Validate())
            {
                SaveSettings();
                // The dialog closes only after a successful save.
                OnCloseRequest(true);
            }
        }

        /// <summary>Closes the configuration dialog</summary>
        private void OnCancel()
        {
            // Closes without calling SaveSettings.
            OnCloseRequest(false);
        }

        /// <summary>Loads the current Configuration from the JSON File</summary>
        private void LoadSettings()
        {
            //TEXTFILE LOGGING
            _reversalCounterTag = _tagStore.GetTag(_loggingReversalCounterTagId);
            // The counter tag is fetched before any property setter runs, because the
            // ReversalLoggingCounter setter writes to it.
            ReversalLoggingCounter = _reversalCounterTag.GetValue<int>();
            // All settings from the GlassFurnaceSettings class
            FurnaceSettingVersion = _furnaceSettings.FurnaceSettingsVersion;
            FurnaceLength = _furnaceSettings.FurnaceLength;
            FurnaceWidth = _furnaceSettings.FurnaceWidth;
            // Only the two known flame modes set a flag; a stored mode that is neither leaves both
            // flags false.
            IsFlameAlternating = _furnaceSettings.FlameMode == GlassFlameMode.Alternating;
            IsFlameContinuous = _furnaceSettings.FlameMode == GlassFlameMode.Continuous;
            FlameDetectionType = _furnaceSettings.FlameDetectionType;
            FlowDirection = _furnaceSettings.FlowDirection;
            IsFlameFrameFilter = _furnaceSettings.FlameFilterMode == GlassFlameFilterMode.Frame;
            IsFlamePixelFilter = _furnaceSettings.FlameFilterMode == GlassFlameFilterMode.Pixel;
            FlameFilterThreshold = _furnaceSettings.FlameFilterThreshold;
            LeftFlameArea = _furnaceSettings.LeftFlameArea;
            RightFlameArea = _furnaceSettings.RightFlameArea;
            IsBatchSaved = _furnaceSettings.IsBatchSaved;
            // A stored period under 10 seconds would show the range warning here and leave the
            // field at its previous value.
            FrameSavePeriod = _furnaceSettings.FrameSavePeriod;
            HistoricalWaitTime = _furnaceSettings.HistoricalWaitTime;
            FlameBurpTimeout = _furnaceSettings.FlameBurpTimeout;
            BatchOffset = _furnaceSettings.BatchOffsetC;
            BatchRange = _furnaceSettings.BatchRangeC;
            _batchVM.ColCount = _furnaceSettings.ColCount;
            _batchVM.RowCount = _furnaceSettings.RowCount;
            // The batch area and ignore points are assigned before DeviceName, because the
            // DeviceName setter can rebuild the pane and read them.
            BatchArea = _furnaceSettings.BatchArea;
            IgnoreCorners = _furnaceSettings.IgnoreCorners;
            BottomLeftIgnorePoints = _furnaceSettings.BottomLeftIgnorePoints;
            BottomRightIgnorePoints = _furnaceSettings.BottomRightIgnorePoints;
            DeviceName = _furnaceSettings.CameraName;
            ModelName = _furnaceSettings.SelectedModelName;
            MarkerLines = _furnaceSettings.MarkerLinesDistances;
            BatchLinePercent = _furnaceSettings.BatchLinePercent;
            TargetBatchLine = _furnaceSettings.TargetBatchLine;
            ReversalLoggingCounter = _reversalCounterTag.GetValue<int>();
            SelectedReversalAnalysisLoggingFormat = (int)_furnaceSettings.SelectedReversalAnalysisLoggingFormat;
            ShowBatchline = _furnaceSettings.ShowBatchline;
            ShowTargetline = _furnaceSettings.ShowTargetline;
            ShowMarkerlines = _furnaceSettings.ShowMarkerlines;
            CameraView = _furnaceSettings.CameraView;
            BatchView = _furnaceSettings.BatchView;
            SegmentationSliderTicks = 60; // Hardcoded to 60, since the slider ranges from 20 to 80
            // The stored confidence is a fraction: 0.25 shows as 80 - 25 = 55. The int cast
            // truncates, so 0.255 shows as 54.
            SelectedModelConfidenceLevel = (int)((80f - (_furnaceSettings.SelectedModelConfidenceLevel * 100)));
            EnableWallMeasurement = _furnaceSettings.EnableWallMeasurement;
            SelectedProjectionDistance = _furnaceSettings.SelectedProjectionDistance;
            WarningPercentTargetline = _furnaceSettings.WarningPercentTargetline;
            AlarmPercentTargetline = _furnaceSettings.AlarmPercentTargetline;
            SelectedDeviceChanged = _furnaceSettings.SelectedDeviceChanged;
            _batchVM.SetBatchCells(_furnaceSettings.BatchCells);
        }

        /// <summary>Saves the Configuration</summary>
        private void SaveSettings()
        {
            // Compared before CameraName is overwritten, so it records whether this save switches
            // the camera.
            SelectedDeviceChanged = _furnaceSettings.CameraName != DeviceName;
            _furnaceSettings.CameraName = DeviceName;
            _furnaceSettings.ImageRotation = (int) VideoZoomControlVM.ImageRotation;
            _furnaceSettings.FurnaceLength = FurnaceLength;
            _furnaceSettings.FurnaceWidth = FurnaceWidth;
            _furnaceSettings.FurnaceSettingsVersion = FurnaceSettingVersion;
            // Any state other than alternating is stored as Continuous, and any filter other than
            // frame as Pixel.
            if (IsFlameAlternating) {
                _furnaceSettings.FlameMode = GlassFlameMode.Alternating;
            }
            else {
                _furnaceSettings.FlameMode = GlassFlameMode.Continuous;
            }
            if (IsFlameFrameFilter) {
                _furnaceSettings.FlameFilterMode = GlassFlameFilterMode.Frame;
            }
            else {
                _furnaceSettings.FlameFilterMode = GlassFlameFilterMode.Pixel;
            }
            _furnaceSettings.FlameDetectionType = FlameDetectionType;
            _furnaceSettings.FlowDirection = FlowDirection;
            _furnaceSettings.FlameFilterThreshold = FlameFilterThreshold;
            _furnaceSettings.LeftFlameArea = LeftFlameArea;
            _furnaceSettings.RightFlameArea = RightFlameArea;
            _furnaceSettings.BatchOffsetC = BatchOffset;
            _furnaceSettings.BatchRangeC = BatchRange;
            _furnaceSettings.ColCount = _batchVM.ColCount;
            _furnaceSettings.RowCount = _batchVM.RowCount;
            _furnaceSettings.BatchArea = BatchArea;
            _furnaceSettings.IgnoreCorners = IgnoreCorners;
            _furnaceSettings.BottomLeftIgnorePoints = BottomLeftIgnorePoints;
            _furnaceSettings.BottomRightIgnorePoints = BottomRightIgnorePoints;
            _furnaceSettings.IsBatchSaved = IsBatchSaved;
            _furnaceSettings.FrameSavePeriod = FrameSavePeriod;
            _furnaceSettings.HistoricalWaitTime = HistoricalWaitTime;
            _furnaceSettings.FlameBurpTimeout = FlameBurpTimeout;
            _furnaceSettings.BatchCells = _batchVM.GetBatchCells();
            _furnaceSettings.SelectedModelName = ModelName;
            _furnaceSettings.BatchLinePercent = BatchLinePercent;
            _furnaceSettings.PaletteSettings = _displaySettings.PaletteSettings;
            _furnaceSettings.MarkerLinesDistances = MarkerLines;
            _furnaceSettings.TargetBatchLine = TargetBatchLine;
            _furnaceSettings.ReversalLoggingCounter = ReversalLoggingCounter;
            // The shared tag gets the same counter as the stored settings.
            _reversalCounterTag.SetValue(ReversalLoggingCounter);
            _furnaceSettings.SelectedReversalAnalysisLoggingFormat = (LoggingFileExtensions)SelectedReversalAnalysisLoggingFormat;
            _furnaceSettings.ShowTargetline = ShowTargetline;
            _furnaceSettings.ShowBatchline = ShowBatchline;
            _furnaceSettings.ShowMarkerlines = ShowMarkerlines;
            _furnaceSettings.CameraView = CameraView;
            _furnaceSettings.BatchView = BatchView;
            // Inverse of the LoadSettings mapping: a slider value of 55 stores (80 - 55) / 100 =
            // 0.25.
            _furnaceSettings.SelectedModelConfidenceLevel = ((80 - SelectedModelConfidenceLevel) / 100.0f);
            _furnaceSettings.SelectedProjectionDistance = SelectedProjectionDistance;
            _furnaceSettings.EnableWallMeasurement = EnableWallMeasurement;
            _furnaceSettings.WarningPercentTargetline = WarningPercentTargetline;
            _furnaceSettings.AlarmPercentTargetline = AlarmPercentTargetline;
            _furnaceSettings.SelectedDeviceChanged = SelectedDeviceChanged;

            // The whole settings object is serialised with AsString and stored under the key
            // "GlassFurnaceSettings".
            var setting = new SimpleConfiguration("GlassFurnaceSettings", _furnaceSettings.AsString());
            ru.ApplicationSettings.UpdateSetting(setting);
            ru.ApplicationSettings = ru.ApplicationSettings; // ReKey
        }

        /// <summary>Validates the settings Configuration</summary>
        /// <returns>Whether the Configuration is valid or not</returns>
        private bool Validate()
        {
            // Cleared first so a message from an earlier failed attempt does not remain after a
            // valid one.
            ErrorStatus = string.Empty;
            // Only IO flame detection has a precondition: both the left and the right flame tags
            // must be bound to an IO pair.
            if (FlameDetectionType == GlassFlameDetectionType.IO) {
                var _legacyIO = CommonServiceLocator.ServiceLocator.Current.GetInstance<IOServer>();
                bool isValidLeftIOPair = _legacyIO.CheckIfTagIsBindedToIOPair(_isLeftFlameActiveTagID);
                bool isValidRightIOPair = _legacyIO.CheckIfTagIsBindedToIOPair(_isRightFlameActiveTagID);

                if (!(isValidLeftIOPair && isValidRightIOPair)) {
                    ErrorStatus = StringResources.GlassConfiguration_Validation_Error_IO;
                    return false;
                }
            }
            return true;
        }
        #endregion Private Methods

        #region IDisposable implementation

        public override void Dispose()
        {
            // Repeated calls do nothing after the first.
            if (!_disposed)
            {
                _disposed = true;

                if (_videoReceiver != null)
                {
                    _videoReceiver.Dispose();
                    _videoReceiver = null;
                }

                if (RoiControlVM != null)
                {
                    RoiControlVM.Dispose();
                    RoiControlVM = null;
                }

                // Removing both handlers stops video-server changes and later timer ticks from
                // reaching this instance before the base class disposes its own state.
                _videoService.VideoServerChanged -= VideoService_VideoServerChanged;
                _timer.Elapsed -= Timer_Elapsed;
                base.Dispose();
            }
        }

        #endregion IDisposable implementation
    }

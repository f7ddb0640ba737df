#region Namespaces

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.Tags;
using DalneTec.UI.Wpf.D2D;
using DalneTec.UI.Wpf.D2D.Roi;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Enums;
using DalneTec.UI.Wpf.Interfaces;
using DalneTec.UI.Wpf.VideoDisplay.Events;
using DalneTec.UI.Wpf.ViewModels;
using DalneTec.UI.Wpf.Resources;
using Telerik.Windows.Controls;

#endregion Namespaces

namespace DalneTec.UI.Wpf.VideoDisplay
{
    public class VideoDisplayControlVM : MessageViewModel,
        IVideoObserver, IVideoDisplayPluginHost, ISlowObserver<Tag>
    {
        /// <summary>
        /// Event to trigger the Full Screen
        /// </summary>
        public event EventHandler ShowFullScreen;

        #region Private Members

        /// <summary>
        /// Video Service to control the video Data
        /// </summary>
        private readonly VideoService _videoService;

        /// <summary>
        /// DeviceConfiguration information
        /// </summary>
        private readonly DeviceConfiguration _deviceConfiguration;

        /// <summary>
        /// Video Display Control Settings from My Settings
        /// </summary>
        private VideoDisplayControlSettingsBase _displaySettings;

        /// <summary>
        /// The current receiver
        /// </summary>
        private IDisposable _videoReceiver;

        /// <summary>
        /// Subscription to new tag data.
        /// </summary>
        private readonly IDisposable _tagSubscription;

        /// <summary>
        /// Device service.
        /// </summary>
        private readonly DeviceService _deviceService;

        /// <summary>
        /// The main thermal image layer
        /// </summary>
        private ThermalImageLayer _thermalLayer;

        /// <summary>
        /// The most recent frame
        /// </summary>
        private ImageFrame _currentFrame;

        /// <summary>
        /// List of available control plugins
        /// </summary>
        private readonly List<IVideoDisplayPlugin> _plugins = new List<IVideoDisplayPlugin>();

        /// <summary>
        /// Roi Control Plugin
        /// </summary>
        private readonly RoiControlPlugin _roiControlPlugin;

        /// <summary>
        /// Recording Plugin
        /// </summary>
        private readonly RecordingControlPlugin _recordingControlPlugin;

        /// <summary>
        /// Playback Plugin
        /// </summary>
        private readonly PlaybackControlPlugin _playbackControlPlugin;

        /// <summary>
        /// Palette Control Visual
        /// </summary>
        private readonly PaletteControlPlugin _paletteControlPlugin;

        /// <summary>
        /// Camera Control Plugin
        /// </summary>
        private readonly CameraControlPlugin _cameraControlPlugin;

        /// <summary>
        /// Full-Screen Plugin
        /// </summary>
        private readonly FullScreenViewPlugin _fullScreenViewPlugin;

        /// <summary>
        /// Analysis Grid Control Plugin
        /// </summary>
        private readonly AnalysisGridControlPlugin _analysisGridControlPlugin;

        /// <summary>
        /// Zoom Rotate Plugin Control
        /// </summary>
        private readonly ZoomRotatePlugin _zoomRotatePlugin;

        /// <summary>
        /// The lock object for frame updates to the display
        /// </summary>
        private readonly object _updateLock = new object();

        /// <summary>
        /// The last held lock on the current frame
        /// </summary>
        private int _frameLockId = -1;

        /// <summary>
        /// The configuration number for the locked ROI configuration
        /// </summary>
        private int _loadedUserRoi = -1;

        /// <summary>
        /// Determines if the Settings button should be shown on the recording control
        /// </summary>
        private bool _settingIcon;

        /// <summary>
        /// The margin distance.
        /// </summary>
        private const int Margin = 10;

        /// <summary>
        /// Determines whether the ROI label editor dialog is shown
        /// </summary>
        private bool _showRoiLabelEditor;

        /// <summary>
        /// The ROI label editor view
        /// </summary>
        private RoiLabelControlViewModel _roiLabelControlVM;

        /// <summary>
        /// Determines whether the ROI selection editor dialog is shown
        /// </summary>
        private bool _showRoiSelectionEditor;

        /// <summary>
        /// The ROI selection editor view
        /// </summary>
        private RoiSelectionControlViewModel _roiSelectionControlVM;

        /// <summary>
        /// Visual element
        /// </summary>
        private Visual _visualElement;

        /// <summary>
        /// Any external tag names that HMI is interested in and no one else
        /// </summary>
        public readonly Dictionary<string, TagNamesEnum> _tagNames = new Dictionary<string, TagNamesEnum>();

        /// <summary>
        /// Fast lookup for plugin IDs
        /// </summary>
        private readonly Dictionary<Type, IVideoDisplayPlugin> _pluginByType = new Dictionary<Type, IVideoDisplayPlugin>();

        /// <summary>
        /// Is Connected
        /// </summary>
        private bool _isConnected;

        /// <summary>
        /// Determines whether Control is enabled
        /// </summary>
        private bool _isControlEnabled;

        /// <summary>
        /// Determines where display connection problem.
        /// </summary>
        private bool _isConnectionError;

        /// <summary>
        /// The rendered width of the scrollable area of the bottom plugins
        /// </summary>
        private double _bottomPluginScrollableAreaWidth = double.PositiveInfinity;

        #endregion Private Members

        #region Constructor(s)

        /// <summary>
        /// Instantiates a new instance of <see cref="VideoDisplayControlVM"/>.
        /// </summary>
        /// <param name="deviceName">The name of the device that this control represents</param>
        /// <param name="viewId">The view id for this control</param>
        /// <param name="viewType">The view type for this control</param>
        public VideoDisplayControlVM(string deviceName, string viewId, DisplayView viewType)
            : base(true)
        {
            DeviceName = deviceName;
            ViewId = viewId;
            ViewType = viewType;

            _deviceService = ServiceLocator.Current.GetInstance<DeviceService>();
            DisplaySettings = VideoDisplayLiveControlSettings.FromString(ru.DisplaySettings
                .GetControlSetting(ViewId).Value);

            _deviceConfiguration = _deviceService.GetDeviceConfiguration(DeviceName);
            IPAddress = _deviceConfiguration.IPAddress?.ToString() ?? string.Empty;

            InitializeThermalImageLayer(DeviceName);
            InitializePlugins();

            _videoService = ServiceLocator.Current.GetInstance<VideoService>();
            _videoService.VideoServerChanged += VideoService_VideoServerChanged;
            _thermalLayer.OnCursorChanged += ThermalLayer_OnCursorChanged;
            _thermalLayer.OnLayoutChanged += ThermalLayer_OnLayoutChanged;
            _thermalLayer.OnMouseIdleUpdated += ThermalLayer_OnMouseIdleUpdate;

            //externally relevant tags.
            var tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            _tagSubscription = tagStore.Subscribe(this);

            if (GetPlugin(out _roiControlPlugin))
            {
                _roiControlPlugin.RoiConfiguration = _deviceConfiguration.RoiConfiguration;
                _roiControlPlugin.RoiSettings = _displaySettings.RoiSettings;
                _roiControlPlugin.IsIconChecked = _displaySettings.ShowRoiPanel;
                _roiControlPlugin.RoiSettingsChanged += RoiControlVM_RoiSettingsChanged;
                _roiControlPlugin.RoiLabelSelectionChanged += RoiControlVM_IsRoiLabelSelectionChanged;
                _roiControlPlugin.SingleRoiSelected += RoiControlVM_IsRoiSelectionChanged;
                _roiControlPlugin.SelectedRoiManipulated += RoiControlPlugin_SelectedRoiManipulated;
            }

            if (GetPlugin(out _zoomRotatePlugin))
            {
                _zoomRotatePlugin.IsIconChecked = _displaySettings.ShowZoomPanel;
            }

            if (GetPlugin(out _recordingControlPlugin))
            {
                _recordingControlPlugin.ViewID = viewId;
            }

            GetPlugin(out _playbackControlPlugin);

            if (GetPlugin(out _paletteControlPlugin))
            {
                _paletteControlPlugin.RefreshPalette();
            }

            GetPlugin(out _cameraControlPlugin);

            if (GetPlugin(out _fullScreenViewPlugin))
            {
                _fullScreenViewPlugin.FullScreenButtonClick += FullScreenViewPlugin_FullScreenButtonClick;
            }

            if (GetPlugin(out _analysisGridControlPlugin))
            {
                _analysisGridControlPlugin.DisplayControlViewId = ViewId;
            }

            if (GetPlugin(out _playbackControlPlugin))
            {
                _playbackControlPlugin.PropertyChanged += PlaybackControlPlugin_PropertyChanged;
            }

            RaisePropertyChanged(nameof(D2DLayers));

            InitializeTagNames();
            SetVideoReceiver();
        }

        /// <summary>
        /// Initializes the thermal image D2D layer
        /// </summary>
        /// <param name="deviceName">The device to associate with the thermal image layer</param>
        private void InitializeThermalImageLayer(string deviceName)
        {
            var layers = new D2DLayerCollection();

            _thermalLayer = new ThermalImageLayer
            {
                Visible = true,
                DeviceName = deviceName
            };

            layers.Add(_thermalLayer);

            D2DLayers = layers;
        }

        /// <summary>
        /// Initializes the control layers
        /// </summary>
        private void InitializePlugins()
        {
            var controlPluginFactory = new PluginFactory();

            var plugins = controlPluginFactory.CreatePlugins(DisplaySettings, _deviceConfiguration, ViewId, ViewType);
            foreach (var plugin in plugins.ToList())
            {
                AddPlugin(plugin);
            }

            var waterMark = WaterMarkLayer.Create(ru.ApplicationSettings.IsBasicMode);
            if (waterMark != null)
            {
                D2DLayers.Add(waterMark);
            }
        }

        #endregion Constructor(s)

        #region Public Properties

        /// <summary>
        /// Gets the device name
        /// </summary>
        public string DeviceName
        {
            get;
            private set;
        }

        /// <summary>
        /// Control Setting property into the VideoDisplayControlVM instance.
        /// </summary>
        public VideoDisplayControlSettingsBase DisplaySettings
        {
            get { return _displaySettings; }
            private set
            {
                _displaySettings = value;
            }
        }

        /// <summary>
        /// Gets all available display plugins
        /// </summary>
        public ObservableCollection<IVideoDisplayPlugin> PluginIconList { get; } = new ObservableCollection<IVideoDisplayPlugin>();

        /// <summary>
        /// Gets all available right floating content plugins
        /// </summary>
        public ObservableCollection<Visual> RightFloatingPluginContent { get; } = new ObservableCollection<Visual>();

        /// <summary>
        /// Gets all available right plugins that span the same height as image
        /// </summary>
        public ObservableCollection<Visual> RightPluginContent { get; } = new ObservableCollection<Visual>();

        /// <summary>
        /// Gets all available right plugins that span the full height of the display
        /// </summary>
        public ObservableCollection<Visual> RightFullHeightPluginContent { get; } = new ObservableCollection<Visual>();

        /// <summary>
        /// Gets all available bottom plugins
        /// </summary>
        public ObservableCollection<Visual> BottomPluginContent { get; } = new ObservableCollection<Visual>();

        /// <summary>
        /// Gets the collection of included D2D layers
        /// </summary>
        ID2DLayerCollection IVideoDisplayPluginHost.DisplayLayers => D2DLayers;

        /// <summary>
        /// Gets or sets whether the video receiver is disabled
        /// </summary>
        public bool DisableVideoReceiver { get; set; }

        /// <summary>
        /// Gets the current frame
        /// </summary>
        public ImageFrame CurrentFrame => _currentFrame;

        /// <summary>
        /// Determines whether the recording control is in player view
        /// </summary>
        public bool IsPlayerView => ViewType == DisplayView.ImagerPlayer;

        /// <summary>
        /// Determines whether the setting button should be visible or not
        /// </summary>
        public bool SettingIcon
        {
            get => _settingIcon;
            set
            {
                _settingIcon = value;
                if (_recordingControlPlugin != null)
                {
                    _recordingControlPlugin.IsSettingIconVisible = _settingIcon;
                }
            }
        }

        public void AddPlugin(IVideoDisplayPlugin plugin)
        {
            _plugins.Add(plugin);
            _pluginByType[plugin.GetType()] = plugin;
            plugin.PluginHost = this;
            PluginIconList.Add(plugin);

            switch (plugin.ContentLocation)
            {
                case PluginContentLocation.Right:
                    RightPluginContent.Add((Visual)plugin.PluginContent);
                    break;

                case PluginContentLocation.RightFloating:
                    RightFloatingPluginContent.Add((Visual)plugin.PluginContent);
                    break;

                case PluginContentLocation.RightFullHeight:
                    RightFullHeightPluginContent.Add((Visual)plugin.PluginContent);
                    break;

                case PluginContentLocation.Bottom:
                    BottomPluginContent.Add((Visual)plugin.PluginContent);
                    break;
            }
        }

        /// <summary>
        /// Raise binding updates for playback file info text when plugin's info
        /// property changes
        /// </summary>
        private void PlaybackControlPlugin_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PlaybackControlPlugin.FileInfoText))
            {
                RaisePropertyChanged(nameof(PlaybackFileInfoText));
            }
        }

        internal void ApplyPlaybackMetadataToActivePipeline(PaletteSettings paletteSettings, RoiConfiguration roiConfiguration, bool loadPalette, bool loadRoi, string targetDeviceName)
        {
            if (loadRoi && roiConfiguration != null)
            {
                var roiDeviceName = string.IsNullOrWhiteSpace(targetDeviceName)
                    ? DeviceName
                    : targetDeviceName;

                _roiControlPlugin?.RoiConfiguration?.ImportRois(roiConfiguration, roiDeviceName);
                _displaySettings.RoiConfiguration.ImportRois(roiConfiguration, roiDeviceName);
            }

            if (loadPalette && paletteSettings != null)
            {
                if (_paletteControlPlugin != null)
                {
                    _paletteControlPlugin.ImportPaletteSettings(paletteSettings);
                }
                else
                {
                    CopyPaletteSettings(_displaySettings.PaletteSettings, paletteSettings);
                }
            }
        }

        private static void CopyPaletteSettings(PaletteSettings target, PaletteSettings source)
        {
            target.PaletteState = source.PaletteState;
            target.PaletteRangeMinC = source.PaletteRangeMinC;
            target.PaletteRangeMaxC = source.PaletteRangeMaxC;
            target.SelectedPalette = source.SelectedPalette;
            target.IsPaletteInverted = source.IsPaletteInverted;
            target.SplitTopLevel = source.SplitTopLevel;
            target.SplitMidLevel = source.SplitMidLevel;
            CopyIsotherm(target.IsothermColor1, source.IsothermColor1);
            CopyIsotherm(target.IsothermColor2, source.IsothermColor2);
            CopyIsotherm(target.IsothermColor3, source.IsothermColor3);
            CopyIsotherm(target.IsothermColor4, source.IsothermColor4);
            CopyIsotherm(target.IsothermColor5, source.IsothermColor5);
        }

        private static void CopyIsotherm(IsothermColorSettings target, IsothermColorSettings source)
        {
            target.IsEnabled = source.IsEnabled;
            target.Color = source.Color;
            target.Min = source.Min;
            target.Max = source.Max;
        }

        /// <summary>
        /// Pushes and image frame into the display
        /// </summary>
        /// <param name="frame">The new frame</param>
        public void PushImageFrame(ImageFrame frame)
        {
            lock (_updateLock)
            {
                var tmp = frame.LockBuffers();
                _currentFrame?.ReleaseLock(_frameLockId);
                _currentFrame = frame;
                _frameLockId = tmp;

                for (var i = 0; i < _plugins.Count; i++)
                {
                    _plugins[i].OnNewFrame(frame);
                }

                _thermalLayer.SetThermalImage(frame);
            }
        }

        /// <summary>
        /// Gets or sets the device Ip address.
        /// </summary>
        public string IPAddress { get; private set; }

        /// <summary>
        /// Gets the text to display for the file information in the Playback control
        /// </summary>
        public string PlaybackFileInfoText => _playbackControlPlugin?.FileInfoText ?? string.Empty;

        /// <summary>
        /// Gets the palette control plugin
        /// </summary>
        public IVideoDisplayPlugin Palette => _paletteControlPlugin;

        /// <summary>
        /// Gets the recording control plugin
        /// </summary>
        public IVideoDisplayPlugin Record => _recordingControlPlugin;

        /// <summary>
        /// Get the viewId
        /// </summary>
        public string ViewId { get; private set; }

        /// <summary>
        /// Gets the display view type
        /// </summary>
        public DisplayView ViewType { get; private set; }

        /// <summary>
        /// Gets the collection of included D2D layers
        /// </summary>
        public D2DLayerCollection D2DLayers { get; private set; }

        /// <summary>
        /// Determines whether the ROI label editor dialog is shown
        /// </summary>
        public bool ShowRoiLabelEditor
        {
            get => _showRoiLabelEditor;
            set
            {
                _showRoiLabelEditor = value;
                RaisePropertyChanged(nameof(ShowRoiLabelEditor));
            }
        }

        /// <summary>
        /// Gets the ROI label editor view
        /// </summary>
        public RoiLabelControlViewModel RoiLabelControlVM
        {
            get => _roiLabelControlVM;
            set
            {
                _roiLabelControlVM = value;
                RaisePropertyChanged(nameof(RoiLabelControlVM));
            }
        }

        /// <summary>
        /// Determines whether the ROI selection editor dialog is shown
        /// </summary>
        public bool ShowRoiSelectionEditor
        {
            get => _showRoiSelectionEditor;
            set
            {
                _showRoiSelectionEditor = value;
                RaisePropertyChanged(nameof(ShowRoiSelectionEditor));
            }
        }

        /// <summary>
        /// Gets the ROI selection editor view
        /// </summary>
        public RoiSelectionControlViewModel RoiSelectionControlVM
        {
            get => _roiSelectionControlVM;
            set
            {
                _roiSelectionControlVM = value;
                RaisePropertyChanged(nameof(RoiSelectionControlVM));
            }
        }

        /// <summary>
        /// Gets the visual element that displays the video and additional information.
        /// </summary>
        public Visual VisualElement
        {
            get { return _visualElement; }
            set
            {
                _visualElement = value;

                if (_recordingControlPlugin != null)
                {
                    _recordingControlPlugin.VisualElement = value;
                }
            }
        }

        /// <summary>
        /// Gets the rendered width of the scrollable area in <see cref="BottomPluginContent"/>
        /// </summary>
        public double BottomPluginScrollableAreaWidth
        {
            get => _bottomPluginScrollableAreaWidth;
            private set
            {
                if (Math.Abs(_bottomPluginScrollableAreaWidth - value) > 0.001)
                {
                    _bottomPluginScrollableAreaWidth = value;
                    RaisePropertyChanged(nameof(BottomPluginScrollableAreaWidth));
                }
            }
        }

        /// <summary>
        /// Gets or sets the value whether the device is connected.
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                _isConnected = value;
                IsControlEnabled = _isDeviceEnabled && _isConnected;
                IsConnectionError = _isDeviceEnabled && !_isConnected;
            }
        }

        /// <summary>
        /// Gets or sets the value whether the device is enabled or not.
        /// </summary>
        public bool IsDeviceEnabled
        {
            get => _isDeviceEnabled;
            set
            {
                _isDeviceEnabled = value;
                RaisePropertyChanged(nameof(IsDeviceEnabled));
                IsControlEnabled = _isDeviceEnabled && _isConnected;
                IsConnectionError = _isDeviceEnabled && !_isConnected;
            }
        }

        /// <summary>
        /// Gets the text describing the connection status.
        /// </summary>
        public string ConnectionStatusText
        {
            get
            {
                if (_connectionStatus == "Connecting")
                    return StringResources.Device_EstablishingConnection;

                return StringResources.System5_NoConnection;
            }
        }

        /// <summary>
        /// Gets or sets the value whether control is enabled or disabled.
        /// </summary>
        public bool IsControlEnabled
        {
            get => _isControlEnabled;
            set
            {
                _isControlEnabled = value;
                RaisePropertyChanged(nameof(IsControlEnabled));
            }
        }

        /// <summary>
        /// Gets or sets the value whether connection is error or not.
        /// </summary>
        public bool IsConnectionError
        {
            get => _isConnectionError;
            set
            {
                _isConnectionError = value;
                RaisePropertyChanged(nameof(IsConnectionError));
            }
        }

        private bool _isDeviceEnabled = true;

        /// <summary>
        /// Connection status.
        /// </summary>
        public string ConnectionStatus
        {
            get => _connectionStatus;
            set
            {
                _connectionStatus = value;
                RaisePropertyChanged(nameof(ConnectionStatusText));
            }
        }

        private string _connectionStatus = string.Empty;

        /// <summary>
        /// Gets or sets the recording control window's margin.
        /// This can be used to position the docked window inside the display.
        /// </summary>
        public Thickness RecordingControlMargin
        {
            get => _margin;
            set
            {
                if (_margin != value)
                {
                    _margin = value;
                    RaisePropertyChanged(nameof(RecordingControlMargin));
                }
            }
        }
        private Thickness _margin = new Thickness (Margin, Margin, Margin, Margin);

        #endregion Public Properties

        #region Public Methods

        public void UpdateVideoFrame(ImageFrame imageFrame)
        {
            lock (_updateLock)
            {
                var tmp = imageFrame.LockBuffers();
                _currentFrame?.ReleaseLock(_frameLockId);
                _currentFrame = imageFrame;
                _frameLockId = tmp;

                for (var i = 0; i < _plugins.Count; i++)
                {
                    _plugins[i].OnNewFrame(imageFrame);
                }

                _thermalLayer.SetThermalImage(imageFrame);
            }
        }

        /// <summary>
        /// Captures the current thermal image to disk
        /// </summary>
        /// <param name="imageSaveFilePath">The Image file path</param>
        /// <param name="imageFormat">The image format</param>
        public void CaptureImage(string imageSaveFilePath, FrameImageFormat imageFormat)
        {
            _recordingControlPlugin?.CaptureImage(imageSaveFilePath, imageFormat);
        }

        /// <summary>
        /// Notification from the <see cref="ISlowObserver{T}"/>
        /// </summary>
        /// <param name="tag">Data values.</param>
        public void OnNext(Tag tag)
        {
            if (DeviceName != tag.Id.DeviceName)
            {
                return;
            }
            if (_tagNames.TryGetValue(tag.Id.TagName, out var tagEnum))
            {
                switch (tagEnum)
                {
                    case TagNamesEnum.IsConnected:
                        IsConnected = tag.GetValue<bool>();
                        break;
                    case TagNamesEnum.IsDeviceEnabled:
                        IsDeviceEnabled = tag.GetValue<bool>();
                        break;
                    case TagNamesEnum.ConnectionStatus:
                        ConnectionStatus = tag.GetValue<string>();
                        break;
                    case TagNamesEnum.DetectorAlarm:
                        if (_cameraControlPlugin is not null)
                        {
                            _cameraControlPlugin.DetectorAlarmStatus = (AlarmStatus)tag.GetValue<int>();
                        }
                        break;
                    case TagNamesEnum.NUCInhibit:
                        _cameraControlPlugin?.UpdateNUCInhibitFromTag(tag.GetValue<bool>());
                        break;
                    case TagNamesEnum.IsPlaying:
                        if (_recordingControlPlugin is not null)
                        {
                            _recordingControlPlugin.IsPlaying = tag.GetValue<bool>();
                        }
                        break;
                    case TagNamesEnum.IsVideoRecording:
                        var isVideoRecording = tag.GetValue<bool>();
                        _recordingControlPlugin?.VideoRecordingCommand(isVideoRecording);
                        break;
                    case TagNamesEnum.IsSaveImage:
                        var filePath = Path.Combine(ru.DataManagementSettings.RecordingPath, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"));
                        CaptureImage(filePath, FrameImageFormat.PNG);
                        break;
                    case TagNamesEnum.SaveImgx:
                        var saveFilePath = Path.Combine(ru.DataManagementSettings.RecordingPath, tag.GetValue<string>());
                        if (IsInsideRecordingPath(saveFilePath))
                        {
                            CaptureImage(saveFilePath, FrameImageFormat.IMGX);
                        }
                        break;
                    case TagNamesEnum.LoadROIConfiguration:
                        var importFilePath = tag.GetValue<string>();
                        if (_roiControlPlugin != null)
                        {
                            _ = Application.Current.Dispatcher.BeginInvoke(
                                () => _roiControlPlugin.ImportROIsCommand(importFilePath));
                        }
                        tag.SetValue(string.Empty);
                        break;
                    case TagNamesEnum.SaveROIConfiguration:
                        var exportFilePath = tag.GetValue<string>();
                        if (!string.IsNullOrWhiteSpace(exportFilePath))
                        {
                            var roiSaveFilePath = Path.Combine(ru.DataManagementSettings.RecordingPath, exportFilePath);
                            if (IsInsideRecordingPath(roiSaveFilePath))
                            {
                                _roiControlPlugin?.ExportROIsCommand(roiSaveFilePath);
                            }
                            tag.SetValue(string.Empty);
                        }
                        break;

                    case TagNamesEnum.ContinuousPaletteAutoRange:
                        var enableContinuousAutoRange = tag.GetValue<bool>();
                        if (_paletteControlPlugin != null)
                        {
                            _paletteControlPlugin.IsContinuousAuto = enableContinuousAutoRange;
                        }
                        break;
                }
            }
            else
            {
                if (tag.Id.TagName.StartsWith("UserDefinedConfiguration"))
                {
                    var configNoString = tag.Id.TagName.Replace("UserDefinedConfiguration", "");
                    var configNumber = -1;
                    if (int.TryParse(configNoString, out configNumber))
                    {
                        var isConfigLoaded = tag.GetValue<bool>();
                        if (isConfigLoaded && _loadedUserRoi != configNumber && IsConnected)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                                ApplyUserDefinedConfigurations(configNumber));
                            _loadedUserRoi = configNumber;
                        }
                        else if (!isConfigLoaded && _loadedUserRoi == configNumber)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                                UnloadUserDefinedConfigurations(configNumber));
                            _loadedUserRoi = -1;
                        }
                    }
                }
            }
        }

        public void OnCompleted()
        {

        }

        public void OnError(Exception error)
        {
        }

        public void OnVideoUpdate(string serverName, ImageFrame imageFrame)
        {
            if (ViewType == DisplayView.ImagerPlayer || (_recordingControlPlugin?.IsPlaying ?? false))
            {
                UpdateVideoFrame(imageFrame);
            }
        }
        #endregion Public Methods

        #region Internal Methods

        internal void OnDeleteFromKeyBoard()
        {
            if (this._roiControlPlugin != null && _roiControlPlugin.IsSelectChecked)
            {
                _roiControlPlugin.OnDeleteFromKeyBoard();
            }
        }

        internal void OnSelectAllFromKeyBoard()
        {
            if (this._roiControlPlugin != null && _roiControlPlugin.IsSelectChecked)
            {
                _roiControlPlugin.OnSelectAllFromKeyBoard();
            }
        }

        internal void UpdatePaletteSettings(PaletteSettings paletteSettings)
        {
            _paletteControlPlugin?.ImportPaletteSettings(paletteSettings);
        }

        internal void UpdateRotateInformation(RotationAndFlipInfo rotationAndFlipInfo)
        {
            _zoomRotatePlugin?.UpdateZoomInformation(rotationAndFlipInfo);
        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// Event handler for ROI settings changed.
        /// </summary>
        private void RoiControlVM_RoiSettingsChanged()
        {
            if (_roiControlPlugin != null)
            {
                _roiControlPlugin.RoiSettings = _displaySettings.RoiSettings;
            }
        }

        /// <summary>
        /// Event Handler for ROI Label Selection change.
        /// </summary>
        /// <param name="sender">The Sender of the message</param>
        /// <param name="selectedRoi">updated Roi</param>
        private void RoiControlVM_IsRoiLabelSelectionChanged(object sender, RenderableRoi selectedRoi)
        {
            if (selectedRoi == null)
            {
                ShowRoiLabelEditor = false;
                return;
            }

            ShowRoiSelectionEditor = false;
            ShowRoiLabelEditor = true;
            var roiLabel = selectedRoi.LinkedRoi.RoiLabel;
            var labelState = selectedRoi.LinkedRoi;
            RoiLabelControlVM = new RoiLabelControlViewModel(roiLabel, labelState, _thermalLayer);
        }

        /// <summary>
        /// Event Handler for Roi Manipulation
        /// </summary>
        /// <param name="sender">The Sender of the message</param>
        /// <param name="selectedRoi">The updated Roi</param>
        private void RoiControlPlugin_SelectedRoiManipulated(object sender, RenderableRoi selectedRoi)
        {
            if (selectedRoi == null)
            {
                return;
            }

            if (RoiSelectionControlVM == null)
            {
                return;
            }
            RoiSelectionControlVM.UpdateFromRoi(selectedRoi.LinkedRoi);
        }

        /// <summary>
        /// Event to trigger the Full Screen for the corresponding Control
        /// </summary>
        /// <param name="sender">The fullscreen button that was pressed</param>
        /// <param name="e">Fullscreen button event args</param>
        private void FullScreenViewPlugin_FullScreenButtonClick(object sender, FullScreenButtonClickEventArgs e)
        {
            if (DeviceName != e.DeviceName)
            {
                return;
            }

            ShowFullScreen?.Invoke(this, e);
            _fullScreenViewPlugin.IsIconChecked = false;
        }

        /// <summary>
        /// Event Handler for my Roi Selection from the Left Property Menu
        /// </summary>
        /// <param name="sender">The Sender of the message</param>
        /// <param name="selectedRoi">updated Roi</param>
        private void RoiControlVM_IsRoiSelectionChanged(object sender, RenderableRoi selectedRoi)
        {
            ShowRoiLabelEditor = false;
            var hadSelectionBefore = (sender as RoiControlPlugin)?.HasSelection ?? false;
            if (selectedRoi != null)
            {
                ShowRoiSelectionEditor = true;
                RoiSelectionControlVM = new RoiSelectionControlViewModel(selectedRoi.LinkedRoi, _thermalLayer);
                RoiSelectionControlVM.RoiLabelPositionChanged += RoiSelectionControlVM_RoiLabelPositionChanged;
            }
            else if (RoiSelectionControlVM != null)
            {
                ShowRoiSelectionEditor = false;
                if (hadSelectionBefore)
                {
                    RoiSelectionControlVM.RoiLabelPositionChanged -= RoiSelectionControlVM_RoiLabelPositionChanged;
                }
                RoiSelectionControlVM = null;
            }
        }

        /// <summary>
        /// Updates the active layout when the Roi button panel position changed
        /// </summary>
        /// <param name="deviceName">The device that changed</param>
        private void ThermalLayer_OnLayoutChanged(string deviceName)
        {
            if (DeviceName == deviceName)
            {
                var margin = new Thickness(
                    _thermalLayer.VisibleImageRenderLocation.X + Margin,
                    Margin,
                    10,
                    _thermalLayer.RenderTargetSize.Height - _thermalLayer.VisibleImageRenderLocation.Y - _thermalLayer.VisibleImageRenderLocation.Height + (Margin));

                var scrollableWidth = Math.Max(0, _thermalLayer.VisibleImageRenderLocation.Width - (margin.Left + margin.Right));
                BottomPluginScrollableAreaWidth = scrollableWidth;

                if ((_fullScreenViewPlugin?.IsIconChecked ?? false) && _recordingControlPlugin != null)
                {
                    _recordingControlPlugin.FullScreenRecControlMargin = margin;
                }
                else
                {
                    RecordingControlMargin = margin;
                }
            }
        }

        /// <summary>
        /// Updates control's visibility
        /// </summary>
        /// <param name="overImage">Determines whether the cursor is currently over the image</param>
        /// <param name="deviceName">The device that's state changed</param>
        private void ThermalLayer_OnCursorChanged(bool overImage, string deviceName)
        {
            if (DeviceName == deviceName)
            {
                if (_recordingControlPlugin != null)
                {
                    _recordingControlPlugin.IsIconChecked = overImage;
                }

                if (_playbackControlPlugin != null)
                {
                    _playbackControlPlugin.IsIconChecked = overImage;
                }
            }
        }

        /// <summary>
        /// Updates control sizes after mouse idle
        /// </summary>
        /// <param name="deviceName">The device that's mouse entered idle state</param>
        private void ThermalLayer_OnMouseIdleUpdate(string deviceName)
        {
            if (DeviceName == deviceName)
            {
                if (_recordingControlPlugin != null)
                {
                    _recordingControlPlugin.IsIconChecked = false;
                }
                if (_playbackControlPlugin != null)
                {
                    if (ViewType == DisplayView.ImagerPlayer &&
                        !_playbackControlPlugin.IsFileLoaded)
                    {
                        _playbackControlPlugin.IsIconChecked = true;
                    }
                    else
                    {
                        _playbackControlPlugin.IsIconChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the active video receiver
        /// </summary>
        private void SetVideoReceiver()
        {
            _videoReceiver?.Dispose();
            _videoReceiver = null;

            var receiver = _videoService.GetVideoReceiver(DeviceName);
            if (receiver == null)
            {
                return;
            }

            _videoReceiver = receiver.SubscribeObserver(this);
        }

        /// <summary>
        /// Gets the plugin if it's present
        /// </summary>
        private bool GetPlugin<T>(out T plugin)
            where T : class, IVideoDisplayPlugin
        {
            if (_pluginByType.TryGetValue(typeof(T), out var result))
            {
                if (result is T typedPlugin)
                {
                    plugin = typedPlugin;
                    return true;
                }
            }

            plugin = null;
            return false;
        }

        /// <summary>
        /// Video service server changed.
        /// </summary>
        private void VideoService_VideoServerChanged(object sender, VideoServerChangedEventArgs e)
        {
            if (e.Name == DeviceName)
            {
                SetVideoReceiver();
            }
        }

        /// <summary>
        /// Determines whether the given file path lies within the recording folder.
        /// </summary>
        private bool IsInsideRecordingPath(string filePath)
        {
            var recordingPath = ru.DataManagementSettings.RecordingPath;
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(recordingPath) ? "." : recordingPath);
            var root = Path.EndsInDirectorySeparator(basePath) ? basePath : basePath + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Applies the user defined palette and ROI configuration.
        /// </summary>
        private void ApplyUserDefinedConfigurations(int configNumber)
        {
            if (_paletteControlPlugin is not null)
            {
                _paletteControlPlugin.ApplyUserDefinedConfigurations(configNumber);
            }
            if (_roiControlPlugin is not null)
            {
                _roiControlPlugin.HandleUserDefinedConfigurations(configNumber, true);
            }
        }

        private void UnloadUserDefinedConfigurations(int configNumber)
        {
            if (_roiControlPlugin is not null)
            {
                _roiControlPlugin.HandleUserDefinedConfigurations(configNumber, false);
            }
        }

        #endregion Private Methods

        /// <summary>
        /// Method to initialize Tag names
        /// </summary>
        private void InitializeTagNames()
        {
            var names = Enum.GetNames(typeof(TagNamesEnum));
            var values = Enum.GetValues(typeof(TagNamesEnum));

            for (int i = 0; i < names.Length; i++)
            {
                _tagNames.Add(names[i], (TagNamesEnum)values.GetValue(i));
            }
        }

        /// <summary>
        /// Called when a user moves a ROI's label relative to its ROI
        /// </summary>
        /// <param name="roi">The Roi whose label is being modified</param>
        /// <param name="offset">The offset of the label relative to the ROI</param>
        private void RoiSelectionControlVM_RoiLabelPositionChanged(RegionOfInterest roi, Vector offset)
        {
            _roiControlPlugin?.OnNotifyRoiLabelPositionChanged(roi, offset, _thermalLayer);
        }

        /// <summary>
        /// Unregisters this object from the global events to allow it to
        /// be garbage collected
        /// </summary>
        private void UnRegisterFromEvents()
        {
            _videoService.VideoServerChanged -= VideoService_VideoServerChanged;
            if (_roiControlPlugin != null)
            {
                _roiControlPlugin.RoiSettingsChanged -= RoiControlVM_RoiSettingsChanged;
                _roiControlPlugin.RoiLabelSelectionChanged -= RoiControlVM_IsRoiLabelSelectionChanged;
                _roiControlPlugin.SingleRoiSelected -= RoiControlVM_IsRoiSelectionChanged;
                _roiControlPlugin.SelectedRoiManipulated -= RoiControlPlugin_SelectedRoiManipulated;
            }
            if (_fullScreenViewPlugin != null)
            {
                _fullScreenViewPlugin.FullScreenButtonClick -= FullScreenViewPlugin_FullScreenButtonClick;
            }

            _thermalLayer.OnCursorChanged -= ThermalLayer_OnCursorChanged;
            _thermalLayer.OnLayoutChanged -= ThermalLayer_OnLayoutChanged;
            _thermalLayer.OnMouseIdleUpdated -= ThermalLayer_OnMouseIdleUpdate;
        }

        /// <summary>
        /// Allows the instance to handle a settings change
        /// (to change displayed text and other values).
        /// </summary>
        /// <param name="sender">The setting handler</param>
        /// <param name="e">Setting change event args</param>
        protected override void SettingChanged(object sender, SettingChangedEventArgs e)
        {
            base.SettingChanged(sender, e);
            if (e.SettingName == nameof(SettingsBase.CurrentUser) &&
                User == UserRole.Guest)
            {
                if (_paletteControlPlugin != null)
                {
                    _paletteControlPlugin.IsIconChecked = false;
                }
                if (_zoomRotatePlugin != null)
                {
                    _zoomRotatePlugin.IsIconChecked = false;
                }
                if (_roiControlPlugin != null)
                {
                    _roiControlPlugin.IsIconChecked = false;
                }
                if (_cameraControlPlugin != null)
                {
                    _cameraControlPlugin.IsIconChecked = false;
                }
                ShowRoiLabelEditor = false;
                ShowRoiSelectionEditor = false;
            }
        }

        /// <summary>
        /// Cleans up the model.
        /// </summary>
        public override void Dispose()
        {
            SetPlayerDefaultState();
            ru.DisplaySettings.UpdateControlSetting(
                new SimpleConfiguration(ViewId, _displaySettings.AsString()));
            ru.DisplaySettings = ru.DisplaySettings;

            _tagSubscription?.Dispose();
            _videoReceiver?.Dispose();
            _videoReceiver = null;
            UnRegisterFromEvents();
            UnRegisterPlaybackDevice();

            if (_playbackControlPlugin != null)
            {
                _playbackControlPlugin.PropertyChanged -= PlaybackControlPlugin_PropertyChanged;
            }

            foreach (var plugin in _plugins)
            {
                plugin.Dispose();
            }

            D2DLayers.Dispose();

            base.Dispose();
        }

        private void SetPlayerDefaultState()
        {
            if (ViewType == DisplayView.ImagerPlayer)
            {
                _displaySettings.ShowRoiPanel = false;
                _displaySettings.ShowNucPanel = false;
                _displaySettings.ShowPalettePanel = false;
                _displaySettings.ShowZoomPanel = false;
                _displaySettings.ShowHighLowMarks = false;
                _displaySettings.ShowAnalysis = false;
            }
        }

        /// <summary>
        /// UnRegisters playback playback device object
        /// </summary>
        private void UnRegisterPlaybackDevice()
        {
            if (ViewType == DisplayView.ImagerPlayer &&
                !string.IsNullOrEmpty(DeviceName))
            {
                try
                {
                    if (_deviceService.GetDevice(DeviceName) is IPlaybackDevice)
                    {
                        _analysisGridControlPlugin?.RemoveAnalysisView();
                        _deviceService.UnregisterDevice(DeviceName);
                    }
                }
                catch (Exception e)
                {
                    ErrorLogService.Error(GetType(), "Failed to unregister playback device", e, nameof(UnRegisterPlaybackDevice));
                }
            }
        }
    }
}

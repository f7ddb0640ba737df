/*
 * Shows a device's live video after combining each frame with a stored reference image, and keeps
 * the stored settings for that operation in step with the view. The constructor resolves services,
 * reads the device configuration and the saved display settings for the view id, loads the
 * reference image operation, builds the child view models and finally attaches the video receiver.
 * Frames then arrive through OnVideoUpdate, pass through the operation manager under a lock,
 * become the current frame and are analysed, coloured and drawn. Tag updates drive the connection
 * flags, and the settings dialog both rebuilds the operation and writes the settings back to the
 * stored display settings.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.Processors;
using DalneTec.Processors.CalculatedImage;
using DalneTec.Processors.Recording;
using DalneTec.Tags;
using DalneTec.UI.Wpf.AOI;
using DalneTec.UI.Wpf.Converters;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Views;
using Prism.Commands;
using Prism.Events;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class CalculatedImageViewModel : VideoControlViewModelBase, ISlowObserver<Tag>, IVideoObserver
    {
        #region Members & Constructors

        /// <summary>
        /// Holds the reference image and operation chosen by UpdateCurrentOperation; OnVideoUpdate
        /// runs it on every accepted frame.
        /// </summary>
        private readonly ImageOperationManager _imageOperationManager = new ImageOperationManager();
        private readonly IEventAggregator _eventAggregator;

        private readonly TagStore _tagStore;

        private readonly VideoService _videoService;

        private string _calculatedErrorMessage;
        private int _recordingImageSize;
        private bool _isReferenceImageExist;
        private bool _isConnected;
        private bool _isConnectionError;
        private bool _isControlEnabled;
        /// <summary>
        /// Set only by LoadInitialSettings: true when the reference image file existed at that
        /// point. While false, OnVideoUpdate drops every frame.
        /// </summary>
        private bool _initialSettings;

        private IDisposable _unsubscriber;
        private IDisposable _videoReceiver;
        /// <summary>
        /// Guards running the operation, storing _currentFrame and drawing it, so these steps for
        /// one frame don't interleave with those for another.
        /// </summary>
        private readonly object _videoUpdateLock = new object();
        private string _connectionStatus = string.Empty;
        private bool _isDeviceEnabled = true;

        /// <summary>
        /// DisplaySettings must be parsed before InitializeViewModels, because the child view
        /// models take parts of it. SetVideoReceiver runs last, so no frame or tag reaches this
        /// instance before its commands, dialogs and child view models exist.
        /// </summary>
        public CalculatedImageViewModel(string deviceName, string viewId)
        {
            _videoService = ServiceLocator.Current.GetInstance<VideoService>();
            _tagStore = ServiceLocator.Current.GetInstance<TagStore>();

            _viewId = viewId;
            DeviceName = deviceName;

            _deviceConfiguration = ru.DeviceSettings.GetDeviceConfiguration(deviceName);
            SubscribeToEvents();

            DisplaySettings = CalculatedImageDisplayControlSettings.FromString(ru.DisplaySettings.GetControlSetting(viewId).Value);

            if (DisplaySettings.RoiSettings != null)
            {
                // ROIs start hidden in this view, whatever the stored setting says.
                DisplaySettings.RoiSettings.ShowRois = false;
            }

            LoadInitialSettings(viewId);
            InitializeViewModels();

            _deviceService = ServiceLocator.Current.GetInstance<DeviceService>();

            ServiceLocator.Current.GetInstance<VideoRecordingService>();

            InitializeAnalysisGridControl();

            // The analysis grid here neither shows nor allows emissivity and background columns.
            AnalysisGridControlVM.ShowAnalysisEmissivity = AnalysisGridControlVM.ShowAnalysisBackground = false;
            AnalysisGridControlVM.AllowEmissivityColumn = AnalysisGridControlVM.AllowBackgroundColumn = false;

            InitializeCommandInstance();
            InitializeDialogServiceInstance();
            SetVideoReceiver();
        }

        private void SubscribeToEvents()
        {
            _videoService.VideoServerChanged += VideoService_VideoServerChanged;
            ru.DeviceSettings.DeviceConfigurationChanged += DeviceSettings_DeviceConfigurationChanged;
            RoiConfiguration.RoiConfigurationChanged += RoiConfiguration_RoiConfigurationChanged;

            _unsubscriber = _tagStore.Subscribe(this);
        }

        /// <summary>
        /// Parses the stored settings afresh, rewrites a shared reference path to a per-device one
        /// if needed, then either builds the operation from an existing file or sets the error
        /// message.
        /// </summary>
        private void LoadInitialSettings(string viewId)
        {
            var calculatedImageDisplayControlSettings = CalculatedImageDisplayControlSettings.FromString(ru.DisplaySettings.GetControlSetting(viewId)?.Value);
            var calculatedImageSettings = calculatedImageDisplayControlSettings.CalculatedImageSettings;

            UpdateReferenceImagePathIfNecessary(calculatedImageSettings);

            IsReferenceImageExist = IsFilePathValid(calculatedImageSettings.ReferenceImagePath);

            if (IsReferenceImageExist)
            {
                UpdateCurrentOperation(calculatedImageSettings.ReferenceImagePath, calculatedImageSettings.SelectedImageOperationType, calculatedImageSettings.IsLiveMinusReference);
                _initialSettings = true;
            }
            else
            {
                UpdateCalculatedImageErrorMessage();
                _initialSettings = false;
            }
        }

        /// <summary>
        /// Acts only when the settings still point at the global reference image path, compared
        /// ordinally. For example a global path C:\Ref\Ref.imgx and device Cam1 give
        /// C:\Ref\CurrentReferenceImage_Cam1.imgx, which is then persisted. Any other path is left
        /// as it is.
        /// </summary>
        private void UpdateReferenceImagePathIfNecessary(CalculatedImageSettings settings)
        {
            var referenceImagePath = ru.DataManagementSettings.ReferenceImagePath;

            if (!string.Equals(settings.ReferenceImagePath, referenceImagePath, StringComparison.Ordinal))
            {
                return;
            }

            var directory = Path.GetDirectoryName(referenceImagePath);
            settings.ReferenceImagePath = $"{directory}\\CurrentReferenceImage_{DeviceName}.imgx";

            UpdateCalculatedImageSettings(settings);
        }

        private bool IsFilePathValid(string filePath)
        {
            // Null or empty paths return false without touching the file system.
            return !string.IsNullOrEmpty(filePath) && File.Exists(filePath);
        }

        protected override void SettingChanged(object sender, SettingChangedEventArgs e)
        {
            // Only a change to the display settings reloads the reference image and operation; all
            // other settings are ignored here.
            if (e.SettingName == "DisplaySettings")
            {
                LoadInitialSettings(_viewId);
            }
        }

        private void InitializeViewModels()
        {
            // The video control is set up as a live, calculated view with no play button and no
            // focus or NUC controls.
            VideoControlVM = new VideoControlViewModel(DisplaySettings)
            {
                AreFocusAndNucVisible = false,
                ShowPlayButton = false,
                IsLiveMode = true,
                IsCalculatedImageControl = true
            };

            VideoControlVM.InitializeSettings(CameraType, DeviceName);

            // The palette is set to a fixed initial index, with the settings button and isotherm
            // panel hidden.
            PaletteControlVM = new PaletteControlViewModel(DisplaySettings.PaletteSettings, DisplaySettings.UserDefinedConfigurations)
            {
                IsCalculatedImagePalette = true,
                IsSettingsButtonAvailable = false,
                HideIsothermPanel = true,
                SelectedPalette = 6
            };

            // Any palette change re-renders the current image through RefreshPalette.
            PaletteControlVM.PaletteChanged += PaletteViewModel_PaletteChanged;

            //Note: RoI control is used (hard-intruded) to just show RoIs on the screen. No control functionalities are expected works.
            RoiControlVM = new RoiControlViewModel(new RoiSettings(), new RoiConfiguration(), null, false) { IsVisible = false };

            VideoZoomControlVM = new VideoZoomControlViewModel(DisplaySettings)
            {
                ZoomedValue = 1.00f
            };

            // Draws the device's enabled and disabled ROIs using the display ROI settings, in live
            // mode.
            RoiGraphSource = new RoiGraphSource(_deviceConfiguration.RoiConfiguration, _deviceConfiguration.DisabledRoiConfiguration, DisplaySettings.RoiSettings, _deviceConfiguration.DeviceName, isLiveControl: true);
            CursorStatus = new CursorStatus();
        }

        #endregion

        #region Public Properties

        public IDialogService CalculatedImageSettingsDialog { get; set; }

        public ICommand PlayPauseToggleCommand { get; private set; }

        public ICommand CalculatedImageSettingsCommand { get; private set; }

        public override RoiConfiguration RoiConfiguration => _deviceConfiguration.RoiConfiguration;

        public CursorStatus CursorStatus { get; private set; }

        public int RecordingImageSize
        {
            get => _recordingImageSize;
            set { _recordingImageSize = value; RaisePropertyChanged("RecordingImageSize"); }
        }

        public bool IsControlEnabled
        {
            get => _isControlEnabled;
            set { _isControlEnabled = value; RaisePropertyChanged("IsControlEnabled"); }
        }

        public bool IsReferenceImageExist
        {
            get => _isReferenceImageExist;
            set { _isReferenceImageExist = value; RaisePropertyChanged("IsReferenceImageExist"); }
        }

        public string CalculatedErrorMessage
        {
            get => _calculatedErrorMessage;
            set { _calculatedErrorMessage = value; RaisePropertyChanged("CalculatedErrorMessage"); }
        }

        /// <summary>
        /// Raises no change for itself; it recomputes the derived flags instead. Connected with the
        /// device enabled gives IsControlEnabled true and IsConnectionError false. A disabled
        /// device gives false for both, whatever the connection.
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

        public bool IsDeviceEnabled
        {
            get => _isDeviceEnabled;
            set
            {
                _isDeviceEnabled = value;
                RaisePropertyChanged("IsDeviceEnabled");
                IsControlEnabled = _isDeviceEnabled && _isConnected;
                IsConnectionError = _isDeviceEnabled && !_isConnected;
            }
        }

        /// <summary>
        /// Raises the change for ConnectionStatusText, because the view shows that derived text
        /// rather than the raw status.
        /// </summary>
        public string ConnectionStatus
        {
            get => _connectionStatus;
            set
            {
                _connectionStatus = value;
                RaisePropertyChanged("ConnectionStatusText");
            }
        }

        public bool IsConnectionError
        {
            get => _isConnectionError;
            set
            {
                _isConnectionError = value;
                RaisePropertyChanged("IsConnectionError");
            }
        }

        public string ConnectionStatusText
        {
            get
            {
                // Only the exact value Connecting maps to the establishing-connection text. Any
                // other value, including the initial empty string, shows no connection.
                return _connectionStatus switch
                {
                    "Connecting" => StringResources.Device_EstablishingConnection,
                    _ => StringResources.System5_NoConnection,
                };
            }
        }

        #endregion

        #region Private Methods

        private void InitializeCommandInstance()
        {
            PlayPauseToggleCommand = new DelegateCommand(TogglePlayPause);
            CalculatedImageSettingsCommand = new DelegateCommand(ShowCalculatedImageSettings);
        }

        private void InitializeDialogServiceInstance()
        {
            CalculatedImageSettingsDialog = new DialogService<CalculatedImageSettingsWindow>();
            PaletteControlVM.PaletteSettingsDialog = new DialogService<PaletteSettingsWindow>();
        }

        private void TogglePlayPause()
        {
        }

        private void StopRecording()
        {
        }

        private void PaletteViewModel_PaletteChanged(object sender, EventArgs e)
        {
            RefreshPalette();
        }

        private void RoiConfiguration_RoiConfigurationChanged(object sender, RoiConfigurationChangedEventArgs e)
        {
            // A changed ROI is updated in place in the graph source. Add, Remove and any other
            // change type go through EditableRoiEnabled.
            switch (e.RoiChangeType)
            {
                case RoiChangeType.Change:
                    RoiGraphSource.UpdateRoi(e.Roi);
                    break;

                case RoiChangeType.Add:
                case RoiChangeType.Remove:
                default:
                    EditableRoiEnabled();
                    break;
            }
        }

        /// <summary>
        /// The dialog edits the current settings. A new settings object is applied only when the
        /// dialog returns true; cancelling or closing leaves everything unchanged. The dialog view
        /// model is disposed after either result.
        /// </summary>
        private void ShowCalculatedImageSettings()
        {
            CalculatedImageSettingsViewModel calculatedImageSettingsVM = new CalculatedImageSettingsViewModel(DisplaySettings.CalculatedImageSettings, DeviceName);
            bool? result = CalculatedImageSettingsDialog.ShowDialog(calculatedImageSettingsVM);

            if (result == true)
            {
                CalculatedImageSettings settings = calculatedImageSettingsVM.ReadAsSettings();
                OnCalculatedImageSettingsUpdated(settings);
            }

            calculatedImageSettingsVM.Dispose();
        }

        private void UpdateCalculatedImageSettings(CalculatedImageSettings calculatedImageSettings)
        {
            // Replaces the calculated-image part of DisplaySettings, then serialises the whole
            // display settings under this view's id.
            DisplaySettings.CalculatedImageSettings = calculatedImageSettings;

            ru.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewId, _displaySettings.AsString()));
            ru.DisplaySettings = ru.DisplaySettings;
        }

        private void DeviceSettings_DeviceConfigurationChanged(object sender, DeviceConfigurationChangedEventArgs e)
        {
            // Events for other devices are ignored. Change reloads the device, Remove goes to
            // StopRecording, Reset rebuilds the video pane, and any other type does nothing.
            if (e.DeviceConfiguration.DeviceName != DeviceName)
            {
                return;
            }

            switch (e.DeviceChangeType)
            {
                case DeviceChangeType.Change:
                    UpdateDevice(e.DeviceConfiguration.DeviceName);
                    break;

                case DeviceChangeType.Remove:
                    StopRecording();
                    break;

                case DeviceChangeType.Reset:
                    ReinitializeVideoPane(CameraType);
                    break;
            }
        }

        /// <summary>
        /// The new name has to be set first, because ReinitializeVideoPane looks up the camera and
        /// video receiver by DeviceName.
        /// </summary>
        private void UpdateDevice(string deviceName)
        {
            DeviceName = deviceName;
            ReinitializeVideoPane(CameraType);
        }

        private void VideoService_VideoServerChanged(object sender, VideoServerChangedEventArgs e)
        {
            // Only a server change for this device rebinds the video subscription.
            if (e.Name == _deviceName)
            {
                SetVideoReceiver();
            }
        }

        private void SetVideoReceiver()
        {
            // The old subscription is disposed first, so frames never arrive from two receivers at
            // once.
            if (_videoReceiver != null)
            {
                _videoReceiver.Dispose();
                _videoReceiver = null;
            }
            var videoReceiver = _videoService.GetVideoReceiver(DeviceName);

            // If the service has no receiver for the device, _videoReceiver stays null and
            // IsPlaying keeps its value.
            if (videoReceiver != null)
            {
                _videoReceiver = videoReceiver.SubscribeObserver(this);
                IsPlaying = true;
            }

            // Feeds the current values of the status tags through OnNext, so the connection flags
            // are correct at once rather than after their next change. Tags that are absent or
            // null are skipped.
            var status = new TagId[]
            {
                new TagId(_deviceName, "IsConnected"),
                new TagId(_deviceName, "IsDeviceEnabled"),
                new TagId(_deviceName, "ConnectionStatus")
            };

            foreach (var tagId in status)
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
        /// The analysis reads the calculated frame before the palette is applied and the pane is
        /// redrawn.
        /// </summary>
        private void UpdateVideoFrameCalculated(ImageFrame liveImageFrame)
        {
            UpdateAnalysis(liveImageFrame);
            ApplyColorPalette(liveImageFrame);
            UpdateVideoPane(false, false);
        }

        private void UpdateCurrentOperation(string referenceImagePath, ImageOperationType operationType, bool isLiveMinusReference)
        {
            // true gives live minus reference and false gives reference minus live.
            ImageOperandOrder imageOperandOrder = isLiveMinusReference ? ImageOperandOrder.LiveFrameMinusReference : ImageOperandOrder.ReferenceFrameMinusLive;
            _imageOperationManager.SetOperation(referenceImagePath, operationType, imageOperandOrder);
        }

        private void DisplayandUpdateLogFile(Exception ex, string errorMessage)
        {
            // Clearing IsReferenceImageExist makes the view show CalculatedErrorMessage in place
            // of the image.
            IsReferenceImageExist = false;
            CalculatedErrorMessage = errorMessage;
            ErrorLogService.Error(GetType(), "Error in calculatedImageViemModel:", ex, "DisplayandUpdateLogFile");
        }

        private void OnCalculatedImageSettingsUpdated(CalculatedImageSettings settings)
        {

            // Only a change of path, operation type or operand order rechecks the file and
            // rebuilds the operation. Any other edit is just persisted by the call below, which
            // runs in every case.
            if (settings.ReferenceImagePath != DisplaySettings.CalculatedImageSettings.ReferenceImagePath ||
                settings.SelectedImageOperationType != DisplaySettings.CalculatedImageSettings.SelectedImageOperationType ||
                settings.IsLiveMinusReference != DisplaySettings.CalculatedImageSettings.IsLiveMinusReference)
            {
                IsReferenceImageExist = !string.IsNullOrEmpty(settings.ReferenceImagePath) && File.Exists(settings.ReferenceImagePath);

                if (IsReferenceImageExist)
                {
                    UpdateCurrentOperation(settings.ReferenceImagePath, settings.SelectedImageOperationType, settings.IsLiveMinusReference);
                }
                else
                {
                    UpdateCalculatedImageErrorMessage();
                }
            }

            UpdateCalculatedImageSettings(settings);
        }

        private void UpdateCalculatedImageErrorMessage()
        {
            CalculatedErrorMessage = StringResources.ReferenceImage_Not_Found + " " + DisplaySettings.CalculatedImageSettings.ReferenceImagePath;
        }

        #endregion

        #region Protected Methods

        protected override void ReinitializeVideoPane(Cameras cameraType)
        {
            // Uses the camera's resolution when the device resolves to a CameraBase, otherwise
            // DEFAULT_WIDTH and DEFAULT_HEIGHT.
            _camera = _deviceService.GetDevice(_deviceName) as CameraBase;

            var videoWidth = DEFAULT_WIDTH;
            var videoHeight = DEFAULT_HEIGHT;

            if (_camera != null)
            {
                int[] resolution = _camera.GetCameraResolution();

                videoWidth = resolution[0];
                videoHeight = resolution[1];
            }

            ReinitializeVideoPaneBase(cameraType, videoWidth, videoHeight);

            // Uses the sizes set by the base reinitialisation: a 16-value header plus two bytes
            // per pixel for one extra row. For example 640 by 480 gives 16 + 640 × 481 × 2 =
            // 615696.
            RecordingImageSize = 16 + (_videoWidth * (_videoHeight + 1) * 2);

            // Rebinding the receiver here makes a device change or reset also pick up the receiver
            // for the current DeviceName.
            SetVideoReceiver();
            UpdateMaximumPosition();
        }

        protected CalculatedImageDisplayControlSettings DisplaySettings
        {
            // Returns null if the base settings object is of another type.
            get => _displaySettings as CalculatedImageDisplayControlSettings;
            set => _displaySettings = value;
        }

        #endregion

        #region Internal Methods

        internal void UpdateCursorStatus(string x, string y, string temperature)
        {
            // Does nothing before CursorStatus exists. The three values are set first and then
            // announced with one notification.
            if (CursorStatus != null)
            {
                CursorStatus.X = x;
                CursorStatus.Y = y;
                CursorStatus.Temperature = temperature;
                CursorStatus.RaisePropertyChanged();
            }
        }

        internal void ClearCursorStatus()
        {
            if (CursorStatus != null)
            {
                CursorStatus.X = string.Empty;
                CursorStatus.Y = string.Empty;
                CursorStatus.Temperature = string.Empty;
                CursorStatus.RaisePropertyChanged();
            }
        }

        #endregion

        #region Overridden Methods

        public override void Dispose()
        {
            // The event handlers are detached on every call. The rest runs only once, guarded by
            // _disposed, and ends by persisting the display settings.
            _videoService.VideoServerChanged -= VideoService_VideoServerChanged;
            PaletteControlVM.PaletteChanged -= PaletteViewModel_PaletteChanged;
            ru.DeviceSettings.DeviceConfigurationChanged -= DeviceSettings_DeviceConfigurationChanged;
            RoiConfiguration.RoiConfigurationChanged -= RoiConfiguration_RoiConfigurationChanged;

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

                if (PaletteControlVM != null)
                {
                    PaletteControlVM.Dispose();
                    PaletteControlVM = null;
                }

                ru.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewId, _displaySettings.AsString()));
                ru.DisplaySettings = ru.DisplaySettings;
            }
        }

        #endregion

        public void OnVideoUpdate(string serverName, ImageFrame liveImageFrame)
        {
            // Frames are dropped until LoadInitialSettings has found a reference image.
            if (liveImageFrame == null || !_initialSettings)
            {
                return;
            }
            try
            {
                if (IsPlaying)
                {

                    // A frame whose data length differs from the current video size first rebuilds
                    // the pane. Invoke runs this synchronously on the UI dispatcher, so the
                    // rebuild finishes before the frame is processed.
                    if (_videoSize != liveImageFrame.FrameData.Length)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ReinitializeVideoPane(CameraType);
                        });
                    }
                    lock (_videoUpdateLock)
                    {
                        ImageFrame calculatedImageFrame = _imageOperationManager.ExecuteOperation(liveImageFrame);
                        _currentFrame = calculatedImageFrame;

                        // IsPlaying is checked again inside the lock, so a frame is not drawn if
                        // playback stopped while the operation ran.
                        if (IsPlaying)
                        {
                            UpdateVideoFrameCalculated(calculatedImageFrame);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure marks the reference image as missing, shows the calculated-image
                // error and logs it, and the frame is skipped.
                DisplayandUpdateLogFile(ex, StringResources.CalculatedImageError);
            }
        }
        public void OnNext(Tag tag)
        {
            // Tags for other devices and unknown tag names leave the state unchanged.
            if (_deviceName != tag.Id.DeviceName)
            {
                return;
            }

            switch (tag.Id.TagName)
            {
                case "IsConnected":
                    IsConnected = tag.GetValue<bool>();
                    break;

                case "IsDeviceEnabled":
                    IsDeviceEnabled = tag.GetValue<bool>();
                    break;

                case "ConnectionStatus":
                    ConnectionStatus = tag.GetValue<string>();
                    break;
            }
        }

        /// <summary>
        /// Returns "0" when there is no frame yet or the pixel index is out of range. Otherwise it
        /// passes the raw deci-Kelvin value through ImageSubtractOperation.GetActualValue, converts
        /// it to Celsius with the frame's offset flag, and formats it for display using the
        /// camera's temperature range and the G15 format.
        /// </summary>
        public string GetTemperature(int index)
        {
            if (_currentFrame == null)
            {
                return "0";
            }

            if (index < 0 || index >= _currentFrame.FrameData.Length)
            {
                return "0";
            }
            bool isOffset = _currentFrame.IsOffset;
            double celsius = TemperatureConverter.ConvertDeciKelvinToCelsius(ImageSubtractOperation.GetActualValue((int)_currentFrame.FrameData.DeciKValues[index]), _currentFrame.IsOffset);
            return MetricToDisplayUnitConverter.ConvertMetric(celsius, true, DisplayDataType.Temperature, _currentFrame.MetaData.CameraMinTempC, _currentFrame.MetaData.CameraMaxTempC, "G15", isOffset);
        }


        public void OnCompleted()
        {

        }

        public void OnError(Exception error)
        {

        }
    }
}

/*
 * Presents one device's live readings, alarm states and pane visibility as bindable properties for
 * an overview control. Tags arrive through IObserver<Tag>.OnNext, which drops tags for other
 * device names and queues the rest onto a chain of thread-pool tasks. OnNextInternal then routes
 * each tag by name to a property setter, formatting temperatures and emissivities as text and
 * marking stale or invalid readings. Several setters cascade: connection and enable flags raise
 * derived properties, alarm flags recompute the deactivated flags and highlight brushes, and
 * UpdateLmgAlarms folds the four numbered-alarm tags into the target alarms. Display settings are
 * loaded by view id in the constructor, edited through a settings dialog, applied by
 * SetDisplaySettings and saved again on Dispose.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Tags;
using DalneTec.UI.Wpf.Converters;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Themes;
using Prism.Commands;

namespace DalneTec.UI.Wpf.ViewModels
{
    internal class System5OverviewControlViewModel : MessageViewModel, IObserver<Tag>
    {
        /// <summary>
        /// Tag names compared with tag.Id.TagName in OnNextInternal; a tag whose name matches none
        /// of these constants is ignored.
        /// </summary>
        private const string TagTemp = "Temperature";
        private const string TagAmbientTemp = "AmbientTemperature";
        private const string TagSignalPercentage = "SignalPercentage";
        private const string TagDetector1Temp = "Detector1Temperature";
        private const string TagDetector2Temp = "Detector2Temperature";
        private const string TagEmissivity1Out = "Emissivity1Out";
        private const string TagEmissivity2Out = "Emissivity2Out";
        private const string TagDeviceName = "Name";
        private const string TagIPAddress = "IPAddress";
        private const string TagEnMode = "EnMode";
        private const string TagFirmwareVersion = "FirmwareVersion";
        private const string TagMode = "Mode";
        private const string TagUnits = "CorF";
        private const string TagHighTargetAlarm = "HighTarget";
        private const string TagLowTargetAlarm = "LowTarget";
        private const string TagHighAmbientAlarm = "HighAmbient";
        private const string TagLowAmbientAlarm = "LowAmbient";
        private const string TagLowSignalAlarm = "LowSignal";
        private const string TagIsConnected = "IsConnected";
        private const string TagIsDeviceEnabled = "IsDeviceEnabled";
        private const string IsLedEnabledTag = "LEDState";
        private const string TagInstrumentType = "InstrumentType";

        /// <summary>
        /// The numbered-alarm tags are not bound directly: their latest values are cached in the
        /// _isAlarm fields and combined by UpdateLmgAlarms.
        /// </summary>
        private const string TagAlarm1 = "Alarm1";
        private const string TagAlarm2 = "Alarm2";
        private const string TagIsAlarm1High = "IsAlarm1High";
        private const string TagIsAlarm2High = "IsAlarm2High";



        /// <summary>
        /// Text shown instead of a value when a reading is invalid or older than five seconds, or
        /// when the readouts are cleared on disconnect; the emissivity readouts use it as well.
        /// </summary>
        private const string InvalidTempMarker = "--.-";

        /// <summary>
        /// Key under which this control's display settings are read in the constructor and written
        /// back by SaveDisplaySettings and UpdateControlSetting.
        /// </summary>
        private string _viewId;
        /// <summary>
        /// Current label and pane settings; replaced only when the settings dialog is accepted, and
        /// saved on Dispose.
        /// </summary>
        private DalneTec.UI.Wpf.DisplaySettings.System5ControlSettings _displaySettings;
        /// <summary>
        /// Last EnMode tag value, kept to derive IsMultiDetectorDevice.
        /// </summary>
        private short _enMode;
        /// <summary>
        /// Window model reused for every OpenSystem5Image call; the DeviceName setter keeps its
        /// name in step.
        /// </summary>
        private System5ImageWindowViewModel _system5ImageWindowVM;
        private DeviceService _service;
        private bool _disposed;
        /// <summary>
        /// Latest values of the four numbered-alarm tags. UpdateLmgAlarms needs all four at once,
        /// so each tag updates its own field and then recomputes everything.
        /// </summary>
        private bool _isAlarm1High;
        private bool _isAlarm2High;
        private bool _isAlarm1Active;
        private bool _isAlarm2Active;

        /// <summary>
        /// Order matters here: DeviceName is set before the image window model exists, so the
        /// setter's forward is skipped and the name goes to that model's constructor instead.
        /// SetDisplaySettings runs last because it reads _displaySettings, and with IsLmgDevice
        /// still false it takes pane visibility from the loaded settings.
        /// </summary>
        public System5OverviewControlViewModel(ViewConfiguration viewConfig)
            {
            DeviceName = viewConfig.DeviceName;
            _viewId = viewConfig.ViewId;
            _service = ServiceLocator.Current.GetInstance<DeviceService>();
            _displaySettings = System5ControlSettings.FromString(ru.DisplaySettings.GetControlSetting(_viewId).Value);
            System5ImageCommand = new DelegateCommand(OpenSystem5Image);
            DisplaySettingsCommand = new DelegateCommand(OnShowSettings);
            ToogleLedCommand = new DelegateCommand(OnToggleLed);
            _system5ImageWindowVM = new System5ImageWindowViewModel(DeviceName);
            SetDisplaySettings();

        }

        #region Public properties

        private string _deviceName;
        /// <summary>
        /// Besides raising its own change, the setter forwards the name to the image window model
        /// once it exists. OnNext compares incoming tags against this value, so changing it changes
        /// which device's tags are accepted.
        /// </summary>
        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                if (_system5ImageWindowVM != null)
                {
                    _system5ImageWindowVM.DeviceName = _deviceName;
                }
                RaisePropertyChanged();
            }
        }

        private string _deviceID;
        /// <summary>
        /// Filled from the device's Name tag; it is separate from DeviceName, which selects the
        /// device whose tags are processed.
        /// </summary>
        public string DeviceID
        {
            get { return _deviceID; }
            set
            {
                _deviceID = value;
                RaisePropertyChanged();
            }
        }

        private bool _isLmgDevice;
        /// <summary>
        /// Changing it re-applies pane visibility through UpdateSpotControls, which hides both
        /// panes while this is true.
        /// </summary>
        public bool IsLmgDevice
        {
            get { return _isLmgDevice; }
            set
            {
                _isLmgDevice = value;
                RaisePropertyChanged();
                UpdateSpotControls();
            }
        }

        private string _ipAddress;
        public string IPAddress
        {
            get { return _ipAddress; }
            set
            {
                _ipAddress = value;
                RaisePropertyChanged("IPAddress");
            }
        }

        private string _firmwareVersion;
        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
            set
            {
                _firmwareVersion = value;
                RaisePropertyChanged("FirmwareVersion");
            }
        }

        private short _mode;
        public short Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                RaisePropertyChanged("Mode");
            }
        }

        /// <summary>
        /// Starts true, so the multi-detector readouts show until the first EnMode tag arrives.
        /// </summary>
        private bool _isMultiDetectorDevice = true;
        public bool IsMultiDetectorDevice
        {
            get { return _isMultiDetectorDevice; }
            set
            {
                _isMultiDetectorDevice = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Holds text rather than a number: either a formatted reading from AsDisplayTemperature or
        /// InvalidTempMarker.
        /// </summary>
        private string _spotTemp;
        public string SpotTemp
        {
            get { return _spotTemp; }
            set
            {
                _spotTemp = value;
                RaisePropertyChanged();
            }
        }

        private string _units;
        public string Units
        {
            get { return _units; }
            set
            {
                _units = value;
                RaisePropertyChanged();
            }
        }

        private string _ambientTemp;
        public string AmbientTemp
        {
            get { return _ambientTemp; }
            set
            {
                _ambientTemp = value;
                RaisePropertyChanged();
            }
        }

        private string _detector1Temp;

        public string Detector1Temp
        {
            get { return _detector1Temp; }
            set
            {
                _detector1Temp = value;
                RaisePropertyChanged();
            }
        }

        private string _detector2Temp;
        public string Detector2Temp
        {
            get { return _detector2Temp; }
            set
            {
                _detector2Temp = value;
                RaisePropertyChanged();
            }
        }

        private double _signalPercentage;
        /// <summary>
        /// Stored rounded to one decimal, so 87.46 becomes 87.5 before the binding sees it.
        /// </summary>
        public double SignalPercentage
        {
            get { return _signalPercentage; }
            set
            {
                _signalPercentage = Math.Round(value, 1);
                RaisePropertyChanged();
            }
        }

        private string _instrumentType;

        public string InstrumentType
        {
            get { return _instrumentType; }
            set
            {
                _instrumentType = value;
                RaisePropertyChanged();
            }
        }

        private bool _isConnected;
        /// <summary>
        /// Also notifies IsControlEnabled and IsConnectionError, since both derive from this flag.
        /// On disconnect the spot and both detector readouts switch to InvalidTempMarker at once
        /// instead of keeping their last values; they change again only when fresh temperature tags
        /// arrive.
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                _isConnected = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsControlEnabled));
                RaisePropertyChanged(nameof(IsConnectionError));
                if (!_isConnected)
                {
                    SpotTemp = InvalidTempMarker;
                    Detector1Temp = InvalidTempMarker;
                    Detector2Temp = InvalidTempMarker;
                }
            }

        }



        private bool _isDeviceEnabled;
        /// <summary>
        /// Also notifies the two derived flags that combine this value with IsConnected.
        /// </summary>
        public bool IsDeviceEnabled
        {
            get { return _isDeviceEnabled; }
            set
            {
                _isDeviceEnabled = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsControlEnabled));
                RaisePropertyChanged(nameof(IsConnectionError));
            }
        }

        /// <summary>
        /// True only when the device is both enabled and connected.
        /// </summary>
        public bool IsControlEnabled
        {
            get { return IsDeviceEnabled && IsConnected; }
        }

        /// <summary>
        /// True when the device is enabled but not connected, so a disabled device never shows a
        /// connection error.
        /// </summary>
        public bool IsConnectionError
        {
            get { return IsDeviceEnabled && !IsConnected; }
        }

        private string _emissivity1Out;
        public string Emissivity1Out
        {
            get { return _emissivity1Out; }
            set
            {
                _emissivity1Out = value;
                RaisePropertyChanged();
            }
        }

        private string _emissivity2Out;
        public string Emissivity2Out
        {
            get { return _emissivity2Out; }
            set
            {
                _emissivity2Out = value;
                RaisePropertyChanged();
            }
        }

        private bool _isHighTargetAlarmActive;
        /// <summary>
        /// Recomputes IsTargetAlarmDectivated from both target flags before notifying, then
        /// refreshes the target brushes. Both the HighTarget tag and UpdateLmgAlarms write this
        /// property, so whichever ran last decides its value.
        /// </summary>
        public bool IsHighTargetAlarmActive
        {
            get { return _isHighTargetAlarmActive; }
            set
            {
                _isHighTargetAlarmActive = value;
                IsTargetAlarmDectivated = !_isHighTargetAlarmActive && !_isLowTargetAlarmActive;
                RaisePropertyChanged();
                UpdateTargetAlarms();
            }
        }

        private bool _isLowTargetAlarmActive;
        /// <summary>
        /// Low-limit counterpart of IsHighTargetAlarmActive; either flag being true clears
        /// IsTargetAlarmDectivated.
        /// </summary>
        public bool IsLowTargetAlarmActive
        {
            get { return _isLowTargetAlarmActive; }
            set
            {
                _isLowTargetAlarmActive = value;
                IsTargetAlarmDectivated = !_isHighTargetAlarmActive && !_isLowTargetAlarmActive;
                RaisePropertyChanged();
                UpdateTargetAlarms();
            }
        }

        /// <summary>
        /// Starts true, so the target area shows as inactive before any alarm tag has arrived.
        /// </summary>
        private bool _isTargetAlarmDectivated = true;
        public bool IsTargetAlarmDectivated
        {
            get { return _isTargetAlarmDectivated; }
            set
            {
                _isTargetAlarmDectivated = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Starts true like the target flag; the ambient setters keep it equal to neither ambient
        /// alarm being active.
        /// </summary>
        private bool _isAmbientAlarmDectivated = true;
        public bool IsAmbientAlarmDectivated
        {
            get { return _isAmbientAlarmDectivated; }
            set
            {
                _isAmbientAlarmDectivated = value;
                RaisePropertyChanged();
            }
        }

        private bool _isHighAmbientAlarmActive;
        /// <summary>
        /// Recomputes IsAmbientAlarmDectivated and the ambient brushes the same way the target
        /// alarm setters do.
        /// </summary>
        public bool IsHighAmbientAlarmActive
        {
            get { return _isHighAmbientAlarmActive; }
            set
            {
                _isHighAmbientAlarmActive = value;
                IsAmbientAlarmDectivated = !_isHighAmbientAlarmActive && !_isLowAmbientAlarmActive;
                RaisePropertyChanged();
                UpdateAmbientAlarms();
            }
        }

        private bool _isLowAmbientAlarmActive;
        public bool IsLowAmbientAlarmActive
        {
            get { return _isLowAmbientAlarmActive; }
            set
            {
                _isLowAmbientAlarmActive = value;
                IsAmbientAlarmDectivated = !_isHighAmbientAlarmActive && !_isLowAmbientAlarmActive;
                RaisePropertyChanged();
                UpdateAmbientAlarms();
            }
        }


        private bool _isLowSignalAlarmActive;
        public bool IsLowSignalAlarmActive
        {
            get { return _isLowSignalAlarmActive; }
            set
            {
                _isLowSignalAlarmActive = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Builds a new brush from the theme colour on every read, and no change notification is
        /// raised for it.
        /// </summary>
        public Brush MainBorderBrush
        {
            get { return new SolidColorBrush(ThemeController.MainBorderBrush); }
        }

        private Brush _alarmActiveBorderBrush;
        /// <summary>
        /// Set by UpdateAmbientAlarms: red while an ambient alarm is active and null otherwise.
        /// </summary>
        public Brush AlarmActiveBorderBrush
        {
            get { return _alarmActiveBorderBrush; }
            set
            {
                _alarmActiveBorderBrush = value;
                RaisePropertyChanged();
            }
        }

        private Brush _alarmActiveBackgroundBrush;
        public Brush AlarmActiveBackgroundBrush
        {
            get { return _alarmActiveBackgroundBrush; }
            set
            {
                _alarmActiveBackgroundBrush = value;
                RaisePropertyChanged();
            }
        }


        private Brush _targetAlarmBorderBrush;
        /// <summary>
        /// Set by UpdateTargetAlarms; null clears the highlight.
        /// </summary>
        public Brush TargetAlarmBorderBrush
        {
            get { return _targetAlarmBorderBrush; }
            set
            {
                _targetAlarmBorderBrush = value;
                RaisePropertyChanged();
            }
        }

        private Brush _targetAlarmBackgroundBrush;
        public Brush TargetAlarmBackgroundBrush
        {
            get { return _targetAlarmBackgroundBrush; }
            set
            {
                _targetAlarmBackgroundBrush = value;
                RaisePropertyChanged();
            }
        }


        private string _topLabel;
        /// <summary>
        /// Reading falls back to the temperature resource string when the stored label is null,
        /// empty or whitespace, so the view always has text, while ShowTopLabel still reports false
        /// in that case. The setter notifies ShowTopLabel too.
        /// </summary>
        public string TopLabel
        {
            get { return string.IsNullOrWhiteSpace(_topLabel) || _topLabel == StringResources.System5_Temperature ? StringResources.System5_Temperature : _topLabel; }
            set
            {
                _topLabel = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(ShowTopLabel));
            }
        }

        /// <summary>
        /// Tests the stored field rather than the TopLabel getter, which never returns empty text.
        /// </summary>
        public bool ShowTopLabel
        {
            get { return !string.IsNullOrWhiteSpace(_topLabel); }
        }

        private string _bottomLabel;
        /// <summary>
        /// Unlike TopLabel, this returns the stored value unchanged; ShowBottomLabel is notified
        /// along with it.
        /// </summary>
        public string BottomLabel
        {
            get { return _bottomLabel; }
            set
            {
                _bottomLabel = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(ShowBottomLabel));
            }
        }




        private string _lmgHighAlarmLabel;
        /// <summary>
        /// Set by UpdateLmgAlarms to the names of the active high alarms, for example "A1", or "A1"
        /// and "A2" on separate lines.
        /// </summary>
        public string LmgHighAlarmLabel
        {
            get { return _lmgHighAlarmLabel; }
            set
            {
                _lmgHighAlarmLabel = value;
                RaisePropertyChanged();
            }
        }

        private string _lmgLowAlarmLabel;
        /// <summary>
        /// Low-limit counterpart filled by UpdateLmgAlarms; empty when no low alarm is active.
        /// </summary>
        public string LmgLowAlarmLabel
        {
            get { return _lmgLowAlarmLabel; }
            set
            {
                _lmgLowAlarmLabel = value;
                RaisePropertyChanged();
            }
        }



        public bool ShowBottomLabel
        {
            get { return !string.IsNullOrWhiteSpace(_bottomLabel); }
        }

        private bool _showInstrumentPane;
        /// <summary>
        /// Driven by UpdateSpotControls from the display settings, or forced false for LMG devices.
        /// </summary>
        public bool ShowInstrumentPane
        {
            get { return _showInstrumentPane; }
            set
            {
                _showInstrumentPane = value;
                RaisePropertyChanged();
            }
        }

        private bool _showAdvancedPane;
        public bool ShowAdvancedPane
        {
            get { return _showAdvancedPane; }
            set
            {
                _showAdvancedPane = value;
                RaisePropertyChanged();
            }
        }

        private bool _isLedEnabled;
        public bool IsLedEnabled
        {
            get { return _isLedEnabled; }
            set
            {
                _isLedEnabled = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Dialog services are assigned from outside after construction; Dispose casts each one to
        /// IDisposable, disposes it and clears it.
        /// </summary>
        public IDialogService System5ImageDialog { get; set; }
        public IDialogService ExceptionWindowDialog { get; set; }
        public ICommand System5ImageCommand { get; private set; }
        public ICommand DisplaySettingsCommand { get; private set; }

        /// <summary>
        /// Bound command that sends ToggleLed to the device; IsLedEnabled changes when the device
        /// reports a LEDState tag, not when the command is sent.
        /// </summary>
        public ICommand ToogleLedCommand { get; set; }

        public IDialogService System5SettingsDialog { get; set; }

        #endregion

        /// <summary>
        /// Shows the shared image window model without waiting for it; on failure the error is
        /// logged and shown in an exception dialog.
        /// </summary>
        void OpenSystem5Image()
        {
            try
            {
                System5ImageDialog.Show(_system5ImageWindowVM);
            }
            catch (Exception exception)
            {
                ErrorLogService.Error(GetType(), "Unable to open spot image window", exception, "OpenSystem5Image");
                var dialogVM = new ExceptionWindowViewModel(exception);
                ExceptionWindowDialog.ShowDialog(dialogVM);
            }
        }



        /// <summary>
        /// Edits a copy: the settings model is filled from _displaySettings, and IsLmgDevice is set
        /// afterwards so it can force both panes off. Only a true dialog result reads the edited
        /// values back, saves them under this view's id and applies them; false or null leaves
        /// everything unchanged.
        /// </summary>
        void OnShowSettings()
        {
            try
            {
                var settingsVM = new System5SettingsWindowViewModel();
                settingsVM.UpdateFromSettings(_displaySettings);
                settingsVM.IsLmgDevice = IsLmgDevice;

                var result = System5SettingsDialog.ShowDialog(settingsVM);
                if (result == true)
                {
                    _displaySettings = settingsVM.ReadAsSettings();
                    SaveDisplaySettings();
                    SetDisplaySettings();
                }
            }
            catch (Exception exception)
            {
                ErrorLogService.Error(GetType(), "Unable to open Spot display settings window", exception, "OnShowSettings");
                var dialogVM = new ExceptionWindowViewModel(exception);
                ExceptionWindowDialog.ShowDialog(dialogVM);
            }
        }

        private void OnToggleLed()
        {
            try
            {
                // The device command runs on a thread-pool task, so the handler returns without
                // waiting for the device.
                Task.Factory.StartNew(() => DeviceService.SendDeviceCommand(new TagId(DeviceName, "ToggleLed")));
            }
            catch (Exception exception)
            {
                ErrorLogService.Error(GetType(), "Unable to toggle Spot LED", exception, "OnToggleLed");
                var dialogVM = new ExceptionWindowViewModel(exception);
                ExceptionWindowDialog.ShowDialog(dialogVM);
            }
        }

        /// <summary>
        /// Highlights the target area while either limit alarm is active and clears both brushes
        /// otherwise.
        /// </summary>
        void UpdateTargetAlarms()
        {
            if (IsHighTargetAlarmActive || IsLowTargetAlarmActive)
            {
                TargetAlarmBackgroundBrush = Brushes.LightGoldenrodYellow;
                TargetAlarmBorderBrush = Brushes.Red;
            }
            else
            {
                TargetAlarmBackgroundBrush = null;
                TargetAlarmBorderBrush = null;
            }
        }

        /// <summary>
        /// Same rule as UpdateTargetAlarms, applied to the ambient alarm brushes.
        /// </summary>
        void UpdateAmbientAlarms()
        {
            if (IsHighAmbientAlarmActive || IsLowAmbientAlarmActive)
            {
                AlarmActiveBackgroundBrush = Brushes.LightGoldenrodYellow;
                AlarmActiveBorderBrush = Brushes.Red;
            }
            else
            {
                AlarmActiveBackgroundBrush = null;
                AlarmActiveBorderBrush = null;
            }
        }

        #region IObserver implementation

        /// <summary>
        /// Completion and errors from the tag source are ignored, and the view keeps its last
        /// values.
        /// </summary>
        public void OnCompleted() { }

        public void OnError(Exception error) { }

        /// <summary>
        /// Guards _tagQueue so that reading the tail task and appending to it happen as one step;
        /// without it two concurrent OnNext calls could chain onto the same task and run in
        /// parallel.
        /// </summary>
        private readonly object _tagQueueLock = new object();
        /// <summary>
        /// Tail of the processing chain; it starts as a completed task, so the first continuation
        /// is scheduled at once.
        /// </summary>
        private Task _tagQueue = Task.FromResult(true);

        /// <summary>
        /// Tags for other devices are dropped. Matching tags are processed on thread-pool tasks,
        /// so property setters run off the observer's thread, one tag at a time in arrival order.
        /// </summary>
        public void OnNext(Tag tag)
        {
            if (tag.Id.DeviceName != DeviceName)
            {
                return;
            }
            lock (_tagQueueLock)
            {
                // ContinueWith with default options runs whether the previous task succeeded or
                // threw, so an exception while handling one tag does not stop later tags from
                // being processed.
                _tagQueue = _tagQueue.ContinueWith(_ => OnNextInternal(tag), TaskScheduler.Default);
            }
        }

        /// <summary>
        /// Routes one tag by name to its setter, turning TimedDouble readings into display strings;
        /// a name that matches no case falls through the switch with no effect.
        /// </summary>
        public void OnNextInternal(Tag tag)
        {
            switch (tag.Id.TagName)
            {
                case TagDeviceName:
                    DeviceID = tag.GetValue<string>();
                    break;
                case TagIPAddress:
                    IPAddress = tag.GetValue<string>();
                    break;
                case TagInstrumentType:
                    InstrumentType = tag.GetValue<string>();
                    break;
                case TagTemp:
                    SpotTemp = AsDisplayTemperature(tag.GetValue<TimedDouble>());
                    break;
                case TagAmbientTemp:
                    AmbientTemp = AsDisplayTemperature(tag.GetValue<TimedDouble>());
                    break;
                case TagSignalPercentage:
                    SignalPercentage = tag.GetValue<double>();
                    break;
                case TagDetector1Temp:
                    Detector1Temp = AsDisplayTemperature(tag.GetValue<TimedDouble>());
                    break;
                case TagDetector2Temp:
                    Detector2Temp = AsDisplayTemperature(tag.GetValue<TimedDouble>());
                    break;
                case TagEmissivity1Out:
                    Emissivity1Out = AsDisplayEmissivity(tag.GetValue<TimedDouble>());
                    break;
                case TagEmissivity2Out:
                    Emissivity2Out = AsDisplayEmissivity(tag.GetValue<TimedDouble>());
                    break;
                case TagFirmwareVersion:
                    FirmwareVersion = tag.GetValue<string>();
                    break;
                case TagMode:
                    Mode = tag.GetValue<short>();
                    break;
                case TagUnits:
                    Units = tag.GetValue<string>();
                    break;
                // EnMode values above 2 mark a multi-detector device: 3 gives true, 2 gives false.
                case TagEnMode:
                    _enMode = tag.GetValue<short>();
                    IsMultiDetectorDevice = _enMode > 2;
                    break;
                case TagHighTargetAlarm:
                    IsHighTargetAlarmActive = tag.GetValue<bool>();
                    break;
                case TagLowTargetAlarm:
                    IsLowTargetAlarmActive = tag.GetValue<bool>();
                    break;
                case TagHighAmbientAlarm:
                    IsHighAmbientAlarmActive = tag.GetValue<bool>();
                    break;
                case TagLowAmbientAlarm:
                    IsLowAmbientAlarmActive = tag.GetValue<bool>();
                    break;
                case TagLowSignalAlarm:
                    IsLowSignalAlarmActive = tag.GetValue<bool>();
                    break;
                case TagIsConnected:
                    IsConnected = tag.GetValue<bool>();
                    break;
                case TagIsDeviceEnabled:
                    IsDeviceEnabled = tag.GetValue<bool>();
                    break;
                case IsLedEnabledTag:
                    IsLedEnabled = tag.GetValue<bool>();
                    break;

                // Each numbered-alarm case updates its cached field first and then recomputes all
                // derived alarm state from the four fields.
                case TagAlarm1:
                    _isAlarm1Active = tag.GetValue<bool>();
                    UpdateLmgAlarms();
                    break;
                case TagAlarm2:
                    _isAlarm2Active = tag.GetValue<bool>();
                    UpdateLmgAlarms();
                    break;
                case TagIsAlarm1High:
                    _isAlarm1High = tag.GetValue<bool>();
                    UpdateLmgAlarms();
                    break;
                case TagIsAlarm2High:
                    _isAlarm2High = tag.GetValue<bool>();
                    UpdateLmgAlarms();
                    break;
            }
        }       

        /// <summary>
        /// Combines the cached numbered alarms into the target alarm flags and the label text,
        /// counting each active alarm as high or low by its IsAlarmNHigh flag. Example: Alarm1
        /// active and high with Alarm2 active and low makes both target flags true, the high label
        /// "A1" plus a newline, and the low label "A2". With both active and high, the high label
        /// is "A1", newline, "A2" and the low label is empty.
        /// </summary>
        private void UpdateLmgAlarms()
        {
            // Going through the properties rather than the fields also updates the deactivated
            // flag and the target brushes in their setters.
            IsHighTargetAlarmActive = (_isAlarm1High && _isAlarm1Active || _isAlarm2High && _isAlarm2Active);
            IsLowTargetAlarmActive = (!_isAlarm1High && _isAlarm1Active || !_isAlarm2High && _isAlarm2Active);

            // Labels are rebuilt from empty on each call, so an alarm that has cleared drops out
            // of the text.
            var highLabel = "";
            var lowLabel = "";

            if (_isAlarm1Active)
            {
                if (_isAlarm1High)
                    highLabel = "A1" + Environment.NewLine;
                else
                    lowLabel = "A1" + Environment.NewLine;  
            }
            if (_isAlarm2Active)
            {
                if (_isAlarm2High)
                    highLabel += "A2";
                else
                    lowLabel += "A2";
            }


            LmgHighAlarmLabel = highLabel;
            LmgLowAlarmLabel = lowLabel;
        }

        #endregion

        /// <summary>
        /// Splits on '_' and returns both parts only when there are exactly two: "dev_temp" gives
        /// ("dev", "temp"), while null, empty, "a" or "a_b_c" give a pair of nulls.
        /// </summary>
        private Tuple<string, string> SplitTagId(string tagId)
        {
            if (!string.IsNullOrEmpty(tagId))
            {
                var strings = tagId.Split('_');
                if (strings.Length == 2)
                {
                    return new Tuple<string, string>(strings[0], strings[1]);
                }
            }
            return new Tuple<string, string>(null, null);
        }


        /// <summary>
        /// A reading is shown only if it is valid and stamped less than five seconds before now; a
        /// value 6 seconds old yields InvalidTempMarker. With an Unknown data context the raw value
        /// is formatted to one decimal in the current culture, so 123.456 shows as 123.5 with the
        /// culture's separator; otherwise the converter formats the value and adds its unit.
        /// </summary>
        private static string AsDisplayTemperature(TimedDouble tempTag)
        {
            if (tempTag.IsValid)
            {
                if ((DateTime.Now - tempTag.TimeStamp).TotalSeconds < 5)
                {
                    if (tempTag.DataContext == TagDataContext.Unknown)
                        return tempTag.Value.ToString("f1", System.Globalization.CultureInfo.CurrentCulture); 

                    return MetricToDisplayUnitConverter.ConvertAndAppendUnit(tempTag.Value, tempTag.DataContext, "F1"); 
                    
                }
            }
            return InvalidTempMarker;  
        }

        /// <summary>
        /// Uses the same validity and five-second freshness rule as temperatures but formats to
        /// three decimals, so 0.95 shows as 0.950.
        /// </summary>
        private static string AsDisplayEmissivity(TimedDouble tempTag)
        {
            if (tempTag.IsValid)
            {
                if ((DateTime.Now - tempTag.TimeStamp).TotalSeconds < 5)
                {
                    return Math.Round(tempTag.Value, 3).ToString("f3", System.Globalization.CultureInfo.CurrentCulture);
                }
            }
            return InvalidTempMarker;  
        }

        /// <summary>
        /// Pushes the stored labels into TopLabel and BottomLabel, then re-derives pane visibility,
        /// which also respects IsLmgDevice.
        /// </summary>
        void SetDisplaySettings()
        {
            TopLabel = _displaySettings.TopLabel;
            BottomLabel = _displaySettings.BottomLabel;
            UpdateSpotControls();
        }

        /// <summary>
        /// Serialises the current settings with AsString and stores them under this view's id.
        /// </summary>
        void SaveDisplaySettings()
        {
            ru.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewId, _displaySettings.AsString()));
            ru.DisplaySettings = ru.DisplaySettings;
        }

        /// <summary>
        /// Stores the current settings under this view's id like SaveDisplaySettings, but does
        /// nothing when ru is null and leaves out SaveDisplaySettings' second assignment.
        /// </summary>
        internal void UpdateControlSetting()
        {
            if(ru != null)
                ru.DisplaySettings.UpdateControlSetting(new SimpleConfiguration(_viewId, _displaySettings.AsString()));
        }

        /// <summary>
        /// An LMG device hides both panes whatever the settings say; otherwise each pane follows
        /// its display setting.
        /// </summary>
        void UpdateSpotControls()
        {
            if (IsLmgDevice)
            {
                ShowInstrumentPane = false;
                ShowAdvancedPane = false;
            }
            else
            {
                ShowInstrumentPane = _displaySettings.ShowInstrumentPane;
                ShowAdvancedPane = _displaySettings.ShowAdvancedPane;
            }
        }

        #region Disposable



        /// <summary>
        /// Runs once, since later calls see _disposed and return. Each dialog service is disposed
        /// and cleared, the display settings are saved, and only then does the base class dispose.
        /// </summary>
        public override void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                if (System5ImageDialog != null)
                {
                    ((IDisposable)System5ImageDialog).Dispose();
                    System5ImageDialog = null;
                }
                if (System5SettingsDialog != null)
                {
                    ((IDisposable)System5SettingsDialog).Dispose();
                    System5SettingsDialog = null;
                }
                if (ExceptionWindowDialog != null)
                {
                    ((IDisposable)ExceptionWindowDialog).Dispose();
                    ExceptionWindowDialog = null;
                }
                SaveDisplaySettings();
                base.Dispose();
            }
        }
        #endregion
    }
}

/*
 * Backs a dialog that edits one background video recording setup, fixed at construction to a
 * recording mode: manual, triggered, continuous, signal or timed acquisition. One constructor
 * builds defaults for that mode from the device service, the trigger configuration, the tag list
 * and existing recordings. The other runs it first and then copies in a saved
 * VideoRecordingSettings. Several setters cascade: choosing a device can force the PNG format, and
 * each format change refreshes every format flag. OK runs a chain of validators that stops at the
 * first failure and sets ErrorMessage, and AsSettings turns the state back into settings for the
 * mode.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.Processors;
using DalneTec.Processors.Recording;
using DalneTec.Tags;
using DalneTec.UI.Wpf.Resources;
using Ookii.Dialogs.Wpf;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// Holds the dialog state for one recording; OK and Cancel close through the base
    /// OnCloseRequest with a true or false result.
    /// </summary>
    public class VideoRecordingSettingsViewModel : MessageViewModel
    {
        #region Fields

        /// <summary>
        /// Fixed for the life of the view model; it picks the header, the visible panels, which
        /// validators run and which factory AsSettings calls.
        /// </summary>
        private readonly BackgroundRecordingMode _recordingMode;

        private String _deviceName;
        private String _triggerName;
        private Boolean _isValidationError;
        private String _errorMessage;
        private List<String> _availableTriggers;
        private TimeSpan _triggerRecordingDelayTime;
        private TimeSpan _triggerPreRecordingTime;
        private TimeSpan _triggerPostRecordingTime;
        private TimeSpan _continuousStartTime;
        private TimeSpan _continuousStopTime;
        private Boolean _isStopRecordingAfterTimePeriod;
        private TimeSpan _triggerRecordingStopTime;
        private Boolean _isSignalStopRecordingAfterTimePeriod;
        private TimeSpan _signalRecordingStopTime;
        /// <summary>
        /// Assigned once in the constructor from the mode, with a generic title for any mode not
        /// listed.
        /// </summary>
        private readonly string
            _header;
        private String _fileSaveLocation;
        private bool _isAppendTriggerNameToFileName;
        private bool _isPrefixNameToFileName;
        private bool _isFileSettingsEnabled;
        private readonly DeviceService _deviceService;
        private readonly List<string> _tagList;
        private readonly TagStore _tagStore;
        /// <summary>
        /// Starts at 7 fps until a saved rate or user input replaces it; the FrameRate setter keeps
        /// it positive.
        /// </summary>
        private double _frameRate = 7.0;
        /// <summary>
        /// Names of existing timed acquisition recordings, used to reject a duplicate name when not
        /// in edit mode.
        /// </summary>
        private List<string> _timedAcquisitionList;
        private RecordingFormat _recordingFormat;
        private bool _isDeviceSpot;
        private string _recordingName;
        /// <summary>
        /// The defaults of one minute between acquisitions and 59 seconds of recording already meet
        /// the Erfx rule that the duration stays below the interval.
        /// </summary>
        private TimeSpan _timeAcquiredInterval = TimeSpan.FromMinutes(1);
        private TimeSpan _recordDuration = TimeSpan.FromSeconds(59);
        private bool _isAppendTagValueToFileName;
        private string _selectedTagName;
        /// <summary>
        /// Cached value of IsFileSettingsEnabled AND IsAppendTagValueToFileName, kept current by
        /// UpdateIfCheckboxesChecked.
        /// </summary>
        private bool _ifBothCheckboxesChecked;
        #endregion

        #region Constructors

        /// <summary>
        /// Builds defaults for a new recording in the given mode. Order matters: the device list is
        /// filtered before DeviceName takes its first entry, and the DeviceName setter can switch
        /// the format to PNG before the timed acquisition default of Imgx is applied.
        /// </summary>
        public VideoRecordingSettingsViewModel(BackgroundRecordingMode recordingMode)
        {
            _recordingMode = recordingMode;

            switch (_recordingMode)
            {
                case BackgroundRecordingMode.Manual:
                {
                    _header = StringResources.ManualVideoRecordingSettings_Title;
                    break;
                }
                case BackgroundRecordingMode.Triggered:
                {
                    _header = StringResources.TriggerVideoRecordingSettings_Title;
                    break;
                }
                case BackgroundRecordingMode.Continuous:
                {
                    _header = StringResources.ContinuousVideoRecordingSettings_Title;
                    break;
                }
                case BackgroundRecordingMode.Signal:
                {
                    _header = StringResources.SignalVideoRecordingSettings_Title;
                    break;
                }
                case BackgroundRecordingMode.TimedAcquisition:
                {
                    _header = StringResources.VideoLiveSettings_TimedAcquisitionTitle;
                    break;
                }
                default:
                {
                    _header = StringResources.VideoRecordingSettings_Title;
                    break;
                }
            }

            _deviceService = ServiceLocator.Current.GetInstance<DeviceService>();

            // Every known device name, before any filtering by mode.
            DeviceNames = _deviceService.GetDevicesInformation().Select(x => x.Name).ToList();

            // Triggered mode keeps spot thermometers in the list and also loads the trigger names,
            // selecting the first one.
            if (recordingMode == BackgroundRecordingMode.Triggered)
            {
                this.LoadTriggers();
            }
            else
            {
                // Spot thermometers are offered only in triggered mode. Every other mode drops
                // them from the device list before DeviceName is set from that list.
                DeviceNames.RemoveAll(d => _deviceService.GetDevice(d) is SpotThermometerBase);
            }
            // Null when no device remains, which validation then rejects. Setting it also sets
            // IsDeviceSpot, so a spot thermometer in first place forces PNG.
            DeviceName = DeviceNames.FirstOrDefault();

            this.CreateCommandInstance();

            // The save folder starts as the configured RecordingPath; the settings constructor
            // keeps it unless a non-empty location is stored.
            this.FileSaveLocation = ru.DataManagementSettings.RecordingPath;

            _tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            _tagList = new List<string>();
            // Fills the list in place; TagList exposes this same list for choosing the tag whose
            // value goes into file names.
            ProcessHelper.GetListOfTags(_tagList);

            // Spot thermometers were already removed in this mode, so nothing later in this
            // constructor replaces the Imgx default.
            if (recordingMode == BackgroundRecordingMode.TimedAcquisition)
                RecordingFormat = RecordingFormat.Imgx;

            // Runs for every mode, so the duplicate-name check always has a list, which is empty
            // when no timed acquisitions exist.
            this.LoadTimedAcquisitionRecordings();
        }

        /// <summary>
        /// Collects the RecordingName of each process known to VideoRecordingService whose settings
        /// use TimedAcquisition mode. If the service returns no collection, the list stays empty.
        /// </summary>
        private void LoadTimedAcquisitionRecordings()
        {
            _timedAcquisitionList = new List<string>();
            var processes = ServiceLocator.Current.GetInstance<VideoRecordingService>().RecordingProcesses;
            if (processes != null)
            {
                _timedAcquisitionList = processes.Where(item => item.VideoRecordingSettings.RecordingMode == BackgroundRecordingMode.TimedAcquisition).Select(item => item.VideoRecordingSettings.RecordingName).ToList();
            }
        }

        /// <summary>
        /// Reopens saved settings. The mode constructor runs first to build lists and defaults,
        /// then each saved value replaces its default. Assigning DeviceName again re-evaluates
        /// IsDeviceSpot, but the later direct RecordingFormat assignment restores the saved format.
        /// </summary>
        public VideoRecordingSettingsViewModel(VideoRecordingSettings settings)
            : this(settings.RecordingMode)
        {
            DeviceName = settings.DeviceName;
            FrameRate = settings.FrameRate;

            // ensure this is a valid fps
            CameraBase camera = ServiceLocator.Current.GetInstance<DeviceService>().GetDevice(DeviceName) as CameraBase;

            if(camera != null)
            {
                // Only camera devices are checked. A saved rate above the camera's reported rate
                // is lowered to it: saved 30 with a camera at 9 becomes 9. A reported rate of zero
                // or less leaves the saved value.
                double max_fps = camera.GetFrameRate();

                if(max_fps > 0 && settings.FrameRate > max_fps)
                {
                    FrameRate = max_fps;
                }
            }

            ContinuousStartTime = settings.ContinuousStartTime;
            ContinuousStopTime = settings.ContinuousStopTime;
            // Replaces the first trigger chosen by LoadTriggers, even when the name is not in
            // AvailableTriggers.
            TriggerName = settings.TriggerName;
            TriggerRecordingDelayTime = settings.TriggerRecordingDelay;
            this.RecordingFormat = settings.RecordingFormat;
            this.TriggerPreRecordingTime = settings.TriggerPreRecordingTime;
            this.TriggerPostRecordingTime = settings.TriggerPostRecordingTime;
            // This setter zeroes TriggerPostRecordingTime when true and TriggerRecordingStopTime
            // when false, so it has to sit between those two assignments. A saved stop time
            // survives, while a saved post time is cleared when stop-after-period is on.
            this.IsStopRecordingAfterTimePeriod = settings.IsStopRecordingAfterTimePeriod;
            this.TriggerRecordingStopTime = settings.TriggerRecordingStopTime;
            this.IsSignalStopRecordingAfterTimePeriod = settings.IsSignalStopRecordingAfterTimePeriod;
            this.SignalRecordingStopTime = settings.SignalRecordingStopTime;
            this.IsFileSettingsEnabled = settings.IsFileSettingsEnabled;
            // An empty stored location keeps the default recording path set by the mode
            // constructor.
            if (!string.IsNullOrEmpty(settings.FileSaveLocation))
            {
                this.FileSaveLocation = settings.FileSaveLocation;
            }
            this.IsAppendTriggerNameToFileName = settings.IsAppendTriggerNameToFileName;
            this.IsPrefixNameToFileName = settings.IsPrefixNameToFileName;
            this.TimeAcquiredInterval = settings.TimeAcquiredInterval;
            this.RecordingName = settings.RecordingName;
            this.RecordDuration = settings.RecordDuration;
            // An empty stored tag name leaves SelectedTagName unset.
            if (!string.IsNullOrEmpty(settings.SelectedTagName))
            {
                this.SelectedTagName = settings.SelectedTagName;
            }
            this.IsAppendTagValueToFileName = settings.IsAppendTagValueToFileName;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The commands are created by CreateCommandInstance during construction. Cancel closes
        /// with false, and OK closes with true only when validation passes.
        /// </summary>
        public ICommand OkCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public ICommand SaveLocationCommand { get; private set; }

        public string Header
        {
            get { return _header; }
        }

        /// <summary>
        /// This and the other Show flags come only from the fixed mode, so they raise no change
        /// notifications.
        /// </summary>
        public bool ShowRecordingPeriod
        {
            get { return (_recordingMode == BackgroundRecordingMode.Continuous); }
        }

        public bool ShowTriggerSettings
        {
            get { return _recordingMode == BackgroundRecordingMode.Triggered; }
        }

        public bool ShowSignalSettings
        {
            get { return _recordingMode == BackgroundRecordingMode.Signal; }
        }

        public bool ShowTimedAcquisition
        {
            get { return _recordingMode == BackgroundRecordingMode.TimedAcquisition; }
        }

        /// <summary>
        /// True for Triggered and Signal, the two modes whose AsSettings output carries a recording
        /// format and a stop-after-period option.
        /// </summary>
        public bool ShowRecordingModeSettings
        {
            get { return _recordingMode == BackgroundRecordingMode.Triggered || _recordingMode == BackgroundRecordingMode.Signal; }
        }

        /// <summary>
        /// The single source for all format flags. Each Is... flag reads _recordingFormat, so the
        /// setter raises them all and radio-style bindings stay in step. Unlike the flag setters,
        /// this setter does not check for spot thermometers.
        /// </summary>
        public RecordingFormat RecordingFormat
        {
            get { return _recordingFormat; }
            set
            {
                _recordingFormat = value;
                RaisePropertyChanged(nameof(RecordingFormat));
                RaisePropertyChanged(nameof(IsMultiFrame));
                RaisePropertyChanged(nameof(IsSingleFrame));
                RaisePropertyChanged(nameof(IsSingleFrameCsv));
                RaisePropertyChanged(nameof(IsSingleFrameImgx));
                RaisePropertyChanged(nameof(IsSingleFramePng));
                RaisePropertyChanged(nameof(IsCaptureScreenEnabled));
                RaisePropertyChanged(nameof(IsSingleFrameJpeg));
                RaisePropertyChanged(nameof(IsSingleFrameBmp));
            }
        }

        /// <summary>
        /// Filled only in Triggered mode by LoadTriggers; in other modes it stays null.
        /// </summary>
        public List<string> AvailableTriggers
        {
            get { return _availableTriggers; }
            set
            {
                _availableTriggers = value;
                RaisePropertyChanged(nameof(AvailableTriggers));
            }
        }

        public TimeSpan TriggerRecordingDelayTime
        {
            get { return _triggerRecordingDelayTime; }
            set
            {
                _triggerRecordingDelayTime = value;
                RaisePropertyChanged(nameof(TriggerRecordingDelayTime));
            }
        }

        /// <summary>
        /// Set by the DeviceName setter. Turning it on forces PNG, the only format the flag setters
        /// allow for spot thermometers. Turning it off leaves the format as it is.
        /// </summary>
        public bool IsDeviceSpot
        {
            get { return _isDeviceSpot; }
            set
            {
                _isDeviceSpot = value;
                RaisePropertyChanged(nameof(IsDeviceSpot));
                if (_isDeviceSpot)
                {
                    this.IsSingleFramePng = true;
                }
            }
        }

        /// <summary>
        /// Each format flag setter acts like a radio button: true selects its format and false does
        /// nothing, because a flag is cleared by selecting another format. For a spot device, any
        /// assignment, true or false, switches to PNG instead.
        /// </summary>
        public bool IsMultiFrame
        {
            get { return _recordingFormat == RecordingFormat.Erfx; }
            set
            {
                if (this.IsDeviceSpot)
                {
                    this.IsSingleFramePng = true;
                }
                else
                {
                    if (value)
                        RecordingFormat = RecordingFormat.Erfx;
                }
            }
        }

        public bool IsSingleFrameImgx
        {
            get { return _recordingFormat == RecordingFormat.Imgx; }
            set
            {
                if (IsDeviceSpot)
                {
                    this.IsSingleFramePng = true;
                }
                else
                {
                    if (value)
                        RecordingFormat = RecordingFormat.Imgx;
                }
            }
        }

        public bool IsSingleFrameCsv
        {
            get { return _recordingFormat == RecordingFormat.Csv; }
            set
            {
                if (IsDeviceSpot)
                {
                    this.IsSingleFramePng = true;
                }
                else
                {
                    if (value)
                        RecordingFormat = RecordingFormat.Csv;
                }
            }
        }

        /// <summary>
        /// PNG is the one format open to spot devices, so this setter has no spot check.
        /// </summary>
        public bool IsSingleFramePng
        {
            get { return _recordingFormat == RecordingFormat.Png; }
            set
            {
                if (value)
                    RecordingFormat = RecordingFormat.Png;
            }
        }

        public bool IsSingleFrameJpeg
        {
            get { return _recordingFormat == RecordingFormat.Jpeg; }
            set
            {
                if (IsDeviceSpot)
                {
                    this.IsSingleFramePng = true;
                }
                else
                {
                    if (value)
                        RecordingFormat = RecordingFormat.Jpeg;
                }
            }
        }
        public bool IsSingleFrameBmp
        {
            get { return _recordingFormat == RecordingFormat.Bmp; }
            set
            {
                if(IsDeviceSpot)
                {
                    this.IsSingleFramePng = true;
                }
                else
                {
                    if(value)
                    {
                        RecordingFormat = RecordingFormat.Bmp;
                    }
                }
            }
        }

        /// <summary>
        /// Any assignment, true or false, first raises a zero trigger delay to one second; a true
        /// value then switches to full-screen capture. There is no spot check here.
        /// </summary>
        public bool IsCaptureScreenEnabled
        {
            get { return _recordingFormat == RecordingFormat.CaptureFullScreen; }
            set
            {
                if (this.TriggerRecordingDelayTime == TimeSpan.Zero)
                {
                    this.TriggerRecordingDelayTime = TimeSpan.FromSeconds(1);
                }
                if (value)
                    RecordingFormat = RecordingFormat.CaptureFullScreen;
            }
        }

        /// <summary>
        /// Every format other than Erfx counts as single-frame; the RecordingFormat setter raises
        /// its change notification.
        /// </summary>
        public bool IsSingleFrame { get => !IsMultiFrame; }

        public TimeSpan TriggerPreRecordingTime
        {
            get { return _triggerPreRecordingTime; }
            set
            {
                _triggerPreRecordingTime = value;
                RaisePropertyChanged(nameof(TriggerPreRecordingTime));
            }
        }

        public TimeSpan TriggerPostRecordingTime
        {
            get { return _triggerPostRecordingTime; }
            set
            {
                _triggerPostRecordingTime = value;
                RaisePropertyChanged(nameof(TriggerPostRecordingTime));
            }
        }

        /// <summary>
        /// Looks up the device to keep IsDeviceSpot in step. If the lookup returns null,
        /// IsDeviceSpot keeps its previous value.
        /// </summary>
        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                _deviceName = value;
                RaisePropertyChanged(nameof(DeviceName));
                var device = _deviceService.GetDevice(value);
                if (ReferenceEquals(device, null) == false)
                {
                    var result = device as SpotThermometerBase;
                    if (ReferenceEquals(result, null) == false)
                    {
                        IsDeviceSpot = true;
                    }
                    else
                    {
                        IsDeviceSpot = false;
                    }
                }
            }
        }

        public string TriggerName
        {
            get { return _triggerName; }
            set
            {
                _triggerName = value;
                RaisePropertyChanged(nameof(TriggerName));
            }
        }

        /// <summary>
        /// Zero, negative and NaN values are ignored without error, so the rate stays positive. A
        /// change also refreshes RecordingTimeInterval.
        /// </summary>
        public double FrameRate
        {
            get { return _frameRate; }
            set
            {
                if (value > 0)
                {
                    _frameRate = value;
                    RaisePropertyChanged(nameof(FrameRate));
                    RaisePropertyChanged(nameof(RecordingTimeInterval));
                }
            }
        }

        /// <summary>
        /// The same rate given as seconds per frame: 7 fps reads as about 0.143 s, and setting 0.5
        /// s stores 2 fps. A negative interval gives a negative rate, which FrameRate ignores.
        /// </summary>
        public TimeSpan RecordingTimeInterval
        {
            get { return TimeSpan.FromSeconds(1.0 / _frameRate); }
            set { FrameRate = (1.0 / value.TotalSeconds); }
        }

        public string RecordingName
        {
            get { return _recordingName; }
            set
            {
                _recordingName = value;
                RaisePropertyChanged(nameof(RecordingName));
            }
        }

        /// <summary>
        /// Set by the caller; when true, a timed acquisition may keep a name that is already in the
        /// list of existing names.
        /// </summary>
        public bool IsEditMode { get; set; }

        public TimeSpan TimeAcquiredInterval
        {
            get { return _timeAcquiredInterval; }
            set
            {
                _timeAcquiredInterval = value;
                RaisePropertyChanged(nameof(TimeAcquiredInterval));
            }
        }

        public TimeSpan RecordDuration
        {
            get { return _recordDuration; }
            set
            {
                _recordDuration = value;
                RaisePropertyChanged(nameof(RecordDuration));
            }
        }
        /// <summary>
        /// Built once in the constructor; depending on the mode, spot thermometers may have been
        /// removed from it.
        /// </summary>
        public List<string> DeviceNames { get; private set; }

        public TimeSpan ContinuousStartTime
        {
            get { return _continuousStartTime; }
            set
            {
                _continuousStartTime = value;
                RaisePropertyChanged(nameof(ContinuousStartTime));
            }
        }

        public TimeSpan ContinuousStopTime
        {
            get { return _continuousStopTime; }
            set
            {
                _continuousStopTime = value;
                RaisePropertyChanged(nameof(ContinuousStopTime));
            }
        }

        /// <summary>
        /// ValidateSettings sets this to the inverse of the latest validation result.
        /// </summary>
        public bool IsValidationError
        {
            get
            {
                return this._isValidationError;
            }
            set
            {
                this._isValidationError = value;
            }
        }

        /// <summary>
        /// Holds the message from the first failed validator or from a failed folder browse.
        /// Nothing here clears it when a later validation passes.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return this._errorMessage;
            }
            set
            {
                this._errorMessage = value;
                this.RaisePropertyChanged(nameof(ErrorMessage));
            }
        }
        /// <summary>
        /// Turning it on zeroes the post-recording time, and turning it off zeroes the stop time,
        /// so only one way of ending a triggered recording keeps a value.
        /// </summary>
        public bool IsStopRecordingAfterTimePeriod
        {
            get { return _isStopRecordingAfterTimePeriod; }
            set
            {
                _isStopRecordingAfterTimePeriod = value;
                if(value)
                    this.TriggerPostRecordingTime = TimeSpan.FromSeconds(0);
                else
                    this.TriggerRecordingStopTime = TimeSpan.FromSeconds(0);

                RaisePropertyChanged(nameof(IsStopRecordingAfterTimePeriod));
            }
        }

        public TimeSpan TriggerRecordingStopTime
        {
            get { return _triggerRecordingStopTime; }
            set
            {
                _triggerRecordingStopTime = value;
                RaisePropertyChanged(nameof(TriggerRecordingStopTime));
            }
        }
        /// <summary>
        /// Unlike the triggered flag, this one clears nothing. When it is on and the format is
        /// Erfx, ValidateMultiFrameMode requires a non-zero SignalRecordingStopTime.
        /// </summary>
        public bool IsSignalStopRecordingAfterTimePeriod
        {
            get { return _isSignalStopRecordingAfterTimePeriod; }
            set
            {
                _isSignalStopRecordingAfterTimePeriod = value;
                RaisePropertyChanged(nameof(IsSignalStopRecordingAfterTimePeriod));
            }
        }

        public TimeSpan SignalRecordingStopTime
        {
            get { return _signalRecordingStopTime; }
            set
            {
                _signalRecordingStopTime = value;
                RaisePropertyChanged(nameof(SignalRecordingStopTime));
            }
        }
        public bool IsAppendTriggerNameToFileName
        {
            get { return _isAppendTriggerNameToFileName; }
            set
            {
                _isAppendTriggerNameToFileName = value;
                RaisePropertyChanged(nameof(IsAppendTriggerNameToFileName));
            }
        }

        public bool IsPrefixNameToFileName
        {
            get { return _isPrefixNameToFileName; }
            set
            {
                _isPrefixNameToFileName = value;
                this.RaisePropertyChanged(nameof(IsPrefixNameToFileName));
            }
        }

        /// <summary>
        /// Surrounding whitespace is trimmed before the value is stored, so the value must not be
        /// null.
        /// </summary>
        public string FileSaveLocation
        {
            get { return _fileSaveLocation; }
            set
            {
                _fileSaveLocation = value.Trim();
                RaisePropertyChanged(nameof(FileSaveLocation));
            }
        }

        /// <summary>
        /// Choosing a folder in the browser also turns this on; any change refreshes
        /// IfBothCheckboxesChecked.
        /// </summary>
        public bool IsFileSettingsEnabled
        {
            get { return _isFileSettingsEnabled; }
            set
            {
                _isFileSettingsEnabled = value;
                RaisePropertyChanged(nameof(IsFileSettingsEnabled));
                this.UpdateIfCheckboxesChecked();
            }
        }

        public bool IsAppendTagValueToFileName
        {
            get { return _isAppendTagValueToFileName; }
            set
            {
                _isAppendTagValueToFileName = value;
                this.RaisePropertyChanged(nameof(IsAppendTagValueToFileName));
                this.UpdateIfCheckboxesChecked();
            }
        }

        /// <summary>
        /// Recomputes the combined flag after either input changes.
        /// </summary>
        private void UpdateIfCheckboxesChecked()
        {
            this.IfBothCheckboxesChecked = (this.IsFileSettingsEnabled && this.IsAppendTagValueToFileName);
        }

        /// <summary>
        /// The list filled in the constructor; it is not refreshed afterwards.
        /// </summary>
        public List<string> TagList
        {
            get { return _tagList; }
        }

        public string SelectedTagName
        {
            get { return _selectedTagName; }
            set
            {
                _selectedTagName = value;
                RaisePropertyChanged(nameof(SelectedTagName));
            }
        }

        /// <summary>
        /// Usually driven by UpdateIfCheckboxesChecked; it raises a notification only when the
        /// value actually changes.
        /// </summary>
        public bool IfBothCheckboxesChecked
        {
            get
            {
                return this._ifBothCheckboxesChecked;
            }
            set
            {
                if (this._ifBothCheckboxesChecked != value)
                {
                    this._ifBothCheckboxesChecked = value;
                    RaisePropertyChanged(nameof(IfBothCheckboxesChecked));
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Binds each command to its handler; called once from the mode constructor.
        /// </summary>
        private void CreateCommandInstance()
        {
            this.SaveLocationCommand = new DelegateCommand(this.StorageLocationBrowser);
            this.OkCommand = new DelegateCommand(this.OnSave);
            this.CancelCommand = new DelegateCommand(this.OnCancel);
        }

        private void OnCancel()
        {
            base.OnCloseRequest(false);
        }

        /// <summary>
        /// Closes with a true result only when every validator passes; otherwise the dialog does
        /// not close and ErrorMessage holds the reason.
        /// </summary>
        private void OnSave()
        {
            if (this.ValidateSettings())
                base.OnCloseRequest(true);
        }

        /// <summary>
        /// Fills AvailableTriggers with the configured trigger names and selects the first one.
        /// With no configuration or no triggers, TriggerName stays null, and ValidateTriggeredMode
        /// then rejects it.
        /// </summary>
        private void LoadTriggers()
        {
            var settingsBase = ServiceLocator.Current.GetInstance<SettingsBase>();
            var triggerSettings = settingsBase.TriggerConfiguration;
            this.AvailableTriggers = new List<string>();
            if (!ReferenceEquals(triggerSettings, null))
            {
                AvailableTriggers.AddRange(triggerSettings.Triggers.Select(y => y.Name));
                TriggerName = AvailableTriggers.FirstOrDefault();
            }
        }

        /// <summary>
        /// Opens a folder picker that starts at the current location when one is set. Choosing a
        /// folder turns file settings on and stores the path; cancelling changes nothing. Any
        /// exception is logged as fatal and reported through ErrorMessage.
        /// </summary>
        private void StorageLocationBrowser()
        {
            try
            {
                var folderBrowserDialog = new VistaFolderBrowserDialog();
                if (!string.IsNullOrWhiteSpace(FileSaveLocation))
                {
                    folderBrowserDialog.SelectedPath = FileSaveLocation;
                }
                if (folderBrowserDialog.ShowDialog() == true)
                {
                    IsFileSettingsEnabled = true;
                    FileSaveLocation = folderBrowserDialog.SelectedPath.ToString();
                    this.RaisePropertyChanged(nameof(FileSaveLocation));
                }
            }
            catch (Exception exception)
            {
                this.ErrorMessage = StringResources.Error_FilePath;
                ErrorLogService.Fatal(GetType(), "Error while selecting file path", exception, nameof(StorageLocationBrowser));
                new ExceptionWindowViewModel(exception);
            }
        }

        /// <summary>
        /// Converts the dialog state into settings for the fixed mode. Manual output carries only
        /// device and rate, and continuous output adds the start and stop times; the format and
        /// file options are dropped for both. Any unlisted mode falls back to manual.
        /// </summary>
        public VideoRecordingSettings AsSettings()
        {
            var recordingFormat = _recordingFormat;
            switch (_recordingMode)
            {
                case BackgroundRecordingMode.Manual:
                    {
                        return VideoRecordingSettings.CreateManualSettings(this.DeviceName, this.FrameRate);
                    }
                case BackgroundRecordingMode.Continuous:
                    {
                        return VideoRecordingSettings.CreateContinuousSettings(this.DeviceName, this.FrameRate, this.ContinuousStartTime, this.ContinuousStopTime);
                    }
                case BackgroundRecordingMode.Triggered:
                    {
                        return VideoRecordingSettings.CreateTriggeredSettings(GetTriggerSettings(recordingFormat));
                    }
                case BackgroundRecordingMode.Signal:
                    {
                        return VideoRecordingSettings.CreateSignalSettings(
                            new VideoRecordingSignalSettings
                            {
                                DeviceName = DeviceName,
                                FrameRate = FrameRate,
                                RecordingFormat = recordingFormat,
                                IsSignalStopRecordingAfterTimePeriod = IsSignalStopRecordingAfterTimePeriod,
                                SignalRecordingStopTime = SignalRecordingStopTime
                            });
                    }
                case BackgroundRecordingMode.TimedAcquisition:
                    {
                        return VideoRecordingSettings.CreateTimedAcquisitionSettings(GetTimedAcquisitionSettings(recordingFormat));
                    }
                default:
                    {
                        return VideoRecordingSettings.CreateManualSettings(this.DeviceName, this.FrameRate);
                    }
            }
        }

        /// <summary>
        /// Carries the naming, timing, folder and prefix fields, but none of the trigger, tag or
        /// file-settings-enabled options.
        /// </summary>
        private VideoRecordingTimedAcquisitionSettings GetTimedAcquisitionSettings(RecordingFormat recordingFormat)
        {
            var settings = new VideoRecordingTimedAcquisitionSettings()
            {
                DeviceName = this.DeviceName,
                FrameRate = this.FrameRate,
                RecordingFormat = recordingFormat,
                FileSaveLocation = this.FileSaveLocation,
                TimeAcquiredInterval = this.TimeAcquiredInterval,
                RecordDuration = this.RecordDuration,
                IsPrefixNameToFileName = this.IsPrefixNameToFileName,
                RecordingName = this.RecordingName
            };
            return settings;
        }

        /// <summary>
        /// Carries every trigger, timing, file and tag option, but not IsPrefixNameToFileName or
        /// the timed acquisition fields.
        /// </summary>
        private VideoRecordingTriggerSettings GetTriggerSettings(RecordingFormat recordingFormat)
        {
            var settings = new VideoRecordingTriggerSettings()
            {
                DeviceName = this.DeviceName,
                FrameRate = this.FrameRate,
                RecordingFormat = recordingFormat,
                TriggerName = this.TriggerName,
                DelayTime = this.TriggerRecordingDelayTime,
                PreRecordTime = this.TriggerPreRecordingTime,
                PostRecordTime = this.TriggerPostRecordingTime,
                IsStopRecordingAfterTimePeriod = this.IsStopRecordingAfterTimePeriod,
                TriggerRecordingStopTime = this.TriggerRecordingStopTime,
                FileSaveLocation = this.FileSaveLocation,
                IsAppendTriggerNameToFileName = this.IsAppendTriggerNameToFileName,
                IsAppendTagValueToFileName = this.IsAppendTagValueToFileName,
                SelectedTagName = this.SelectedTagName,
                IsFileSettingsEnabled = this.IsFileSettingsEnabled
            };
            return settings;
        }

        /// <summary>
        /// Stores the outcome in IsValidationError and returns true when the settings are valid.
        /// </summary>
        private bool ValidateSettings()
        {
            this.IsValidationError = !this.ValidateFields();
            return !this.IsValidationError;
        }

        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure, so ErrorMessage names
        /// only the first problem. The multi-frame check applies in any mode whose format is Erfx,
        /// so an Erfx timed acquisition must pass both that check and the timed acquisition check.
        /// </summary>
        private bool ValidateFields()
        {
            if (!this.ValidateDeviceName())
            {
                return false;
            }

            if (_recordingMode == BackgroundRecordingMode.Triggered)
            {
                if (!this.ValidateTriggeredMode())
                {
                    return false;
                }
            }

            if (IsMultiFrame && !this.ValidateMultiFrameMode())
            {
                return false;
            }

            if (_recordingMode == BackgroundRecordingMode.TimedAcquisition && !this.ValidateTimedAcquisitionMode())
            {
                return false;
            }

            return true;
        }

        private bool ValidateDeviceName()
        {
            if (string.IsNullOrEmpty(this.DeviceName))
            {
                this.ErrorMessage = StringResources.VideoRecordingSettings_Select_a_device;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requires a trigger name, then adjusts times before checking file options. A
        /// pre-recording time above ten seconds is reset to zero rather than rejected, so 12 s
        /// becomes 0 s. The folder and tag checks run only when file settings are enabled.
        /// </summary>
        private bool ValidateTriggeredMode()
        {
            if (string.IsNullOrEmpty(this.TriggerName))
            {
                this.ErrorMessage = StringResources.VideoRecordingSettings_SelectATrigger;
                return false;
            }

            if (this.TriggerRecordingDelayTime.TotalMilliseconds == 0)
            {
                this.TriggerRecordingDelayTime = TimeSpan.FromSeconds(0);
            }
            if (this.TriggerPreRecordingTime.TotalMilliseconds == 0 || this.TriggerPreRecordingTime.TotalSeconds > 10)
            {
                this.TriggerPreRecordingTime = TimeSpan.FromSeconds(0);
            }
            if (this.IsFileSettingsEnabled)
            {
                if (!ValidateFileSaveLocation())
                {
                    return false;
                }
                // Appending a tag value to the file name requires a chosen tag.
                if (this.IsAppendTagValueToFileName && string.IsNullOrEmpty(this.SelectedTagName))
                {
                    this.ErrorMessage = StringResources.InvalidBindingSelectATag;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks the frame rate, both stop-after-period options and the device limit, whatever the
        /// mode. The limit is the device's FrameRate tag in the tag store: asking for 10 fps on a
        /// device at 9 fails, and the message ends with "(9 fps)".
        /// </summary>
        private bool ValidateMultiFrameMode()
        {
            if (this.FrameRate == 0.0)
            {
                this.ErrorMessage = StringResources.VideoRecordingSettings_Select_a_recording_frame_rate;
                return false;
            }

            if (this.IsStopRecordingAfterTimePeriod)
            {
                if (this.TriggerRecordingStopTime.TotalMilliseconds == 0)
                {
                    this.ErrorMessage = StringResources.VideoRecordingSettings_Select_a_trigger_recording_stop_time;
                    return false;
                }
            }

            if (this.IsSignalStopRecordingAfterTimePeriod)
            {
                if (this.SignalRecordingStopTime.TotalMilliseconds == 0)
                {
                    this.ErrorMessage = StringResources.VideoRecordingSettings_Select_a_signal_recording_stop_time;
                    return false;
                }
            }
            var tagId = new TagId(DeviceName,"FrameRate");
            var deviceFrameRate = _tagStore.ReadTagValue<double>(tagId);

            if (this.FrameRate > deviceFrameRate)
            {
                this.ErrorMessage = StringResources.VideoRecordingSettings_Select_a_frame_rate_less_than_device_frame_rate + " " + "(" + deviceFrameRate.ToString() + " fps" + ")";
                return false;
            }
            return true;
        }

        /// <summary>
        /// The name must be non-blank, at most 32 characters, unique among existing timed
        /// acquisitions unless in edit mode, and free of characters that are invalid in file names.
        /// For Erfx, the recording must be shorter than the interval: 59 s in a 1 min interval
        /// passes, and 60 s fails. The save folder is checked last.
        /// </summary>
        private bool ValidateTimedAcquisitionMode()
        {
            var invalidFile = System.IO.Path.GetInvalidFileNameChars();
            if (string.IsNullOrWhiteSpace(RecordingName) || RecordingName.Length > 32)
            {
                this.ErrorMessage = StringResources.UserData_Name_cannot_be_empty;
                return false;
            }

            if (IsEditMode == false && _timedAcquisitionList.Contains(RecordingName))
            {
                this.ErrorMessage = StringResources.NameAlreadyExist;
                return false;
            }

            if (invalidFile.Any(ch => RecordingName.Contains(ch)))
            {
                this.ErrorMessage = StringResources.EnterValidUserName;
                return false;
            }

            if (RecordingFormat == RecordingFormat.Erfx)
            {
                if (RecordDuration >= TimeAcquiredInterval)
                {
                    this.ErrorMessage = StringResources.RecordDuration_lessthan_intervaltime;
                    return false;
                }
            }

            if (!this.ValidateFileSaveLocation())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rejects an empty location and any folder that Helper.HasWriteAccessToFolder reports as
        /// not writable; used by both triggered and timed acquisition validation.
        /// </summary>
        private bool ValidateFileSaveLocation()
        {
            if (string.IsNullOrEmpty(this.FileSaveLocation))
            {
                this.ErrorMessage = StringResources.EnterValidStorageLocation;
                return false;
            }

            if (!Helper.HasWriteAccessToFolder(this.FileSaveLocation))
            {
                this.ErrorMessage = StringResources.ErrorCannotWriteToFolder;
                return false;
            }

            return true;
        }

        #endregion
    }
}

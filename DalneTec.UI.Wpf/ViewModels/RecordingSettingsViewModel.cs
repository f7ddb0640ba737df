/*
 * Holds the editable recording settings for a dialog and reports an estimated frame count and disk
 * size. The constructor copies a LiveImageSettings into the properties, clamping the frame rate to
 * the given maximum first. Setting RecordingTime or FrameRate recomputes the summary. Turning
 * trigger recording on while loop recording is active asks for confirmation and switches it back
 * off if the user declines. Save validates the summary and the save path and raises a close
 * request with true only on success; ReadAsSettings then builds a new settings object from the
 * current values, while Cancel closes with false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Licensing;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Views;
using CommonServiceLocator;
using Ookii.Dialogs.Wpf;
using Prism.Commands;
using DalneTec.Common.Settings;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class RecordingSettingsViewModel : MessageViewModel
    {
        /// <summary>
        /// Starts empty, and its setter ignores null or empty values, so it stays empty unless a
        /// non-empty source is assigned.
        /// </summary>
        private string _triggerRecSource = string.Empty;
        private bool _isRecordingLoop;
        /// <summary>
        /// Estimated bytes per frame, set once in the constructor and used by CalculateSummary.
        /// </summary>
        private int _frameSize;
        private double _maxFrameRate;
        private DelegateCommand _saveCommand;
        private DelegateCommand _cancelCommand;
        private string _errorMsg = string.Empty;
        private TimeSpan _recordingTime;
        private double _frameRate;
        private bool _isRecordingTimeEnabled;
        private ObservableCollection<LoggingModeOptions> _conditionalLoggingModes;
        private ulong _totalRecordedFrames;
        private ulong _totalDiskSpaceMb;
        private bool _isTriggerRecEnabled;
        private int _triggerRecCachedTimeInSeconds;
        private TimeSpan _triggerRecPostTime;
        private bool _isTimedAcquireEnabled;
        private TimeSpan _timeAcquiredInterval;
        private bool _shouldTimedAcquirePause;
        private Enums.FrameImageFormat _timedAcquireFormat;
        private string _acquireSavePath;
        private bool _isValidSource;

        public RecordingSettingsViewModel(LiveImageSettings recordingSettings, bool isRecordingLoop, int videoWidth, int videoHeight, double maxFrameRate)
        {
            ProductCode = ServiceLocator.Current.GetInstance<SettingsBase>().ProductCode;
            // Counts two bytes per pixel over height plus one rows, plus 16. For example, a 640 x
            // 480 video gives 16 + 640 * 481 * 2 = 615,696 bytes.
            _frameSize = 16 + (videoWidth * (videoHeight + 1) * 2);
            // The collection must exist before LoadTriggers adds to it.
            ConditionalLoggingModes = new ObservableCollection<LoggingModeOptions>();
            LoadTriggers();
            SaveLocationCommand = new DelegateCommand(BrowseSaveLocation);
            _isRecordingLoop = isRecordingLoop;
            // The maximum must be set before FrameRate is assigned, because the FrameRate setter
            // rejects every value while the maximum is zero.
            _maxFrameRate = maxFrameRate;
            // A stored rate of zero or one above the maximum is replaced by the maximum on the
            // passed settings object itself, so the assignment below is accepted.
            if (recordingSettings.FrameRate == 0 || recordingSettings.FrameRate > _maxFrameRate)
            {
                recordingSettings.FrameRate = _maxFrameRate;
            }
            // Setting RecordingTime recomputes the summary while the frame rate is still zero; the
            // summary becomes correct once FrameRate is set on the next line.
            RecordingTime = recordingSettings.RecordingTime;
            FrameRate = recordingSettings.FrameRate;
            // If loop recording is active and the stored settings have triggers enabled, this
            // assignment opens the confirmation dialog during construction.
            IsTriggerRecEnabled = recordingSettings.IsTriggerEnabled;
            TriggerRecSource = recordingSettings.TriggerSource;
            TriggerRecCachedTimeInSeconds = recordingSettings.TriggerCachedTime;
            TriggerRecPostTime = recordingSettings.TriggerPostRecordingTime;
            IsTimedAcquireEnabled = recordingSettings.IsTimedAcquiredEnabled;
            TimeAcquiredInterval = recordingSettings.TimeAcquiredInterval;
            ShouldTimedAcquirePause = recordingSettings.ShouldTimedAcquirePause;
            TimedAcquireFormat = recordingSettings.TimedAcquireFormat;
            AcquireSavePath = recordingSettings.AcquireSavePath;
            IsRecordingTimeEnabled = recordingSettings.IsRecordingTimeEnabled;
        }

        #region Properties

        public ICommand SaveLocationCommand { get; private set; }

        public ICommand SaveCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                return _saveCommand ?? (_saveCommand = new DelegateCommand(OnSave));
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new DelegateCommand(OnCancel));
            }
        }

        /// <summary>
        /// Gets or sets recording time
        /// </summary>
        public TimeSpan RecordingTime
        {
            get { return _recordingTime; }
            set
            {
                _recordingTime = value;
                CalculateSummary();
                RaisePropertyChanged("RecordingTime");
            }
        }

        /// <summary>
        /// Gets or sets Frame rate
        /// </summary>
        public double FrameRate
        {
            get { return _frameRate; }
            set
            {
                // A value above the maximum, or any value while no maximum is known, is dropped
                // without notice: the field keeps its old value and no change is raised.
                if (_maxFrameRate != 0 && value <= _maxFrameRate)
                {
                    _frameRate = value;
                    CalculateSummary();
                    RaisePropertyChanged("FrameRate");
                }
            }
        }

        /// <summary>
        /// Flag to enable or disable recording time
        /// </summary>
        public bool IsRecordingTimeEnabled
        {
            get { return _isRecordingTimeEnabled; }
            set
            {
                _isRecordingTimeEnabled = value;
                RaisePropertyChanged("IsRecordingTimeEnabled");
            }
        }

        /// <summary>
        /// Gets or sets Conditional recording modes
        /// </summary>
        public ObservableCollection<LoggingModeOptions> ConditionalLoggingModes
        {
            get { return _conditionalLoggingModes; }
            set { _conditionalLoggingModes = value; }
        }

        /// <summary>
        /// Gets or sets The total frame to record.
        /// </summary>
        public ulong TotalRecordedFrames
        {
            get { return _totalRecordedFrames; }
            set
            {
                _totalRecordedFrames = value;
                RaisePropertyChanged("TotalRecordedFrames");
            }
        }

        /// <summary>
        /// Gets or sets Total estimated disk space in MB.
        /// </summary>
        public ulong TotalDiskSpaceMb
        {
            get { return _totalDiskSpaceMb; }
            set
            {
                _totalDiskSpaceMb = value;
                RaisePropertyChanged("TotalDiskSpaceMb");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is trigger recording enabled.
        /// </summary>
        public bool IsTriggerRecEnabled
        {
            get { return _isTriggerRecEnabled; }
            set
            {
                _isTriggerRecEnabled = value;
                // Only enabling runs the loop check. That check may set this property back to
                // false, which re-enters the setter without opening another dialog.
                if (_isTriggerRecEnabled)
                {
                    CheckRecordingLoopEnabled();
                }
                RaisePropertyChanged("IsTriggerRecEnabled");
            }
        }

        /// <summary>
        /// Gets or sets the time to be recorded before a trigger has been detected will be recorded.
        /// </summary>
        public int TriggerRecCachedTimeInSeconds
        {
            get { return _triggerRecCachedTimeInSeconds; }
            set
            {
                _triggerRecCachedTimeInSeconds = value;
                RaisePropertyChanged("TriggerRecCachedTimeInSeconds");
            }
        }

        /// <summary>
        /// Gets or sets the total recording time after a trigger has occurred.
        /// </summary>
        public TimeSpan TriggerRecPostTime
        {
            get { return _triggerRecPostTime; }
            set
            {
                _triggerRecPostTime = value;
                RaisePropertyChanged("TriggerRecPostTime");
            }
        }

        /// <summary>
        /// Gets or sets the trigger source which will trigger this recording.
        /// </summary>
        public string TriggerRecSource
        {
            get { return _triggerRecSource; }
            set
            {
                // Null or empty values are ignored, so a binding cannot clear a chosen source;
                // whitespace still gets through and is caught in ValidateSource.
                if (!string.IsNullOrEmpty(value))
                {
                    _triggerRecSource = value;
                    RaisePropertyChanged("TriggerRecSource");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this time acquisition is enabled.
        /// </summary>
        public bool IsTimedAcquireEnabled
        {
            get { return _isTimedAcquireEnabled; }
            set
            {
                _isTimedAcquireEnabled = value;
                RaisePropertyChanged("IsTimedAcquireEnabled");
            }
        }

        /// <summary>
        /// Gets or sets the interval at which frames are acquired.
        /// </summary>
        public TimeSpan TimeAcquiredInterval
        {
            get { return _timeAcquiredInterval; }
            set
            {
                _timeAcquiredInterval = value;
                RaisePropertyChanged("TimeAcquiredInterval");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the timed acquire should be paused or stopped after it is complete.
        /// </summary>
        public bool ShouldTimedAcquirePause
        {
            get { return _shouldTimedAcquirePause; }
            set
            {
                _shouldTimedAcquirePause = value;
                RaisePropertyChanged("ShouldTimedAcquirePause");
            }
        }

        /// <summary>
        /// Gets or sets the format in which the captured frames are saved to the hard drive.
        /// </summary>
        public Enums.FrameImageFormat TimedAcquireFormat
        {
            get { return _timedAcquireFormat; }
            set
            {
                _timedAcquireFormat = value;
                RaisePropertyChanged("TimedAcquireFormat");
            }
        }

        /// <summary>
        /// Gets or sets the file path where the acquired frames will be saved.
        /// </summary>
        public string AcquireSavePath
        {
            get { return _acquireSavePath; }
            set
            {
                _acquireSavePath = value;
                RaisePropertyChanged("AcquireSavePath");
            }
        }

        /// <summary>
        /// Gets or sets IsValidSource
        /// </summary>
        public bool IsValidSource
        {
            get { return _isValidSource; }
            set
            {
                _isValidSource = value;
                RaisePropertyChanged("IsValidSource");
            }
        }

        public string ErrorMsg
        {
            get { return _errorMsg; }
            set
            {
                _errorMsg = value;
                RaisePropertyChanged("ErrorMsg");
            }
        }
        #endregion Properties

        /// <summary>
        /// Read from the shared settings in the constructor.
        /// </summary>
        public ProductCode ProductCode { get; private set; }

        /// <summary>
        /// Returns a settings object representing the current state of this view model.
        /// </summary>
        /// <returns>Settings object.</returns>
        public LiveImageSettings ReadAsSettings()
        {
            // A new object is built on each call from the current property values.
            return new LiveImageSettings(RecordingTime, FrameRate, IsTriggerRecEnabled, TriggerRecSource, TriggerRecCachedTimeInSeconds, TriggerRecPostTime, IsTimedAcquireEnabled, TimeAcquiredInterval, ShouldTimedAcquirePause, TimedAcquireFormat, AcquireSavePath);
        }

        private void CalculateSummary()
        {
            // Frames are seconds times rate, truncated toward zero: 10 s at 25 fps gives 250
            // frames. Disk size multiplies by _frameSize and divides by 1,048,576 using integer
            // division, so 250 frames of 615,696 bytes give 153,924,000 bytes, shown as 146 MB.
            TotalRecordedFrames = (ulong)(RecordingTime.TotalSeconds * FrameRate);
            TotalDiskSpaceMb = ((ulong)(_frameSize * (long)TotalRecordedFrames)) / (1024 * 1024);
        }

        private void CheckRecordingLoopEnabled()
        {
            // Confirmation is needed only when loop recording is active; any answer other than OK
            // turns trigger recording back off.
            if (_isRecordingLoop)
            {
                RadMessageBox messageBox = new RadMessageBox
                {
                    WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                };
                messageBox.DisplayDialog((StringResources.DisableLoopRecording) + "\n\n" + (StringResources.DoYouWantToContinue));
                if (!messageBox.ConfirmOK)
                {
                    IsTriggerRecEnabled = false;
                }
            }
        }

        private void BrowseSaveLocation()
        {
            VistaFolderBrowserDialog folderBrowserDialog = new VistaFolderBrowserDialog();
            // The dialog opens at the current path; cancelling it leaves the path unchanged.
            folderBrowserDialog.SelectedPath = AcquireSavePath;

            if (folderBrowserDialog.ShowDialog() == true)
            {
                AcquireSavePath = folderBrowserDialog.SelectedPath;
            }
        }

        private void LoadTriggers()
        {
            var triggerConfiguration = ServiceLocator.Current.GetInstance<SettingsBase>().TriggerConfiguration;
            if (triggerConfiguration != null)
            {
                // Options are numbered from 1 in the order the configured triggers are enumerated,
                // using the counter captured by the lambda. With no trigger configuration, the
                // list stays empty.
                int i = 1;
                ConditionalLoggingModes.AddRange(triggerConfiguration.Triggers.Select(y => new LoggingModeOptions() { LoggingModeNumber = i++, LoggingModeName = y.Name }));
            }
        }

        /// <summary>
        /// Saving the recording setting
        /// </summary>
        private void OnSave()
        {
            try
            {
                // Assigned through the property so bindings see the result; the window closes with
                // true only when every check passes.
                IsValidSource = ValidateSource();
                if (IsValidSource)
                {
                    OnCloseRequest(true);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged as fatal and not rethrown, so the window stays open.
                ErrorLogService.Fatal(GetType(), "Error while saving the recording setting", ex, "OnSave");
            }
        }

        /// <summary>
        /// Closes the settings window without saving
        /// </summary>
        private void OnCancel()
        {
            try
            {
                OnCloseRequest(false);
            }
            catch (Exception ex)
            {
                ErrorLogService.Fatal(GetType(), "Error while closing the recording setting window", ex, "OnCancel");
            }
        }

        /// <summary>
        /// Validate Source
        /// </summary>
        /// <returns> Validation state</returns>
        private bool ValidateSource()
        {
            // Checks run in order and stop at the first failure, so ErrorMsg holds one message at
            // a time: no frames, then a missing trigger source while triggers are enabled, then an
            // empty save path, then no write access. Success clears ErrorMsg.
            var result = false;
            // Zero frames occur when the time-rate product is below one; for example, 0.5 s at 1
            // fps truncates to 0.
            if (_totalRecordedFrames < 1)
            {
                ErrorMsg = StringResources.PlaybackSettings_Number_Of_Frames_Validation;
                return result;
            }

            // A blank source fails only when trigger recording is on.
            if (string.IsNullOrEmpty(_triggerRecSource) || string.IsNullOrWhiteSpace(_triggerRecSource))
            {
                if (_isTriggerRecEnabled)
                {
                    ErrorMsg = StringResources.InvalidTriggerSource;
                    return result;
                }
            }
            if (string.IsNullOrWhiteSpace(AcquireSavePath))
            {
                ErrorMsg = StringResources.EnterValidStorageLocation;
                return result;
            }
            // Write access is checked only after the path is known to be non-blank.
            if (Common.Helper.HasWriteAccessToFolder(AcquireSavePath) == false)
            {
                ErrorMsg = StringResources.ErrorCannotWriteToFolder;
                return result;
            }
            result = true;
            ErrorMsg = "";
            return result;
        }
    }
}

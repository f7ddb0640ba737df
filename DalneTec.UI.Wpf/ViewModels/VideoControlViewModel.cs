/*
 * Drives the video control toolbar for one camera device. Panel visibility flags read and write
 * through to a display settings object, and commands send focus and NUC values to the device as
 * tag writes through DeviceService. InitializeSettings must run before any command or timer is
 * used, because it builds the commands and both timers. Holding a focus button starts a repeating
 * 100 ms timer that resends the focus direction until the button is released. Turning NUC inhibit
 * on starts a nine-minute timer that later clears inhibit in the view model, and Dispose stops
 * both timers.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Devices.Api;
using DalneTec.UI.Wpf.DisplaySettings;
using Prism.Commands;
using System;
using System.ComponentModel;
using System.Windows.Input;
using Timer = System.Timers.Timer;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class VideoControlViewModel : MessageViewModel, IDisposable
    {
        /// <summary>
        /// Backing store for every Show* flag and for the cursor and detection window flags below;
        /// those properties have no fields of their own, so their values live in this settings
        /// object.
        /// </summary>
        VideoDisplayControlSettingsBase _displaySettings;

        /// <summary>
        /// Direction shared by the click commands, the press handlers and the repeat timer;
        /// SetFocusValues reads it to choose FocusType 1 or 2.
        /// </summary>
        bool _isFocusIncreased;
        /// <summary>
        /// Created by InitFocusAdjustTimer and released by StopFocusAdjustTimer; it is null before
        /// InitializeSettings and after Dispose.
        /// </summary>
        Timer _focusAdjustTimer;
        private bool _disposed;
        
        /// <summary>
        /// Counts down while NUC inhibit is on; it is null until InitializeSettings, so NucNow,
        /// NucInhibit and UpdateNUCInhibitFromTag need that call first.
        /// </summary>
        internal Timer _nucTimer;

        private Tags.TagStore tagStore;

        /// <summary>
        /// Raised by OnPropertyChanged, in addition to the base class notification that
        /// RaisePropertyChanged sends.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public VideoControlViewModel(VideoDisplayControlSettingsBase videoDisplayControlSettingsBase)
        {
            _displaySettings = videoDisplayControlSettingsBase;
            // Resolved once from the global service locator, so a TagStore must be registered
            // before this view model is constructed.
            tagStore = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tags.TagStore>();
        }

        /// <summary>
        /// Every command property stays null until InitializeSettings assigns it, so a binding
        /// evaluated earlier sees no command.
        /// </summary>
        public ICommand FocusInCommand { get; private set; }
        public ICommand FocusOutCommand { get; private set; }

        public ICommand FocusInPreviewMouseDownCommand { get; private set; }
        public ICommand FocusInPreviewMouseUpCommand { get; private set; }

        public ICommand FocusOutPreviewMouseDownCommand { get; private set; }
        public ICommand FocusOutPreviewMouseUpCommand { get; private set; }
        public ICommand NucNowCommand { get; private set; }
        public ICommand NucInhibitCommand { get; private set; }

        public Cameras CameraType
        {
            get { return _cameraType; }
            // Only AreFocusAndNucVisible is notified, because its getter depends on the camera
            // type; no notification is raised for CameraType itself.
            set 
            {
                _cameraType = value;
                RaisePropertyChanged("AreFocusAndNucVisible");
            }
        }

        public string DeviceName { get; set; }

        bool _isLiveMode;
        public bool IsLiveMode
        {
            get { return _isLiveMode; }
            set
            {
                _isLiveMode = value;
                RaisePropertyChanged("IsLiveMode");
            }
        }

        bool _showFullMenu = false;
        public bool ShowFullMenu
        {
            get { return _showFullMenu; }
            set
            {
                _showFullMenu = value;
                RaisePropertyChanged("ShowFullMenu");
            }
        }

        bool _isCalculatedImageControl = false;
        public bool IsCalculatedImageControl
        {
            get { return _isCalculatedImageControl; }
            set
            {
                _isCalculatedImageControl = value;
                RaisePropertyChanged("IsCalculatedImageControl");
            }
        }

        /// <summary>
        /// Each setter of this kind writes the flag into the settings object and then notifies
        /// twice: once through the base class and once through this class's own PropertyChanged
        /// event.
        /// </summary>
        public bool ShowPlayControls
        {
            get { return _displaySettings.ShowPlayControls; }
            set { 
                _displaySettings.ShowPlayControls = value;
                RaisePropertyChanged("ShowPlayControls");
                OnPropertyChanged("ShowPlayControls");
            }
        }

        public bool ShowAnalysis
        {
            get { return _displaySettings.ShowAnalysis; }
            set { 
                _displaySettings.ShowAnalysis = value;
                RaisePropertyChanged("ShowAnalysis");
                OnPropertyChanged("ShowAnalysis");
            }
        }

        public bool ShowPalettePanel
        {
            get { return _displaySettings.ShowPalettePanel; }
            set { 
                _displaySettings.ShowPalettePanel = value;
                RaisePropertyChanged("ShowPalettePanel");
                OnPropertyChanged("ShowPalettePanel");
            }
        }

        public bool ShowRoiPanel
        {
            get { return _displaySettings.ShowRoiPanel; }
            set { 
                _displaySettings.ShowRoiPanel = value;
                RaisePropertyChanged("ShowRoiPanel");
                OnPropertyChanged("ShowRoiPanel");
            }
        }

        public bool ShowZoomPanel
        {
            get { return _displaySettings.ShowZoomPanel; }
            set { 
                _displaySettings.ShowZoomPanel = value;
                RaisePropertyChanged("ShowZoomPanel");
                OnPropertyChanged("ShowZoomPanel");
            }
        }

        public bool ShowFileInformationPanel
        {
            get {  return _displaySettings.ShowFileInformationPanel; }
            set
            {
                _displaySettings.ShowFileInformationPanel = value;
                RaisePropertyChanged("ShowFileInformationPanel");
                OnPropertyChanged("ShowFileInformationPanel");
            }
        }

        public bool ShowHighLowMarks
        {
            get { return _displaySettings.ShowHighLowMarks; }
            set
            {
                _displaySettings.ShowHighLowMarks = value;
                RaisePropertyChanged("ShowHighLowMarks");
                OnPropertyChanged("ShowHighLowMarks");
            }
        }

        public bool IsShowCrossCursor
        {
            get { return _displaySettings.IsShowCrossCursor; }
            set
            {
                _displaySettings.IsShowCrossCursor = value;
                RaisePropertyChanged("IsShowCrossCursor");
                OnPropertyChanged("IsShowCrossCursor");
            }
        }

        public bool IsDetectionWindowEnable
        {
            get { return _displaySettings.IsDetectionWindowEnable; }
            set
            {
                _displaySettings.IsDetectionWindowEnable = value;
                RaisePropertyChanged("IsDetectionWindowEnable");
                OnPropertyChanged("IsDetectionWindowEnable");
            }
        }

        /// <summary>
        /// Raw flag only; the public getter also requires a listed camera type, so the property can
        /// read false while this field is true.
        /// </summary>
        public bool _areFocusAndNucVisible = false;
        private Cameras _cameraType;
        public bool AreFocusAndNucVisible
        {
            get
            {
                if (_areFocusAndNucVisible)
                {
                    // Visible only for these seven camera types. For example, with the flag set,
                    // FLIRNat gives true and any unlisted type gives false.
                    if (CameraType == Cameras.FLIR || CameraType == Cameras.FLIROnNECTherma 
                        || CameraType == Cameras.SVIROnNECTherma || CameraType == Cameras.SVIR365 
                        || CameraType == Cameras.VirtualThermal || CameraType == Cameras.USLIStream 
                        || CameraType == Cameras.FLIRNat)
                    {
                        return true;
                    }
                }
                return false;
            }
            set
            {
                _areFocusAndNucVisible = value;
                RaisePropertyChanged("AreFocusAndNucVisible");
            }
        }

        /// <summary>
        /// NUC now starts enabled and inhibit starts disabled; NucInhibit, UpdateNUCInhibitFromTag
        /// and the NUC timer keep the two opposite.
        /// </summary>
        private bool _isNUCNowEnabled = true;
        public bool IsNUCNowEnabled
        {
            get { return _isNUCNowEnabled; }
            set
            {
                _isNUCNowEnabled = value;
                RaisePropertyChanged("IsNUCNowEnabled");
            }
        }

        private bool _isNUCInhibitEnabled = false;
        public bool IsNUCInhibitEnabled
        {
            get { return _isNUCInhibitEnabled; }
            set
            {
                _isNUCInhibitEnabled = value;
                RaisePropertyChanged("IsNUCInhibitEnabled");
            }
        }

        /// <summary>
        /// Last direction chosen by SetFocusValues: 1 when increasing, 2 otherwise.
        /// </summary>
        public int FocusType { get; set; }

        private bool _showPlayButton = true;
        public bool ShowPlayButton
        {
            get { return _showPlayButton; }
            set
            {
                _showPlayButton = value;
                RaisePropertyChanged("ShowPlayButton");
            }
        }

        /// <summary>
        /// Single-step focus: sends one FocusType command and leaves the repeat timer alone.
        /// </summary>
        private void FocusIn()
        {
            _isFocusIncreased = true;
            SetFocusValues();
        }

        private void FocusOut()
        {
            _isFocusIncreased = false;
            SetFocusValues();
        }

        private void NucNow()
        {
            // Writes the string "true" to the device's NUCNow tag, then stops any running inhibit
            // countdown.
            DeviceService.SendDeviceCommand(new TagId(DeviceName, "NUCNow"), "true");

            _nucTimer.Enabled = false;
        }

        /// <summary>
        /// Sends whatever the inhibit field holds when the command runs, as bool.ToString gives it
        /// ("True" or "False"). The field therefore has to be updated before this executes, for
        /// example by a two-way binding. Afterwards NUC now is disabled while inhibited, and the
        /// countdown runs only while inhibit is on.
        /// </summary>
        protected internal void NucInhibit()
        {
            DeviceService.SendDeviceCommand(new TagId(DeviceName, "NUCInhibit"), _isNUCInhibitEnabled.ToString());
            IsNUCNowEnabled = !IsNUCInhibitEnabled;
            _nucTimer.Enabled = _isNUCInhibitEnabled;
        }

        /// <summary>
        /// Applies an inhibit state read from the device tag without sending anything back to the
        /// device.
        /// </summary>
        protected internal void UpdateNUCInhibitFromTag(bool isNUCInhibitEnabled)
        {
            IsNUCInhibitEnabled = isNUCInhibitEnabled;
            IsNUCNowEnabled = !isNUCInhibitEnabled;

            // The countdown is started only if it is not already running, so a repeated true
            // leaves a running countdown untouched.
            if (isNUCInhibitEnabled && !_nucTimer.Enabled)
            {
                _nucTimer.Enabled = isNUCInhibitEnabled;
                return;
            }

            // A false from the tag cancels a running countdown.
            if (_nucTimer.Enabled && !isNUCInhibitEnabled)
            {
                _nucTimer.Enabled = isNUCInhibitEnabled;
            }
        }

        /// <summary>
        /// Press-and-hold: the timer calls SetFocusValues every 100 ms until the matching mouse-up,
        /// so holding for one second sends about ten focus commands.
        /// </summary>
        private void FocusInPreviewMouseDown()
        {
            _isFocusIncreased = true;
            _focusAdjustTimer.Enabled = true;
        }

        /// <summary>
        /// Disables without disposing, so the next press reuses the same timer.
        /// </summary>
        private void FocusInPreviewMouseUp()
        {
            _focusAdjustTimer.Enabled = false;
        }

        private void FocusOutPreviewMouseDown()
        {
            _isFocusIncreased = false;
            _focusAdjustTimer.Enabled = true;
        }

        private void FocusOutPreviewMouseUp()
        {
            _focusAdjustTimer.Enabled = false;
        }

        private void InitFocusAdjustTimer()
        {
            // Any earlier timer is stopped, unhooked and disposed first, so a repeated
            // InitializeSettings call leaves one handler sending focus commands.
            if (_focusAdjustTimer != null)
            {
                _focusAdjustTimer.Stop();
                _focusAdjustTimer.Elapsed -= FocusAdjustTimer_Elapsed;
                _focusAdjustTimer.Dispose();
                _focusAdjustTimer = null;
            }

            _focusAdjustTimer = new Timer()
            {
                Interval = 100,
                Enabled = false
            };
            _focusAdjustTimer.Elapsed += FocusAdjustTimer_Elapsed;
            // With AutoReset, Elapsed repeats every interval for as long as Enabled stays true.
            _focusAdjustTimer.AutoReset = true;
        }

        /// <summary>
        /// Runs on a thread-pool thread; exceptions from the device call are logged here because
        /// nothing else catches them on that thread.
        /// </summary>
        private void FocusAdjustTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                SetFocusValues();
            }
            catch (Exception exc)
            {
                ErrorLogService.Error(GetType(), "Error adjusting focus", exc, "FocusAdjustTimer_Elapsed");
            }
        }

        private void SetFocusValues()
        {
            if (_isFocusIncreased)
            {
                FocusType = 1; //Increase
            }
            else
            {
                FocusType = 2 ;
            }

            // The tag written is DeviceName plus "FocusType", and the value is sent as the
            // number's text, "1" or "2".
            DeviceService.SendDeviceCommand(new TagId(DeviceName, "FocusType"), FocusType.ToString());
        }

        /// <summary>
        /// Does nothing when the timer is already null, so a second call has no effect.
        /// </summary>
        private void StopFocusAdjustTimer()
        {
            if (_focusAdjustTimer != null)
            {
                _focusAdjustTimer.Stop();
                _focusAdjustTimer.Elapsed -= FocusAdjustTimer_Elapsed;
                _focusAdjustTimer.Dispose();
                _focusAdjustTimer = null;
            }
        }

        /// <summary>
        /// Same teardown for the NUC timer; _nucTimer is null afterwards.
        /// </summary>
        private void StopNUCTimer()
        {
            if (_nucTimer != null)
            {
                _nucTimer.Stop();
                _nucTimer.Elapsed -= FocusAdjustTimer_Elapsed;
                _nucTimer.Dispose();
                _nucTimer = null;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets the camera field directly, so no visibility notification is raised here; the
        /// CameraType setter is the path that notifies.
        /// </summary>
        internal void InitializeSettings(Cameras cameraType, string deviceName)
        {
            _cameraType = cameraType;
            DeviceName = deviceName;
            FocusInCommand = new DelegateCommand(FocusIn);
            FocusOutCommand = new DelegateCommand(FocusOut);
            FocusInPreviewMouseDownCommand = new DelegateCommand(FocusInPreviewMouseDown);
            FocusInPreviewMouseUpCommand = new DelegateCommand(FocusInPreviewMouseUp);
            FocusOutPreviewMouseDownCommand = new DelegateCommand(FocusOutPreviewMouseDown);
            FocusOutPreviewMouseUpCommand = new DelegateCommand(FocusOutPreviewMouseUp);
            NucNowCommand = new DelegateCommand(NucNow);
            NucInhibitCommand = new DelegateCommand(NucInhibit);

            // Both timers are created disabled; only the press handlers, NucInhibit and
            // UpdateNUCInhibitFromTag turn them on.
            InitFocusAdjustTimer();
            InitializeNUCTimer();
        }

        private void InitializeNUCTimer()
        {
            // 9 * 60 * 1000 = 540000 ms.
            _nucTimer = new Timer(9 * 60 * 1000);//9 Minutes
            _nucTimer.Elapsed += _nucTimer_Elapsed;
            _nucTimer.AutoReset = true;
            _nucTimer.Enabled = false;
        }

        /// <summary>
        /// Ends the inhibit period in the view model only: it restores NUC now and clears the
        /// inhibit flag, but sends no command to the device. It runs on a thread-pool thread, so
        /// these change notifications are raised off the UI thread.
        /// </summary>
        private void _nucTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _nucTimer.Enabled = false;
            IsNUCNowEnabled = true;
            IsNUCInhibitEnabled = false;
        }

        /// <summary>
        /// The _disposed guard stops the timers only on the first call, while base.Dispose runs on
        /// every call.
        /// </summary>
        public override void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                StopFocusAdjustTimer();
                StopNUCTimer();
            }

            base.Dispose();
        }
    }
}

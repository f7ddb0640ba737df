/*
 * Backs a slag-detection display for one named device. It exposes bindable percentages, colors,
 * alarm flags, thresholds, tap timing and user data, and each setter stores its field and raises
 * PropertyChanged. The constructor resolves DeviceService and TagStore through the service locator
 * and seeds default colors. Callers then push configuration in through SetSlagDisplaySettings and
 * SetSlagSettings, which copy settings values onto the bindable properties. The tap number is
 * mirrored into the tag store under a tag built from the current device name. The five user data
 * values are reported outward through the ValueChangeRequest event when they change, and Dispose
 * drops every handler of that event before base cleanup.
 */
using System;
using System.Windows.Media;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Processors.Applications;
using DalneTec.Tags;
using DalneTec.UI.Wpf.DisplaySettings;
using CommonServiceLocator;

namespace DalneTec.UI.Wpf.ViewModels.SlagDetection
{
    public class SlagDisplayControlViewModel: MessageViewModel
    {
        /// <summary>
        /// Resolved in the constructor and again in UpdateDevice; used to look up a device
        /// configuration by name.
        /// </summary>
        private DeviceService _deviceService;
        private DeviceConfiguration _deviceSettings;
        /// <summary>
        /// Null until SetSlagDisplaySettings assigns it; UpdateDisplaySettings dereferences it and
        /// is only called from there after the assignment.
        /// </summary>
        private SlagDisplaySettings _slagDisplaySettings;
        /// <summary>
        /// Null until SetSlagSettings assigns it; UpdateSlagSettings reads it only after that
        /// assignment.
        /// </summary>
        private SlagSettings _slagSettings;
        private float _steelPercentage;
        private float _slagPercentage;
        private Color _steelColor;
        private Color _slagColor;
        private Brush _thresholdIndicatorColor;
        private Brush _warningThresholdIndicatorColor;
        private bool _alarmStatus;
        private bool _warningStatus;
        private float _totalSteelPercentage;
        private float _totalSlagPercentage;
        private int _tapNumber;
        private bool _isTapInProgress;
        private int _tapRunTime;
        private int _tapRemainingTime;
        private bool _isAutoTapEnabled;
        private bool _showLastTapTime;
        private bool _showRemainingTime;
        private bool _isSteelAlarm;
        private string _deviceName;
        private int _alarmThreshold;
        private int _warningThreshold;
        private double _markerValue;
        private double _warningMarkerValue;
        /// <summary>
        /// Shared tag store that receives the tap number, keyed by the device name and the fixed
        /// name "TapNumber".
        /// </summary>
        private TagStore _tagStore;
        /// <summary>
        /// Tap duration in whole seconds, truncated from the slag settings' EndTapTime.
        /// </summary>
        private int _totalTapTime;
        private bool _isAutoEndTap;
        private bool _enableTapNumberInPlayback;
        private bool _isTapNumberFromIO;
        private string _userDataTag1Name;
        private string _userDataTag2Name;
        private string _userDataTag3Name;
        private string _userDataTag4Name;
        private string _userDataTag5Name;
        private string _userDataTag1;
        private string _userDataTag2;
        private string _userDataTag3;
        private string _userDataTag4;
        private string _userDataTag5;
        private DateTime _tapDateTime;
        private int _tapTemperature;

        public SlagDisplayControlViewModel(string deviceName, bool isLive)
        {
            // Goes through the DeviceName setter so bindings are notified; the name also fixes the
            // tag id that TapNumber writes to.
            DeviceName = deviceName;
            IsLive = isLive;
            // Both services come from the global service locator, so resolution fails at
            // construction if they are not registered there.
            _deviceService = ServiceLocator.Current.GetInstance<DeviceService>();
            _deviceSettings = _deviceService.GetDeviceConfiguration(deviceName);
            _tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            // Defaults are written to the fields directly, so no change notification is raised.
            // They stay in effect unless display settings are applied with UseSlagColor or
            // UseSteelColor set.
            _slagColor = Colors.Red;
            _steelColor = Colors.Gray;
            _thresholdIndicatorColor = Brushes.Blue;
            _warningThresholdIndicatorColor = Brushes.Yellow;
        }

        /// <summary>
        /// Moves the view model to another device: renames it, loads that device's configuration
        /// and rewrites the current tap number under the new device's tag. The TapNumber setter
        /// only writes when the number changes, so this call is what copies it across. Example:
        /// with tap 12 on device A, after UpdateDevice("B") the tag for B also holds 12.
        /// </summary>
        internal void UpdateDevice(string deviceName)
        {
            DeviceName = deviceName;
            // The configuration is fetched through the service instance held before this call; the
            // service is resolved again only afterwards.
            _deviceSettings = _deviceService.GetDeviceConfiguration(deviceName);
            _deviceService = ServiceLocator.Current.GetInstance<DeviceService>();
            _tagStore.UpdateTag(TagId.TagIdFromString(_deviceName, "TapNumber"), _tapNumber);
        }

        public bool IsLive { get; set; }

        public float SteelPercentage
        {
            get { return _steelPercentage; }
            set
            {
                _steelPercentage = value;
                RaisePropertyChanged("SteelPercentage");
            }
        }

        public float SlagPercentage
        {
            get { return _slagPercentage; }
            set
            {
                _slagPercentage = value;
                RaisePropertyChanged("SlagPercentage");
            }
        }

        public Color SteelColor
        {
            get { return _steelColor; }
            set
            {
                _steelColor = value;
                RaisePropertyChanged("SteelColor");
            }
        }
        public Color SlagColor
        {
            get { return _slagColor; }
            set
            {
                _slagColor = value;
                RaisePropertyChanged("SlagColor");
            }
        }

        public Brush ThresholdIndicatorColor
        {
            get { return _thresholdIndicatorColor; }
            set
            {
                _thresholdIndicatorColor = value;
                RaisePropertyChanged("ThresholdIndicatorColor");
            }
        }

        public Brush WarningThresholdIndicatorColor
        {
            get { return _warningThresholdIndicatorColor; }
            set
            {
                _warningThresholdIndicatorColor = value;
                RaisePropertyChanged("WarningThresholdIndicatorColor");
            }
        }

        public bool AlarmStatus
        {
            get { return _alarmStatus; }
            set
            {
                _alarmStatus = value;
                RaisePropertyChanged("AlarmStatus");
            }
        }

        public bool WarningStatus
        {
            get { return _warningStatus; }
            set
            {
                _warningStatus = value;
                RaisePropertyChanged("WarningStatus");
            }
        }

        public float TotalSteelPercentage
        {
            get { return _totalSteelPercentage; }
            set
            {
                _totalSteelPercentage = value;
                RaisePropertyChanged("TotalSteelPercentage");
            }
        }

        public float TotalSlagPercentage
        {
            get { return _totalSlagPercentage; }
            set
            {
                _totalSlagPercentage = value;
                RaisePropertyChanged("TotalSlagPercentage");
            }
        }

        public int TapNumber
        {
            get { return _tapNumber; }
            set
            {
                // Setting the same tap number again skips both the tag store write and the
                // notification; assigning 5 twice writes the tag once.
                if (_tapNumber != value)
                {
                    _tapNumber = value;
                    // The tag id is built from the device name at the time of the write, so after
                    // a rename the number goes to the new device's tag.
                    _tagStore.UpdateTag(TagId.TagIdFromString(_deviceName, "TapNumber"), _tapNumber);
                    RaisePropertyChanged("TapNumber");
                }
            }
        }

        public bool IsTapInProgress
        {
            get { return _isTapInProgress; }
            set
            {
                _isTapInProgress = value;
                RaisePropertyChanged("IsTapInProgress");
            }
        }

        public bool IsAutoTapEnabled
        {
            get { return _isAutoTapEnabled; }
            set
            {
                _isAutoTapEnabled = value;
                RaisePropertyChanged("IsAutoTapEnabled");
            }
        }

        public int TapRunTime
        {
            get { return _tapRunTime; }
            set
            {
                _tapRunTime = value;
                RaisePropertyChanged("TapRunTime");
            }
        }

        public int TapRemainingTime
        {
            get { return _tapRemainingTime; }
            set
            {
                _tapRemainingTime = value;
                RaisePropertyChanged("TapRemainingTime");
            }
        }

        public bool ShowLastTapTime
        {
            get { return _showLastTapTime; }
            set
            {
                _showLastTapTime = value;
                RaisePropertyChanged("ShowLastTapTime");
            }
        }

        public bool ShowRemainingTime
        {
            get { return _showRemainingTime; }
            set
            {
                _showRemainingTime = value;
                RaisePropertyChanged("ShowRemainingTime");
            }
        }

        public bool IsSteelAlarm
        {
            get { return _isSteelAlarm; }
            set
            {
                _isSteelAlarm = value;
                RaisePropertyChanged("IsSteelAlarm");
            }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                RaisePropertyChanged("DeviceName");
            }
        }

        public double MarkerValue
        {
            get { return _markerValue; }
            set
            {
                _markerValue = value;
                RaisePropertyChanged("MarkerValue");
            }
        }

        public double WarningMarkerValue
        {
            get { return _warningMarkerValue; }
            set
            {
                _warningMarkerValue = value;
                RaisePropertyChanged("WarningMarkerValue");
            }
        }

        /// <summary>
        /// The notification string uses this exact property spelling, and bindings must use the
        /// same spelling.
        /// </summary>
        public int AlarmThreshould
        {
            get { return _alarmThreshold; }
            set
            {
                _alarmThreshold = value;
                RaisePropertyChanged("AlarmThreshould");
            }
        }

        /// <summary>
        /// Same spelling rule as AlarmThreshould: the notification string matches the property name
        /// as written.
        /// </summary>
        public int WarningThreshould
        {
            get { return _warningThreshold; }
            set
            {
                _warningThreshold = value;
                RaisePropertyChanged("WarningThreshould");
            }
        }

        public int TotalTapTime
        {
            get { return _totalTapTime; }
            set
            {
                _totalTapTime = value;
                RaisePropertyChanged("TotalTapTime");
            }
        }

        public bool IsAutoEndTap
        {
            get { return _isAutoEndTap; }
            set
            {
                _isAutoEndTap = value;
                RaisePropertyChanged("IsAutoEndTap");
            }
        }

        /// <summary>
        /// Backed by the tap-number-in-playback field, but the notification uses the public name
        /// EnableInPlayback.
        /// </summary>
        public bool EnableInPlayback
        {
            get { return _enableTapNumberInPlayback; }
            set
            {
                _enableTapNumberInPlayback = value;
                RaisePropertyChanged("EnableInPlayback");
            }
        }

        public bool IsTapNumberFromIO
        {
            get { return _isTapNumberFromIO; }
            set
            {
                _isTapNumberFromIO = value;
                RaisePropertyChanged("IsTapNumberFromIO");
            }
        }

        public string UserDataTag1Name
        {
            get { return _userDataTag1Name; }
            set
            {
                _userDataTag1Name = value;
                RaisePropertyChanged(nameof(UserDataTag1Name));
            }
        }

        public string UserDataTag2Name
        {
            get { return _userDataTag2Name; }
            set
            {
                _userDataTag2Name = value;
                RaisePropertyChanged(nameof(UserDataTag2Name));
            }
        }

        public string UserDataTag3Name
        {
            get { return _userDataTag3Name; }
            set
            {
                _userDataTag3Name = value;
                RaisePropertyChanged(nameof(UserDataTag3Name));
            }
        }

        public string UserDataTag4Name
        {
            get { return _userDataTag4Name; }
            set
            {
                _userDataTag4Name = value;
                RaisePropertyChanged(nameof(UserDataTag4Name));
            }
        }

        public string UserDataTag5Name
        {
            get { return _userDataTag5Name; }
            set
            {
                _userDataTag5Name = value;
                RaisePropertyChanged(nameof(UserDataTag5Name));
            }
        }

        /// <summary>
        /// Reports a change outward through ValueChangeRequest only when the new text differs, by
        /// ordinal string equality, with two nulls counting as equal. PropertyChanged is raised
        /// either way, so assigning the same text refreshes bindings without a change request.
        /// </summary>
        public string UserDataTag1
        {
            get { return _userDataTag1; }
            set
            {
                if (_userDataTag1 != value)
                {
                    _userDataTag1 = value;
                    // The tuple pairs the fixed key "UserDataTag1" with the new value, which is
                    // how handlers tell the five fields apart.
                    OnValueChangeRequest(Tuple.Create("UserDataTag1", value));
                }
                RaisePropertyChanged(nameof(UserDataTag1));
            }
        }

        public string UserDataTag2
        {
            get { return _userDataTag2; }
            set
            {
                if (_userDataTag2 != value)
                {
                    _userDataTag2 = value;
                    // Same pattern as UserDataTag1, keyed "UserDataTag2".
                    OnValueChangeRequest(Tuple.Create("UserDataTag2", value));
                }
                RaisePropertyChanged(nameof(UserDataTag2));
            }
        }

        public string UserDataTag3
        {
            get { return _userDataTag3; }
            set
            {
                if (_userDataTag3 != value)
                {
                    _userDataTag3 = value;
                    OnValueChangeRequest(Tuple.Create("UserDataTag3", value));
                }
                RaisePropertyChanged(nameof(UserDataTag3));
            }
        }

        public string UserDataTag4
        {
            get { return _userDataTag4; }
            set
            {
                if (_userDataTag4 != value)
                {
                    _userDataTag4 = value;
                    OnValueChangeRequest(Tuple.Create("UserDataTag4", value));
                }
                RaisePropertyChanged(nameof(UserDataTag4));
            }
           
        }

        public string UserDataTag5
        {
            get { return _userDataTag5; }
            set
            {
                if (_userDataTag5 != value)
                {
                    _userDataTag5 = value;
                    // Same pattern as UserDataTag1, keyed "UserDataTag5".
                    OnValueChangeRequest(Tuple.Create("UserDataTag5", value));
                }
                RaisePropertyChanged(nameof(UserDataTag5));
            }
        }

        public DateTime TapDateTime
        {
            get { return _tapDateTime; }
            set
            {
                _tapDateTime = value;
                RaisePropertyChanged(nameof(TapDateTime));
            }
        }

        public int TapTemperature
        {
            get { return _tapTemperature; }
            set
            {
                _tapTemperature = value;
                RaisePropertyChanged(nameof(TapTemperature));
            }
        }

        /// <summary>
        /// Has no backing field or setter, so UpdateDisplaySettings raises its notification by
        /// hand.
        /// </summary>
        public string TemperatureUnit
        {
            get
            {
                return ru.DisplaySettings.TemperatureUnits.ToString();
            }
        }

        /// <summary>
        /// Raised with key and value pairs such as ("UserDataTag3", new text) whenever a user data
        /// value changes; Dispose clears its subscribers.
        /// </summary>
        public event EventHandler<Tuple<string,string>> ValueChangeRequest;

        public void OnValueChangeRequest(Tuple<string, string> valuePairs)
        {

            // The null-conditional invoke does nothing when no handler is attached.
            ValueChangeRequest?.Invoke(this, valuePairs);
        }

        /// <summary>
        /// Slag and steel colors are replaced only when their Use flags are true. Otherwise they
        /// keep whatever they held before: the constructor's red and gray, or a color applied
        /// earlier. The two indicator brushes are always rebuilt as new SolidColorBrush instances
        /// from the settings colors.
        /// </summary>
        private void UpdateDisplaySettings()
        {
            if (_slagDisplaySettings.UseSlagColor)
            {
                SlagColor = _slagDisplaySettings.SlagColor;
            }
            if (_slagDisplaySettings.UseSteelColor)
            {
                SteelColor = _slagDisplaySettings.SteelColor;
            }
            ThresholdIndicatorColor = new SolidColorBrush(_slagDisplaySettings.ThresholdIndicatorColor);
            WarningThresholdIndicatorColor = new SolidColorBrush(_slagDisplaySettings.WarningThresholdIndicatorColor);
            ShowLastTapTime = _slagDisplaySettings.ShowLastTapTime;
            ShowRemainingTime = _slagDisplaySettings.ShowRemainingTime;

            RaisePropertyChanged("TemperatureUnit");
        }

        /// <summary>
        /// Every assignment goes through a property setter, so each one raises PropertyChanged even
        /// when the value is unchanged.
        /// </summary>
        private void UpdateSlagSettings()
        {
            IsAutoEndTap = _slagSettings.IsAutoEndTap;
            IsSteelAlarm = _slagSettings.IsSteelAlarm;
            AlarmThreshould = _slagSettings.AlarmThreshold;
            WarningThreshould = _slagSettings.WarningThreshold;
            TapTemperature = _slagSettings.TapTemperature;
            IsTapNumberFromIO = _slagSettings.IsTapNumberFromIO;
            // Truncates toward zero: an EndTapTime of 2 minutes 30.9 seconds gives TotalSeconds
            // 150.9 and a TotalTapTime of 150.
            TotalTapTime = (int) _slagSettings.EndTapTime.TotalSeconds;
            UserDataTag1Name = _slagSettings.UserDataTag1Name;
            UserDataTag2Name = _slagSettings.UserDataTag2Name;
            UserDataTag3Name = _slagSettings.UserDataTag3Name;
            UserDataTag4Name = _slagSettings.UserDataTag4Name;
            UserDataTag5Name = _slagSettings.UserDataTag5Name;

            // These go through the UserDataTag setters, so each value that differs from the
            // current one raises ValueChangeRequest. Loading settings whose values are already
            // shown raises none.
            UserDataTag1 = _slagSettings.UserDataTag1;
            UserDataTag2 = _slagSettings.UserDataTag2;
            UserDataTag3 = _slagSettings.UserDataTag3;
            UserDataTag4 = _slagSettings.UserDataTag4;
            UserDataTag5 = _slagSettings.UserDataTag5;
        }

        /// <summary>
        /// The isSteelAlarm argument sets IsSteelAlarm directly. SetSlagSettings also sets it from
        /// the slag settings, so whichever of the two calls runs last decides the value.
        /// </summary>
        internal void SetSlagDisplaySettings(SlagDisplaySettings slagDisplaySettings, bool isSteelAlarm)
        {
            _slagDisplaySettings = slagDisplaySettings;
            IsSteelAlarm = isSteelAlarm;
            UpdateDisplaySettings();
        }

        /// <summary>
        /// Stores the slag settings and copies them onto the bindable properties at once; a later
        /// call replaces them all again.
        /// </summary>
        internal void SetSlagSettings(SlagSettings slagSettings)
        {
            _slagSettings = slagSettings;
            UpdateSlagSettings();
        }

        protected override void SettingChanged(object sender, SettingChangedEventArgs eventArgs)
        {
            base.SettingChanged(sender, eventArgs);
        }

        /// <summary>
        /// Setting the event to null drops every subscriber, which releases this object's
        /// references to their handlers and stops later change requests from reaching them.
        /// </summary>
        public override void Dispose()
        {
            if (ValueChangeRequest != null)
            {
                ValueChangeRequest = null;
            }
            base.Dispose();
        }
    }
}

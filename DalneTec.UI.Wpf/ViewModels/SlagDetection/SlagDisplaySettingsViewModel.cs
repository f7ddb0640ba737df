/*
 * Mirrors the display section and the five user data tags of a SlagSettings object into bindable
 * properties: colors for slag, steel, detection, threshold indicators and the playback slider, two
 * display toggles, and tag names with their values. The constructor reads the shared SettingsBase
 * for the temperature unit, copies the settings in through LoadSettings and then fixes
 * CanEditPalette. Every setter stores its value and raises a change notification, except that the
 * numeric tag setters skip the notification when the value is unchanged. No member of this class
 * writes values back into SlagSettings.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Settings.SlagDetection;
using Prism.Mvvm;
using System.Windows.Media;

namespace DalneTec.UI.Wpf.ViewModels.SlagDetection
{
    public class SlagDisplaySettingsViewModel : BindableBase
    {
        private SettingsBase _settings;
        private bool _useSlagColor;
        /// <summary>
        /// Color from System.Windows.Media is a struct, so these fields hold copies and changing
        /// them does not touch the loaded settings object.
        /// </summary>
        private Color _slagColor;
        private bool _useSteelColor;
        private Color _steelColor;
        private Color _detectionColor;
        private bool _showRemainingTime;
        private bool _showLastTapTime;
        private Color _thresholdIndicatorColor;
        private Color _warningthresholdIndicatorColor;
        private Color _playbackSliderColor;
        private string _userDataTag1Name;
        private string _userDataTag2Name;
        private string _userDataTag3Name;
        private string _userDataTag4Name;
        private string _userDataTag5Name;
        private double _userDataTag1;
        private double _userDataTag2;
        private double _userDataTag3;
        private double _userDataTag4;
        private double _userDataTag5;

        /// <summary>
        /// LoadSettings runs before CanEditPalette is set; neither loader reads that flag, so the
        /// order does not affect the loaded values.
        /// </summary>
        public SlagDisplaySettingsViewModel(SlagSettings settings, bool canEditPalette)
        {
            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
            LoadSettings(settings);
            CanEditPalette = canEditPalette;

        }

        /// <summary>
        /// Get-only, so it is set only in the constructor and stays fixed for the life of the view
        /// model.
        /// </summary>
        public bool CanEditPalette { get; }

        public bool UseSlagColor
        {
            get => _useSlagColor;
            set
            {
                _useSlagColor = value;
                RaisePropertyChanged(nameof(UseSlagColor));
            }
        }

        public Color SlagColor
        {
            get => _slagColor;
            set
            {
                _slagColor = value;
                RaisePropertyChanged(nameof(SlagColor));
            }
        }

        public bool UseSteelColor
        {
            get => _useSteelColor;
            set
            {
                _useSteelColor = value;
                RaisePropertyChanged(nameof(UseSteelColor));
            }
        }

        public Color SteelColor
        {
            get => _steelColor;
            set
            {
                _steelColor = value;
                RaisePropertyChanged(nameof(SteelColor));
            }
        }

        public Color DetectionColor
        {
            get => _detectionColor;
            set
            {
                _detectionColor = value;
                RaisePropertyChanged(nameof(DetectionColor));
            }
        }

        public bool ShowRemainingTime
        {
            get => _showRemainingTime;
            set
            {
                _showRemainingTime = value;
                RaisePropertyChanged(nameof(ShowRemainingTime));
            }
        }

        public bool ShowLastTapTime
        {
            get => _showLastTapTime;
            set
            {
                _showLastTapTime = value;
                RaisePropertyChanged(nameof(ShowLastTapTime));
            }
        }

        public Color ThresholdIndicatorColor
        {
            get => _thresholdIndicatorColor;
            set
            {
                _thresholdIndicatorColor = value;
                RaisePropertyChanged(nameof(ThresholdIndicatorColor));
            }
        }

        public Color WarningthresholdIndicatorColor
        {
            get => _warningthresholdIndicatorColor;
            set
            {
                _warningthresholdIndicatorColor = value;
                RaisePropertyChanged(nameof(WarningthresholdIndicatorColor));
            }
        }

        public Color PlaybackSliderColor
        {
            get => _playbackSliderColor;
            set
            {
                _playbackSliderColor = value;
                RaisePropertyChanged(nameof(PlaybackSliderColor));
            }
        }

        /// <summary>
        /// Read from the shared SettingsBase on each get and returned as the enum's name.
        /// </summary>
        public string TemperatureUnit
        {
            get => _settings.DisplaySettings.TemperatureUnits.ToString();
        }

        /// <summary>
        /// The name setters raise a notification on every assignment, even when the text is
        /// unchanged.
        /// </summary>
        public string UserDataTag1Name
        {
            get => _userDataTag1Name;
            set
            {
                _userDataTag1Name = value;
                RaisePropertyChanged(nameof(UserDataTag1Name));
            }
        }

        public string UserDataTag2Name
        {
            get => _userDataTag2Name;
            set
            {
                _userDataTag2Name = value;
                RaisePropertyChanged(nameof(UserDataTag2Name));
            }
        }

        public string UserDataTag3Name
        {
            get => _userDataTag3Name;
            set
            {
                _userDataTag3Name = value;
                RaisePropertyChanged(nameof(UserDataTag3Name));
            }
        }

        public string UserDataTag4Name
        {
            get => _userDataTag4Name;
            set
            {
                _userDataTag4Name = value;
                RaisePropertyChanged(nameof(UserDataTag4Name));
            }
        }

        public string UserDataTag5Name
        {
            get => _userDataTag5Name;
            set
            {
                _userDataTag5Name = value;
                RaisePropertyChanged(nameof(UserDataTag5Name));
            }
        }

        /// <summary>
        /// Raises the notification only when the value differs. The test is double inequality, so
        /// assigning NaN over NaN still notifies because NaN never equals itself, while assigning
        /// 0.0 over -0.0 does not.
        /// </summary>
        public double UserDataTag1
        {
            get => _userDataTag1;
            set
            {
                if (_userDataTag1 != value)
                {
                    _userDataTag1 = value;
                    RaisePropertyChanged(nameof(UserDataTag1));
                }
            }
        }

        public double UserDataTag2
        {
            get => _userDataTag2;
            set
            {
                if (_userDataTag2 != value)
                {
                    _userDataTag2 = value;
                    RaisePropertyChanged(nameof(UserDataTag2));
                }
            }
        }

        public double UserDataTag3
        {
            get => _userDataTag3;
            set
            {
                if (_userDataTag3 != value)
                {
                    _userDataTag3 = value;
                    RaisePropertyChanged(nameof(UserDataTag3));
                }
            }
        }

        public double UserDataTag4
        {
            get => _userDataTag4;
            set
            {
                if (_userDataTag4 != value)
                {
                    _userDataTag4 = value;
                    RaisePropertyChanged(nameof(UserDataTag4));
                }
            }
        }

        public double UserDataTag5
        {
            get => _userDataTag5;
            set
            {
                if (_userDataTag5 != value)
                {
                    _userDataTag5 = value;
                    RaisePropertyChanged(nameof(UserDataTag5));
                }
            }
        }


        /// <summary>
        /// Does nothing when the tag section is null, leaving the previous names and values in
        /// place.
        /// </summary>
        private void LoadUserDataTagSettings(SlagSettings slagSettings)
        {
            var settings = slagSettings.UserDataTagSettings;
            if (settings != null)
            {
                UserDataTag1Name = settings.UserDataTag1Name;
                UserDataTag2Name = settings.UserDataTag2Name;
                UserDataTag3Name = settings.UserDataTag3Name;
                UserDataTag4Name = settings.UserDataTag4Name;
                UserDataTag5Name = settings.UserDataTag5Name;
                // Because of the equality test in these setters, reloading the same numbers raises
                // no notifications for them.
                UserDataTag1 = settings.UserDataTag1;
                UserDataTag2 = settings.UserDataTag2;
                UserDataTag3 = settings.UserDataTag3;
                UserDataTag4 = settings.UserDataTag4;
                UserDataTag5 = settings.UserDataTag5;
            }
        }

    
        /// <summary>
        /// Public so it can be called again to reload. A null display section leaves the colors and
        /// toggles as they were, but the user data tags are still loaded afterwards, since that
        /// call sits outside the null check.
        /// </summary>
        public void LoadSettings(SlagSettings slagSettings)
        {
            var displaySettings = slagSettings.DisplaySettings;
            if (displaySettings != null)
            {
                UseSlagColor = displaySettings.UseSlagColor;
                SlagColor = displaySettings.SlagColor;
                UseSteelColor = displaySettings.UseSteelColor;
                SteelColor = displaySettings.SteelColor;
                DetectionColor = displaySettings.DetectionColor;
                ThresholdIndicatorColor = displaySettings.ThresholdIndicatorColor;
                // Bindings must use this class's spelling, WarningthresholdIndicatorColor, which
                // differs in case from the source property.
                WarningthresholdIndicatorColor = displaySettings.WarningThresholdIndicatorColor;
                PlaybackSliderColor = displaySettings.PlaybackSliderColor;
                ShowRemainingTime = displaySettings.ShowRemainingTime;
                ShowLastTapTime = displaySettings.ShowLastTapTime;
            }
            LoadUserDataTagSettings(slagSettings);
        }
    }
}

/*
 * Loads the current display settings into bindable properties when constructed, lets the dialog
 * edit them, and writes the changes back to ru.DisplaySettings when UpdateSettings is called.
 * OnSave only asks for the dialog to close. UpdateSettings is a separate public call: it compares
 * each property with the stored value, writes those that differ, applies a changed theme at once,
 * and shows a restart prompt when the temperature unit, theme or language changed. The alarm mode
 * controls the audio-file fields: any mode other than playing a file clears the path and disables
 * and hides them, and OnSave keeps the dialog open until a file is chosen in that mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Licensing;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Themes;
using Prism.Commands;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// ViewModel of the settings dialog.
    /// Manages display settings including units, themes, language, and alarm configurations.
    /// </summary>
    public class DisplaySettingsViewModel : MessageViewModel
    {
        /// <summary>
        /// Created lazily by the SaveCommand getter on first access.
        /// </summary>
        private DelegateCommand _saveCommand;
        private LanguageConfiguration _currentLanguage;
        private bool _showDistanceUnits;
        private TemperatureUnits _selectedTemperatureUnit;
        private DistanceUnits _selectedDistanceUnit;
        private ThemeStyle _currentThemeStyle;
        private AlarmBeepStatus _alarmBeepStatus;
        private string _audioFilePath;
        /// <summary>
        /// Set true by OnSave when the audio-file mode has no file, and reset by Browse after a
        /// file is chosen and by switching to another mode.
        /// </summary>
        private bool _isVisible;
        /// <summary>
        /// True only while the alarm mode is the audio-file mode, as set by the AlarmBeepStatus
        /// setter.
        /// </summary>
        private bool _isEnabled;
        private bool _isCalibrationReminderEnabled;
        private int _calibrationReminderPeriod;
        private bool _uiSoftCopyMode;

        /// <summary>
        /// Initializes the display settings view model, limiting languages to English in basic mode.
        /// </summary>
        public DisplaySettingsViewModel()
        {
            SupportedLanguages = new ObservableCollection<LanguageConfiguration>();
            // In basic mode only cultures whose code starts with "en-" (in any case) are offered;
            // otherwise every supported language is. Item1 is the culture code and Item2 the
            // display name.
            foreach (Tuple<string, string> language in ru.ApplicationSettings.IsBasicMode
                ? ru.SupportedLanguages.Where(lang =>
                    lang.Item1.StartsWith("en-", StringComparison.OrdinalIgnoreCase))
                : ru.SupportedLanguages)
            {
                LanguageConfiguration newLanguage = new LanguageConfiguration
                {
                    Name = language.Item2,
                    Culture = language.Item1,
                    IsAvailable = true,
                    IsSelected = false
                };

                SupportedLanguages.Add(newLanguage);
                // The stored language is matched case-insensitively. If no listed culture matches,
                // for example a non-English one in basic mode, CurrentLanguage stays null and
                // UpdateSettings leaves the stored language unchanged.
                if (ru.DisplaySettings.DisplayLanguage.Equals(language.Item1, StringComparison.InvariantCultureIgnoreCase))
                {
                    CurrentLanguage = newLanguage;
                }
            }

            // Each pair holds a localised label for display and the enum value bound as the
            // selection.
            List<Tuple<string, TemperatureUnits>> temperatureUnits = new List<Tuple<string, TemperatureUnits>>(3)
            {
                new Tuple<string, TemperatureUnits>(TemperatureUnits.C.ToLocalisedString(), TemperatureUnits.C),
                new Tuple<string, TemperatureUnits>(TemperatureUnits.F.ToLocalisedString(), TemperatureUnits.F),
                new Tuple<string, TemperatureUnits>(TemperatureUnits.K.ToLocalisedString(), TemperatureUnits.K)
            };

            SupportedTemperatureUnits = temperatureUnits;
            SelectedTemperatureUnit = ru.DisplaySettings.TemperatureUnits;

            List<Tuple<string, DistanceUnits>> distanceUnits = new List<Tuple<string, DistanceUnits>>(3)
            {
                new Tuple<string, DistanceUnits>(DistanceUnits.Metres.ToLocalisedString(false), DistanceUnits.Metres),
                new Tuple<string, DistanceUnits>(DistanceUnits.Feet.ToLocalisedString(false), DistanceUnits.Feet),
                new Tuple<string, DistanceUnits>(DistanceUnits.Inches.ToLocalisedString(false), DistanceUnits.Inches)
            };

            SupportedDistanceUnits = distanceUnits;
            SelectedDistanceUnit = ru.DisplaySettings.DistanceUnits;

            CurrentThemeStyle = ru.DisplaySettings.Theme;
            // AlarmBeepStatus is set before AudioFilePath because its setter clears the path for
            // non-file modes; assigning the stored path afterwards restores it whatever the mode.
            // Reversing these two lines would drop a saved path whenever the stored mode is not
            // the audio-file mode.
            AlarmBeepStatus = ru.DisplaySettings.AlarmBeepStatus;
            AudioFilePath = ru.DisplaySettings.AudioFilePath;
            IsCalibrationReminderEnabled = ru.DisplaySettings.IsCalibrationReminderEnabled;
            CalibrationReminderPeriod = ru.DisplaySettings.CalibrationReminderPeriod;
            UiSoftCopyMode = ru.DisplaySettings.UseSoftwareUIUpdate;
            BrowseCommand = new DelegateCommand(Browse);
        }

        #region Properties

        public ICommand BrowseCommand { get; private set; }

        public ICommand SaveCommand
        {
            // Builds the command on first read and returns the same instance afterwards.
            get => _saveCommand ?? (_saveCommand = new DelegateCommand(OnSave));
        }

        public ObservableCollection<LanguageConfiguration> SupportedLanguages { get; private set; }

        public LanguageConfiguration CurrentLanguage
        {
            get => _currentLanguage;
            set
            {
                _currentLanguage = value;
                RaisePropertyChanged(() => CurrentLanguage);
            }
        }

        public bool ShowDistanceUnits
        {
            get => _showDistanceUnits;
            set
            {
                _showDistanceUnits = value;
                RaisePropertyChanged(() => ShowDistanceUnits);
            }
        }

        /// <summary>
        /// Follows the basic-mode flag on each read; no change notification is raised for it.
        /// </summary>
        public bool IsSoundSettingsEnabled => !ru.ApplicationSettings.IsBasicMode;

        public List<Tuple<string, TemperatureUnits>> SupportedTemperatureUnits { get; private set; }
        public List<Tuple<string, DistanceUnits>> SupportedDistanceUnits { get; private set; }

        public TemperatureUnits SelectedTemperatureUnit
        {
            get => _selectedTemperatureUnit;
            set
            {
                _selectedTemperatureUnit = value;
                RaisePropertyChanged(() => SelectedTemperatureUnit);
            }
        }

        public DistanceUnits SelectedDistanceUnit
        {
            get => _selectedDistanceUnit;
            set
            {
                _selectedDistanceUnit = value;
                RaisePropertyChanged(() => SelectedDistanceUnit);
            }
        }

        public ThemeStyle CurrentThemeStyle
        {
            get => _currentThemeStyle;
            set
            {
                _currentThemeStyle = value;
                RaisePropertyChanged(() => CurrentThemeStyle);
            }
        }

        public AlarmBeepStatus AlarmBeepStatus
        {
            get => _alarmBeepStatus;
            set
            {
                _alarmBeepStatus = value;
                // Entering the audio-file mode only enables the file controls and keeps any path.
                // Any other mode clears the path and disables and hides the controls, so a later
                // UpdateSettings stores a null path.
                if (_alarmBeepStatus == AlarmBeepStatus.PlayAudioFile)
                {
                    IsEnabled = true;
                }
                else
                {
                    AudioFilePath = null;
                    IsEnabled = false;
                    IsVisible = false;
                }

                // The notification for AlarmBeepStatus is raised after the dependent properties
                // have already been updated.
                RaisePropertyChanged(() => AlarmBeepStatus);
            }
        }

        public string AudioFilePath
        {
            get => _audioFilePath;
            set
            {
                _audioFilePath = value;
                RaisePropertyChanged(() => AudioFilePath);
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                RaisePropertyChanged(() => IsEnabled);
            }
        }

        public bool IsCalibrationReminderEnabled
        {
            get => _isCalibrationReminderEnabled;
            set
            {
                _isCalibrationReminderEnabled = value;
                RaisePropertyChanged(() => IsCalibrationReminderEnabled);
            }
        }

        public int CalibrationReminderPeriod
        {
            get => _calibrationReminderPeriod;
            set
            {
                _calibrationReminderPeriod = value;
                RaisePropertyChanged(() => CalibrationReminderPeriod);
            }
        }

        public bool UiSoftCopyMode
        {
            get => _uiSoftCopyMode;
            set
            {
                _uiSoftCopyMode = value;
                RaisePropertyChanged(() => UiSoftCopyMode);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Opens an OpenFileDialog filtered to .wav audio files.
        /// </summary>
        private void Browse()
        {
            // Uses the Windows Forms dialog, starting in the user's Documents folder; the filter
            // pairs the localised description with the *.wav pattern, so only .wav files are
            // listed.
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                Filter = StringResources.AudioFiles_OpenFilter + "|*.wav"
            };
            // Cancelling keeps the previous path and the current IsVisible state.
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                AudioFilePath = openFileDialog.FileName;
                IsVisible = false;
            }
        }

        /// <summary>
        /// Saves current settings after validation. Requires audio file for Custom mode.
        /// </summary>
        private void OnSave()
        {
            try
            {
                // Only the audio-file mode with a null path blocks closing; in that case IsVisible
                // turns on and the dialog stays open. Every other case requests a close with true.
                if (AlarmBeepStatus == AlarmBeepStatus.PlayAudioFile)
                {
                    if (AudioFilePath != null)
                    {
                        OnCloseRequest(true);
                    }
                    else
                    {
                        IsVisible = true;
                    }
                }
                else
                {
                    OnCloseRequest(true);
                }
            }
            catch (Exception ex)
            {
                // Failures while requesting the close are logged as fatal and not rethrown.
                ErrorLogService.Fatal(GetType(), "Error while saving the system setting", ex, nameof(OnSave));
            }
        }

        /// <summary>
        /// Persists all ViewModel properties to ru.DisplaySettings.
        /// Immediately applies theme via ThemeController and prompts for restart if units, theme or language changed.
        /// </summary>
        public Common.Settings.DisplaySettings UpdateSettings()
        {
            // Only a change of temperature unit, theme or language sets this flag; distance units
            // and the alarm, reminder and UI update settings are written without a prompt.
            bool recommendApplicationRestart = false;

            // Each setting is written only when it differs from the stored value, so unchanged
            // settings are left untouched.
            if (ru.DisplaySettings.DistanceUnits != SelectedDistanceUnit)
            {
                ru.DisplaySettings.DistanceUnits = SelectedDistanceUnit;
            }

            if (ru.DisplaySettings.TemperatureUnits != SelectedTemperatureUnit)
            {
                ru.DisplaySettings.TemperatureUnits = SelectedTemperatureUnit;
                recommendApplicationRestart = true;
            }

            if (ru.DisplaySettings.Theme != CurrentThemeStyle)
            {
                ru.DisplaySettings.Theme = CurrentThemeStyle;
                // The theme is applied at once, with an extra update for the Garsatec client, and a
                // restart is still recommended.
                ThemeController.ApplyThemeStyle(CurrentThemeStyle);

                if (ru.ClientInformation == ClientInformation.Garsatec)
                {
                    ThemeController.UpdateGarsatecTheme();
                }

                recommendApplicationRestart = true;
            }

            // A null CurrentLanguage, which happens when the stored culture was not in the list,
            // leaves the stored language as it is.
            if (CurrentLanguage != null && ru.DisplaySettings.DisplayLanguage != CurrentLanguage.Culture)
            {
                ru.DisplaySettings.DisplayLanguage = CurrentLanguage.Culture;
                recommendApplicationRestart = true;
            }

            if (ru.DisplaySettings.AlarmBeepStatus != AlarmBeepStatus)
            {
                ru.DisplaySettings.AlarmBeepStatus = AlarmBeepStatus;
            }

            if (ru.DisplaySettings.AudioFilePath != AudioFilePath)
            {
                ru.DisplaySettings.AudioFilePath = AudioFilePath;
            }

            if (ru.DisplaySettings.IsCalibrationReminderEnabled != IsCalibrationReminderEnabled)
            {
                ru.DisplaySettings.IsCalibrationReminderEnabled = IsCalibrationReminderEnabled;
            }

            if (ru.DisplaySettings.CalibrationReminderPeriod != CalibrationReminderPeriod)
            {
                ru.DisplaySettings.CalibrationReminderPeriod = CalibrationReminderPeriod;
            }

            if (ru.DisplaySettings.UseSoftwareUIUpdate != UiSoftCopyMode)
            {
                ru.DisplaySettings.UseSoftwareUIUpdate = UiSoftCopyMode;
            }

            if (recommendApplicationRestart)
            {
                // The prompt is looked up in the culture just stored, so after a language switch
                // it appears in the new language, and it is passed on through OnMessageBoxRequest.
                string promptMessage = StringResources.ResourceManager.GetString(
                    "DisplaySettings_RestartApplication",
                    new CultureInfo(ru.DisplaySettings.DisplayLanguage));
                OnMessageBoxRequest(promptMessage);
            }

            // Callers get the stored settings with all edits applied, whether or not a restart was
            // recommended.
            return ru.DisplaySettings;
        }

        #endregion
    }
}

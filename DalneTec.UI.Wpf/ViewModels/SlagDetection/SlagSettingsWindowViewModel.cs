/*
 * Edits the slag detection settings for one camera, or for the playback player, through six child
 * view models that are all built from one SlagSettings object. The constructor finds the camera in
 * live mode, derives per-device tag ids, creates the child view models and fills some of their
 * fields from current tag values. Save, export and store actions each rebuild a new SlagSettings
 * from the child view models with AsSettings and then carry the detection area over from the last
 * loaded settings. Loading from a named preset or a file replaces that settings object and pushes
 * it back into the existing child view models. Validate gates Save and Save-and-exit and leaves
 * the first failing rule's text in ErrorMessage.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.SlagDetection;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.IO;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Api.Level2;
using DalneTec.Tags;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Views;
using Microsoft.Win32;
using Prism.Commands;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;

namespace DalneTec.UI.Wpf.ViewModels.SlagDetection
{
    public class SlagSettingsWindowViewModel : MessageViewModel
    {
        protected bool _disposed = false;
        /// <summary>
        /// Configuration key used by SaveSettings; it is chosen once in the constructor, so live
        /// and playback settings are stored under different names.
        /// </summary>
        private readonly string _settingsName;
        /// <summary>
        /// Most recently loaded settings. AsSettings does not rebuild the tracking detection area,
        /// so every save path copies DetectionArea and IsDetectionAreaSelected from this object.
        /// </summary>
        private SlagSettings _slagSettings;
        /// <summary>
        /// Set only by GetTemperatureCorrection, which the constructor calls only in live mode, so
        /// it stays null in playback mode.
        /// </summary>
        private CameraBase _camera;
        /// <summary>
        /// These tag ids all share the group "&lt;DeviceName&gt;-SDS" and are built once in the
        /// constructor. For example, a camera named Cam1 gives the group "Cam1-SDS", and playback
        /// gives "SDSPlayer-SDS".
        /// </summary>
        private readonly TagId _isTapDetectionActiveFromExternalTag;
        private readonly TagId _tapNumberTagId;
        private readonly TagId _tapTemperatureInputTagId;
        private readonly TemperatureCorrection _temperatureCorrection;
        private readonly TagId _userDataTagId1;
        private readonly TagId _userDataTagId2;
        private readonly TagId _userDataTagId3;
        private readonly TagId _userDataTagId4;
        private readonly TagId _userDataTagId5;
        private readonly TagStore _tagStore;
        private readonly IOServer _ioServer;
        private readonly TagId _slagAlarmThreshold;
        private readonly TagId _steelAlarmThreshold;
        private string _deviceName;
        private bool _isShowRestartMessage;
        private bool _isShowingRemainingTime;
        private bool _hasExistingSettings;
        private SlagDetectionViewModel _slagDetectionVM;
        private SlagTrackingViewModel _slagTrackingVM;
        private SlagDisplaySettingsViewModel _slagDisplayVM;
        private SlagLogSettingsSettingsViewModel _slagLogSettingsVM;
        private SlagRecordingSettingsViewModel _slagRecordingSettingsVM;
        private SlagOverspillDetectionViewModel _slagOverspillDetectionVM;
        private bool _isSlagSettingsEnabled;
        private bool _isLiveMode;
        private bool _isSettingLoadedOrSaved;
        private string _loadedOrSavedSettingName;
        private bool _isErrorOccured;
        private string _errorMessage;

        /// <summary>
        /// Order matters here: GetTemperatureCorrection assigns _camera, which the DeviceName and
        /// temperature range lines read next. The tag ids need DeviceName, and ReadSettingsTags
        /// writes into the child view models, so both come after those steps.
        /// </summary>
        public SlagSettingsWindowViewModel(SlagSettings slagSettings, bool isLiveMode, bool isLoadSteelSlagResults = false, TemperatureCorrection correction = null)
        {
            _tagStore = (TagStore)CommonServiceLocator.ServiceLocator.Current.GetInstance(typeof(TagStore));
            _ioServer = CommonServiceLocator.ServiceLocator.Current.GetInstance<IOServer>();
            _slagSettings = slagSettings;
            // Editing is enabled in live mode and in playback when no steel/slag results are
            // loaded. Only playback with isLoadSteelSlagResults true leaves the flag at its
            // default of false.
            if (isLiveMode || !isLoadSteelSlagResults)
            {
                IsSlagSettingsEnabled = true;
            }

            IsLiveMode = isLiveMode;
            _settingsName = isLiveMode ? SlagSettings.SettingsName : SlagSettings.PlaybackSettingsName;
            // In live mode the correction comes from the located camera and the correction
            // argument is ignored. In playback the argument is used as given and may be null.
            _temperatureCorrection = isLiveMode ? GetTemperatureCorrection() : correction;
            DeviceName = isLiveMode ? _camera.Name : "SDSPlayer";
            // The upper bound of the camera's temperature range becomes the slag range end before
            // SlagDetectionViewModel is built, so that view model starts with this value instead
            // of the stored one.
            if (isLiveMode)
                _slagSettings.DetectionSettings.ApparentSlagTempRangeEnd = (int)_camera.GetTemperatureRange()[1];

            _isTapDetectionActiveFromExternalTag = new TagId($"{DeviceName}-SDS", "TapStatus");
            _tapNumberTagId = new TagId($"{DeviceName}-SDS", "TapNumber");
            _tapTemperatureInputTagId = new TagId($"{DeviceName}-SDS", "TapTemperature");
            _userDataTagId1 = new TagId($"{DeviceName}-SDS", "UserDataTag1");
            _userDataTagId2 = new TagId($"{DeviceName}-SDS", "UserDataTag2");
            _userDataTagId3 = new TagId($"{DeviceName}-SDS", "UserDataTag3");
            _userDataTagId4 = new TagId($"{DeviceName}-SDS", "UserDataTag4");
            _userDataTagId5 = new TagId($"{DeviceName}-SDS", "UserDataTag5");
            _slagAlarmThreshold = new TagId($"{DeviceName}-SDS", "AlarmSlagThreshold");
            _steelAlarmThreshold = new TagId($"{DeviceName}-SDS", "AlarmSteelThreshold");
            // All child view models share the same SlagSettings instance at creation. Later loads
            // replace _slagSettings and push it in through LoadSettings instead of building new
            // view models.
            SlagDetectionVM = new SlagDetectionViewModel(_slagSettings, _temperatureCorrection);
            SlagTrackingVM = new SlagTrackingViewModel(_slagSettings);
            SlagDisplayVM = new SlagDisplaySettingsViewModel(_slagSettings, true);
            SlagLogSettingsVM = new SlagLogSettingsSettingsViewModel(_slagSettings);
            SlagRecordingSettingsVM = new SlagRecordingSettingsViewModel(_slagSettings, DeviceName);
            SlagOverspillDetectionVM = new SlagOverspillDetectionViewModel(_slagSettings, DeviceName);
            SaveCommand = new DelegateCommand(Save);
            SaveAndExitCommand = new DelegateCommand(SaveAndExit);
            CancelAndExitCommand = new DelegateCommand(CancelAndExit);
            SaveSettingsCommand = new DelegateCommand(OnSaveSettings);
            LoadSettingsCommand = new DelegateCommand(OnLoadSettings);
            ManageSettingsCommand = new DelegateCommand(OnManageSettings);
            LoadSlagSettingsFromFile = new DelegateCommand(OnLoadSlagSettingsFromFile);
            SaveSlagSettingsToFile = new DelegateCommand(OnSaveSlagSettingsToFile);
            // Drives whether the preset load UI is offered: it is true when at least one
            // user-defined preset exists.
            HasExistingSettings = ru.SlagUserDefinedConfiguration.SlagUserDefinedSettingsCollection.Any();
            // Runs last because it overwrites values in SlagRecordingSettingsVM, SlagDetectionVM
            // and SlagDisplayVM with current tag values.
            ReadSettingsTags();
        }

        public ICommand SaveSettingsCommand { get; private set; }
        public ICommand LoadSettingsCommand { get; private set; }
        public ICommand ManageSettingsCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand SaveAndExitCommand { get; private set; }
        public ICommand CancelAndExitCommand { get; private set; }
        public ICommand LoadSlagSettingsFromFile { get; set; }
        public ICommand SaveSlagSettingsToFile { get; set; }
        /// <summary>
        /// These dialog services are set from outside after construction. The load, save, manage
        /// and export handlers dereference them, so they must be assigned before those commands
        /// run.
        /// </summary>
        public IDialogService ExceptionWindowDialog { get; set; }
        public IDialogService OpenSaveSettingsWindow { get; set; }
        public IDialogService SettingsManagementWindow { get; set; }
        public string DeviceName
        {
            get => _deviceName;
            set
            {
                _deviceName = value;
                RaisePropertyChanged(nameof(DeviceName));
            }
        }
        /// <summary>
        /// Computed on each read, for example "Cam1 " followed by the localized settings title.
        /// </summary>
        public string WindowTitle => DeviceName + " " + StringResources.SDSSettings;
        public bool IsShowRestartMessage
        {
            get => _isShowRestartMessage;
            set
            {
                _isShowRestartMessage = value;
                RaisePropertyChanged(nameof(IsShowRestartMessage));
            }
        }
        /// <summary>
        /// Also forwards the value to SlagDisplayVM, so that view model must exist whenever this is
        /// set.
        /// </summary>
        public bool IsShowingRemainingTime
        {
            get { return _isShowingRemainingTime; }
            set
            {
                _isShowingRemainingTime = value;
                RaisePropertyChanged(nameof(IsShowingRemainingTime));
                SlagDisplayVM.ShowRemainingTime = IsShowingRemainingTime;
            }
        }
        public bool HasExistingSettings
        {
            get => _hasExistingSettings;
            set
            {
                _hasExistingSettings = value;
                RaisePropertyChanged(nameof(HasExistingSettings));
            }
        }
        public SlagDetectionViewModel SlagDetectionVM
        {
            get => _slagDetectionVM;
            set
            {
                _slagDetectionVM = value;
                RaisePropertyChanged(nameof(SlagDetectionVM));
            }
        }
        public SlagTrackingViewModel SlagTrackingVM
        {
            get => _slagTrackingVM;
            set
            {
                _slagTrackingVM = value;
                RaisePropertyChanged(nameof(SlagTrackingVM));
            }
        }
        public SlagDisplaySettingsViewModel SlagDisplayVM
        {
            get => _slagDisplayVM;
            set
            {
                _slagDisplayVM = value;
                RaisePropertyChanged(nameof(SlagDisplayVM));
            }
        }
        public SlagLogSettingsSettingsViewModel SlagLogSettingsVM
        {
            get => _slagLogSettingsVM;
            set
            {
                _slagLogSettingsVM = value;
                RaisePropertyChanged(nameof(SlagLogSettingsVM));
            }
        }
        public SlagRecordingSettingsViewModel SlagRecordingSettingsVM
        {
            get => _slagRecordingSettingsVM;
            set
            {
                _slagRecordingSettingsVM = value;
                RaisePropertyChanged(nameof(SlagRecordingSettingsVM));
            }
        }
        public SlagOverspillDetectionViewModel SlagOverspillDetectionVM
        {
            get => _slagOverspillDetectionVM;
            set
            {
                _slagOverspillDetectionVM = value;
                RaisePropertyChanged(nameof(SlagOverspillDetectionVM));
            }
        }
        public bool IsSlagSettingsEnabled
        {
            get => _isSlagSettingsEnabled;
            set
            {
                _isSlagSettingsEnabled = value;
                RaisePropertyChanged(nameof(IsSlagSettingsEnabled));
            }
        }
        public bool IsLiveMode
        {
            get => _isLiveMode;
            set
            {
                _isLiveMode = value;
                RaisePropertyChanged(nameof(IsLiveMode));
            }
        }
        /// <summary>
        /// Together with LoadedOrSavedSettingName, this feeds the status line shown after a preset
        /// or file load or save. IsErrorOccured and ErrorMessage report failures instead.
        /// </summary>
        public bool IsSettingLoadedOrSaved
        {
            get => _isSettingLoadedOrSaved;
            set
            {
                _isSettingLoadedOrSaved = value;
                RaisePropertyChanged(nameof(IsSettingLoadedOrSaved));
            }
        }
        public string LoadedOrSavedSettingName
        {
            get => _loadedOrSavedSettingName;
            set
            {
                _loadedOrSavedSettingName = value;
                RaisePropertyChanged(nameof(LoadedOrSavedSettingName));
            }
        }
        public bool IsErrorOccured
        {
            get => _isErrorOccured;
            set
            {
                _isErrorOccured = value;
                RaisePropertyChanged(nameof(IsErrorOccured));
            }
        }
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// Persists the current edits as the active settings for this mode and mirrors the user
        /// data values and the alarm thresholds into their tags. AsSettings has already written the
        /// tap number and tap temperature tags as a side effect.
        /// </summary>
        public void SaveSettings()
        {
            var saveSettings = AsSettings();
            // AsSettings builds SlagTrackingSettings without a detection area, so the area and its
            // selected flag are copied from the loaded settings.
            saveSettings.TrackingSettings.DetectionArea = _slagSettings.TrackingSettings.DetectionArea;
            saveSettings.TrackingSettings.IsDetectionAreaSelected = _slagSettings.TrackingSettings.IsDetectionAreaSelected;
            // The settings are stored as a string under _settingsName, replacing any existing
            // entry with that name.
            ru.ApplicationSettings.UpdateSetting(new SimpleConfiguration(_settingsName, saveSettings.AsString()));
            ru.ApplicationSettings = ru.ApplicationSettings;

            // The tag values come from the rebuilt snapshot, so tags and stored settings hold the
            // same numbers.
            _tagStore.UpdateTag(_userDataTagId1, saveSettings.UserDataTagSettings.UserDataTag1);
            _tagStore.UpdateTag(_userDataTagId2, saveSettings.UserDataTagSettings.UserDataTag2);
            _tagStore.UpdateTag(_userDataTagId3, saveSettings.UserDataTagSettings.UserDataTag3);
            _tagStore.UpdateTag(_userDataTagId4, saveSettings.UserDataTagSettings.UserDataTag4);
            _tagStore.UpdateTag(_userDataTagId5, saveSettings.UserDataTagSettings.UserDataTag5);
            _tagStore.UpdateTag(_slagAlarmThreshold, saveSettings.DetectionSettings.AlarmThresholdForSlag);
            _tagStore.UpdateTag(_steelAlarmThreshold, saveSettings.DetectionSettings.AlarmThresholdForSteel);
        }

        /// <summary>
        /// Only SlagDetectionVM is disposed. Tracking, display and log view models are just
        /// released by setting them to null before the base disposal runs.
        /// </summary>
        public override void Dispose()
        {
            SlagDetectionVM?.Dispose();
            SlagDetectionVM = null;
            if (SlagTrackingVM != null)
                SlagTrackingVM = null;
            if (SlagDisplayVM != null)
                SlagDisplayVM = null;
            if (SlagLogSettingsVM != null)
                SlagLogSettingsVM = null;
            base.Dispose();
        }

        /// <summary>
        /// Builds a new SlagSettings from the current child view model values rather than from
        /// _slagSettings. The child view models must still exist, because every section reads them
        /// directly.
        /// </summary>
        public SlagSettings AsSettings()
        {
            // Writing tags is a side effect of every snapshot, so exporting to a file or saving a
            // preset also updates the tap number and tap temperature tags.
            UpdateSettingsTags();

            // The argument order must match the SlagDetectionSettings constructor. The
            // _slagDetectionVM field and the SlagDetectionVM property refer to the same object.
            var slagDetectionSettings = new SlagDetectionSettings(
                _slagDetectionVM.IsAutoTap,
                _slagDetectionVM.AutoTapPixelCount,
                _slagDetectionVM.AutoTapStartDelay,
                _slagDetectionVM.IsTapDetectionOff,
                _slagDetectionVM.TapEndCondition,
                _slagDetectionVM.EndTapDelayTime,
                _slagDetectionVM.TriggerName,
                _slagDetectionVM.EndTapTime,
                _slagDetectionVM.IsSlagAlarm,
                _slagDetectionVM.AlarmThresholdForSteel,
                _slagDetectionVM.AlarmThresholdForSlag,
                _slagDetectionVM.AlarmDelayTime,
                _slagDetectionVM.TapTemperatureInput,
                _slagDetectionVM.IsCustomEmissivity,
                _slagDetectionVM.SteelEmissivity,
                _slagDetectionVM.ApparentSteelTempRangeStart,
                _slagDetectionVM.ApparentSlagTempRangeStart,
                _slagDetectionVM.SlagEmissivity,
                _slagDetectionVM.ApparentSlagTempRangeEnd,
                SlagDetectionVM.IsMeltMasterCalculation,
                SlagDetectionVM.IsPeakPickerForSteelSmoothing,
                SlagDetectionVM.IsValleyPickerForSlagSmoothing);

            // The tracking section carries no detection area. Callers fill it in afterwards from
            // _slagSettings.
            var slagTrackingSettings = new SlagTrackingSettings(
                _slagTrackingVM.IsAutoTrack,
                _slagTrackingVM.MinStreamWidth,
                _slagTrackingVM.StreamBoundary,
                _slagTrackingVM.DisableShutter);

            var slagDisplaySettings = new SlagDisplaySettings(
                SlagDisplayVM.UseSlagColor,
                SlagDisplayVM.SlagColor,
                SlagDisplayVM.UseSteelColor,
                SlagDisplayVM.SteelColor,
                SlagDisplayVM.DetectionColor,
                SlagDisplayVM.ThresholdIndicatorColor,
                SlagDisplayVM.WarningthresholdIndicatorColor,
                SlagDisplayVM.PlaybackSliderColor,
                SlagDisplayVM.ShowRemainingTime,
                SlagDisplayVM.ShowLastTapTime);


            // The logged tag list is the set of tags currently checked in the nested tag selection
            // view model.
            var slagLogSettings = new SlagLogSettings(
                SlagLogSettingsVM.IsLogToCSV,
                SlagLogSettingsVM.IsUseSameFolderAsErfx,
                SlagLogSettingsVM.CustomLogFileLocation,
                SlagLogSettingsVM.SelectDataTagVM.CheckedTags,
                SlagLogSettingsVM.SelectedLogInterval);

            var slagRecordingSettings = new SlagRecordingSettings(
                SlagRecordingSettingsVM.IsRecordTaps,
                SlagRecordingSettingsVM.IsSaveTrendGraph,
                SlagRecordingSettingsVM.DefaultTapNumber,
                SlagRecordingSettingsVM.IsTapNumberAutoIncrement,
                SlagRecordingSettingsVM.IsUseTapNumberInFileName,
                SlagRecordingSettingsVM.RecordingFps);

            // User data values and names are edited on the display view model, so this section
            // reads SlagDisplayVM, not a separate view model.
            var slagUserDataTagSettings = new SlagUserDataTagSettings(
                SlagDisplayVM.UserDataTag1,
                SlagDisplayVM.UserDataTag2,
                SlagDisplayVM.UserDataTag3,
                SlagDisplayVM.UserDataTag4,
                SlagDisplayVM.UserDataTag5,
                SlagDisplayVM.UserDataTag1Name,
                SlagDisplayVM.UserDataTag2Name,
                SlagDisplayVM.UserDataTag3Name,
                SlagDisplayVM.UserDataTag4Name,
                SlagDisplayVM.UserDataTag5Name);

            // Region names are stored as strings. Validate checks them only when overspill
            // detection is enabled.
            var slagOverspillDetectionSettings = new SlagOverspillDetectionSettings
            {
                IsOverspillEnabled = SlagOverspillDetectionVM.IsOverspillEnabled,
                EvaluationRoi = SlagOverspillDetectionVM.EvaluationRoi,
                OverspillRoi = SlagOverspillDetectionVM.OverspillRoi,
                IsAutoTrackEvaluation = SlagOverspillDetectionVM.IsAutoTrackEvaluation,
                Angle = SlagOverspillDetectionVM.Angle,
                PositionX = SlagOverspillDetectionVM.PositionX,
                PositionY = SlagOverspillDetectionVM.PositionY,
                AlarmThreshold = SlagOverspillDetectionVM.AlarmThreshold,
                AlarmStartDelay = SlagOverspillDetectionVM.AlarmStartDelay,
                AlarmDuration = SlagOverspillDetectionVM.AlarmDuration,
                DeactivateOnTapEnd = SlagOverspillDetectionVM.DeactivateOnTapEnd,
            };

            return new SlagSettings(
                slagDetectionSettings,
                slagTrackingSettings,
                slagDisplaySettings,
                slagLogSettings,
                slagRecordingSettings,
                slagUserDataTagSettings,
                slagOverspillDetectionSettings);
        }

        /// <summary>
        /// Shows the open dialog listing preset names and applies the chosen preset. Failures while
        /// applying it set an inline error message, while failures outside that step are logged and
        /// shown in the exception window.
        /// </summary>
        private void OnLoadSettings()
        {
            try
            {
                var userdefinedSettingsNames = ru.SlagUserDefinedConfiguration.SlagUserDefinedSettingsCollection.Select(x => x.SettingName);
                var openSettingsVM = new SlagSettingsOpenSaveWindowViewModel(Common.Enumerations.SlagSettingsWindowMode.FileOpen, userdefinedSettingsNames);
                // The dialog returns a nullable bool, so a dismissed dialog (false or null) does
                // nothing.
                var res = OpenSaveSettingsWindow.ShowNewDialog(openSettingsVM);
                if (res == true)
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(openSettingsVM.ExistingSettingName))
                        {
                            // Presets are matched by exact name. If two share a name, the first
                            // one in the collection is loaded.
                            var loadSettings = ru.SlagUserDefinedConfiguration.SlagUserDefinedSettingsCollection.FirstOrDefault(x => x.SettingName == openSettingsVM.ExistingSettingName);
                            if (loadSettings != null)
                                _slagSettings = loadSettings.SlagSettings;
                            // Pushes the newly selected settings into the existing child view
                            // models so that the bound views update in place.
                            LoadSlagSettings();
                            IsErrorOccured = false;
                            IsSettingLoadedOrSaved = true;
                            LoadedOrSavedSettingName = loadSettings.SettingName + " " + StringResources.Loaded_Setting_String;
                        }
                    }
                    catch (Exception)
                    {
                        // A load failure is reported through the inline error fields, without
                        // logging or a dialog.
                        IsSettingLoadedOrSaved = false;
                        IsErrorOccured = true;
                        ErrorMessage = StringResources.Error_While_Loading + " " + openSettingsVM.ExistingSettingName;
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for failures outside the inner load step, such as building or showing
                // the dialog.
                ErrorLogService.Error(GetType(), "Error while loading settings", ex, "OnLoadSettings");
                var viewModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(viewModel);
            }
        }

        /// <summary>
        /// Applies _slagSettings to each child view model. A view model is rebuilt only if it is
        /// null, for example after Dispose; otherwise its LoadSettings method updates it in place.
        /// </summary>
        private void LoadSlagSettings()
        {
            var deviceService = CommonServiceLocator.ServiceLocator.Current.GetInstance<DeviceService>();
            // A rebuilt detection view model gets its temperature correction from the device
            // service by camera name, not from _temperatureCorrection.
            if (SlagDetectionVM == null)
                SlagDetectionVM = new SlagDetectionViewModel(_slagSettings, deviceService.GetTemperatureCorrection(_camera.Name));
            else
                SlagDetectionVM.LoadSettings(_slagSettings);

            if (SlagTrackingVM == null)
                SlagTrackingVM = new SlagTrackingViewModel(_slagSettings);
            else
                SlagTrackingVM.LoadSettings(_slagSettings);

            if (SlagDisplayVM == null)
                SlagDisplayVM = new SlagDisplaySettingsViewModel(_slagSettings, true);
            else
                SlagDisplayVM.LoadSettings(_slagSettings);

            if (SlagLogSettingsVM == null)
                SlagLogSettingsVM = new SlagLogSettingsSettingsViewModel(_slagSettings);
            else
                SlagLogSettingsVM.LoadSettings(_slagSettings);

            if (SlagRecordingSettingsVM == null)
                SlagRecordingSettingsVM = new SlagRecordingSettingsViewModel(_slagSettings, DeviceName);
            else
                SlagRecordingSettingsVM.LoadSettings(_slagSettings);

            if (SlagOverspillDetectionVM == null)
                SlagOverspillDetectionVM = new SlagOverspillDetectionViewModel(_slagSettings, DeviceName);
            else
                SlagOverspillDetectionVM.LoadSettings(_slagSettings);
        }

        /// <summary>
        /// Shows the save dialog, then either adds a new named preset or overwrites an existing one
        /// with a fresh snapshot. It then reassigns the preset configuration and refreshes
        /// HasExistingSettings.
        /// </summary>
        private void OnSaveSettings()
        {
            try
            {
                var userdefinedSettingsNames = ru.SlagUserDefinedConfiguration.SlagUserDefinedSettingsCollection.Select(x => x.SettingName);
                var openSettingsVM = new SlagSettingsOpenSaveWindowViewModel(Common.Enumerations.SlagSettingsWindowMode.FileSave, userdefinedSettingsNames);
                var res = OpenSaveSettingsWindow.ShowNewDialog(openSettingsVM);
                if (res == true)
                {
                    // The new and existing branches are tested separately, so the dialog's flags
                    // decide which branch runs. If both flags were true, both branches would run.
                    if (openSettingsVM.IsNewSetting)
                    {
                        // Same snapshot sequence as SaveSettings: rebuild from the view models,
                        // then restore the detection area from the loaded settings.
                        var yourSaveSettings = AsSettings();
                        yourSaveSettings.TrackingSettings.DetectionArea = _slagSettings.TrackingSettings.DetectionArea;
                        yourSaveSettings.TrackingSettings.IsDetectionAreaSelected = _slagSettings.TrackingSettings.IsDetectionAreaSelected;

                        // Only adding the preset is guarded here. A failure is logged and shown
                        // inline, and the outer flow continues to the configuration reassignment.
                        try
                        {
                            var newSettings = new SlagUserDefinedSettings(openSettingsVM.NewSettingName, yourSaveSettings);
                            ru.SlagUserDefinedConfiguration.AddSlagUserDefinedSettings(newSettings);
                            IsSettingLoadedOrSaved = true;
                            LoadedOrSavedSettingName = openSettingsVM.NewSettingName + " " + StringResources.Saved_Setting_String;
                        }
                        catch (Exception ex)
                        {
                            IsSettingLoadedOrSaved = false;
                            IsErrorOccured = true;
                            ErrorMessage = StringResources.Error_While_Saving + " " + openSettingsVM.NewSettingName;
                            ErrorLogService.Error(GetType(), "Error while saving settings", ex, "OnSaveSettings");
                        }
                    }

                    if (openSettingsVM.IsExistingSetting)
                    {
                        // The existing preset is found by exact name, and the first match is
                        // updated in place by replacing its SlagSettings object.
                        var updatednewSetting = ru.SlagUserDefinedConfiguration.SlagUserDefinedSettingsCollection.FirstOrDefault(x => x.SettingName == openSettingsVM.ExistingSettingName);
                        if (updatednewSetting != null)
                        {
                            var yourSaveSettings = AsSettings();
                            yourSaveSettings.TrackingSettings.DetectionArea = _slagSettings.TrackingSettings.DetectionArea;
                            yourSaveSettings.TrackingSettings.IsDetectionAreaSelected = _slagSettings.TrackingSettings.IsDetectionAreaSelected;
                            updatednewSetting.SettingName = openSettingsVM.ExistingSettingName;
                            updatednewSetting.SlagSettings = yourSaveSettings;
                            IsSettingLoadedOrSaved = true;
                            LoadedOrSavedSettingName = openSettingsVM.ExistingSettingName + " " + StringResources.Updated_Setting_String;
                        }
                        else
                        {
                            // If no preset has that name, nothing is written and the inline update
                            // error is shown.
                            IsSettingLoadedOrSaved = false;
                            IsErrorOccured = true;
                            ErrorMessage = StringResources.Error_While_Updating + " " + openSettingsVM.ExistingSettingName;
                        }
                        // Overwritten right after the if-block by recounting the collection, so
                        // the final value follows the actual preset count.
                        HasExistingSettings = true;
                    }

                    ru.SlagUserDefinedConfiguration = ru.SlagUserDefinedConfiguration;
                    HasExistingSettings = ru.SlagUserDefinedConfiguration.SlagUserDefinedSettingsCollection.Any();
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while saving settings", ex, "OnSaveSettings");
                var viewModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(viewModel);
            }
        }

        /// <summary>
        /// Opens the preset management dialog and recounts presets once it returns, so
        /// HasExistingSettings reflects the collection as it is after the dialog.
        /// </summary>
        private void OnManageSettings()
        {
            try
            {
                SettingsManagementWindow.ShowNewDialog();
                HasExistingSettings = ru.SlagUserDefinedConfiguration.SlagUserDefinedSettingsCollection.Any();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error editing settings", ex, "OnManageSettings");
                var viewModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(viewModel);
            }
        }

        /// <summary>
        /// Imports settings from a chosen .sdsconfig XML file, replaces _slagSettings with them and
        /// pushes them into the child view models. Errors are logged and shown in a message box
        /// that cannot be closed through a cancel button.
        /// </summary>
        private void OnLoadSlagSettingsFromFile()
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    DefaultExt = ".sdsconfig",
                    Filter = StringResources.SDS_Filter + "(*.sdsconfig)|*.sdsconfig",
                    Title = StringResources.SDSFileSettings_LoadSetting
                };

                var results = openFileDialog.ShowDialog();
                if (results == true)
                {
                    string loadedFile = openFileDialog.FileName;
                    // A missing file is turned into a FileNotFoundException so that it goes
                    // through the same catch path as a parse failure.
                    if (!System.IO.File.Exists(loadedFile))
                    {
                        throw new System.IO.FileNotFoundException(StringResources.SDS_LoadSettingsException, loadedFile);
                    }
                    XDocument settingsFile = XDocument.Load(loadedFile);
                    // The root element is handed to SlagSettings.FromXml. The file's detection
                    // area also becomes the one later saves copy from.
                    _slagSettings = SlagSettings.FromXml(settingsFile.Root);
                    LoadSlagSettings();

                    IsSettingLoadedOrSaved = true;
                    LoadedOrSavedSettingName = StringResources.SlagSetting_Loaded_From_File;
                }
            }
            catch (Exception ex)
            {
                // Only the loaded/saved flag is cleared here. IsErrorOccured and ErrorMessage are
                // left unchanged.
                IsSettingLoadedOrSaved = false;
                ErrorLogService.Error(GetType(), "Error while loading the Slag settings", ex, "OnLoadSlagSettingsFromFile");
                var messageBox = new RadMessageBox
                {
                    CanClose = false,
                    CancelButtonVisibility = Visibility.Collapsed,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                messageBox.DisplayDialog(StringResources.SlagSettings_ImportSlagSettingsFile);
            }
        }

        /// <summary>
        /// Exports a fresh snapshot of the current edits as XML to a chosen file. The file name
        /// defaults to SDSSettings and the extension to .sdsconfig.
        /// </summary>
        private void OnSaveSlagSettingsToFile()
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    DefaultExt = ".sdsconfig",
                    FileName = "SDSSettings",
                    Filter = StringResources.SDS_Filter + "(*.sdsconfig)|*.sdsconfig",
                    Title = StringResources.SDSFileSettings_SaveHeader
                };

                var results = saveFileDialog.ShowDialog();
                if (results == true)
                {
                    // Same snapshot sequence as SaveSettings, which also writes the tap tags
                    // through AsSettings.
                    SlagSettings yourSlagSetting = AsSettings();
                    yourSlagSetting.TrackingSettings.DetectionArea = _slagSettings.TrackingSettings.DetectionArea;
                    yourSlagSetting.TrackingSettings.IsDetectionAreaSelected = _slagSettings.TrackingSettings.IsDetectionAreaSelected;

                    var saveToFile = saveFileDialog.FileName;
                    // The snapshot's XML element becomes the document root, which is the form
                    // OnLoadSlagSettingsFromFile reads back through FromXml.
                    XDocument newSettings = new XDocument(yourSlagSetting.AsXml());
                    newSettings.Save(saveToFile);
                    IsSettingLoadedOrSaved = true;
                    LoadedOrSavedSettingName = StringResources.SlagSetting_Saved_To_File;
                }
            }
            catch (Exception ex)
            {
                IsSettingLoadedOrSaved = false;
                ErrorLogService.Error(GetType(), "Error while saving the Slag settings", ex, "OnSaveSlagSettingsToFile");
                var viewModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(viewModel);
            }
        }

        /// <summary>
        /// The window closes with true only after validation passes and the save runs. On failure
        /// it stays open with ErrorMessage set.
        /// </summary>
        private void SaveAndExit()
        {
            if (Validate())
            {
                SaveSettings();
                OnCloseRequest(true);
            }
        }

        /// <summary>
        /// Same as SaveAndExit but keeps the window open.
        /// </summary>
        private void Save()
        {
            if (Validate())
            {
                SaveSettings();
            }
        }

        /// <summary>
        /// Closes with false without saving. Tags already written by earlier preset or file saves
        /// stay as they are.
        /// </summary>
        private void CancelAndExit()
        {
            OnCloseRequest(false);
        }

        /// <summary>
        /// Checks the rules in a fixed order and stops at the first one that fails, so ErrorMessage
        /// holds one message at a time. Returns true only when every rule passes.
        /// </summary>
        private bool Validate()
        {
            // Cleared first so that a message from an earlier attempt does not remain after a
            // successful check.
            ErrorMessage = String.Empty;
            // && binds before ||, so this block runs when tap detection is on and either auto tap
            // is off or the end condition is External. For example, auto tap on with a Trigger end
            // skips the block, while auto tap off with a Trigger end enters it.
            if (!(_slagDetectionVM.IsTapDetectionOff || _slagDetectionVM.IsAutoTap && _slagDetectionVM.TapEndCondition != TapEndConditions.External))
            {
                // Any entry into this block first requires the TapStatus tag to be bound to an IO
                // pair.
                if (!_ioServer.CheckIfTagIsBindedToIOPair(_isTapDetectionActiveFromExternalTag))
                {
                    ErrorMessage = StringResources.SlagSettings_IO_DataPair_Error_Message;
                    return false;
                }
                // With a bound tag, auto tap combined with an External end is rejected, because
                // the tap must then also start externally.
                if (_slagDetectionVM.IsAutoTap)
                {
                    ErrorMessage = StringResources.SlagSettings_TapStartsFromExternal_Error_Message;
                    return false;
                }
                // With auto tap off, the end must also be External. The only combination that
                // passes the block is a manual start with an External end.
                if (_slagDetectionVM.TapEndCondition != TapEndConditions.External)
                {
                    ErrorMessage = StringResources.SlagSettings_TapEndsFromExternal_Error_Message;
                    return false;
                }
            }

            // A Trigger end needs a non-empty trigger name that matches a configured trigger
            // exactly.
            if (_slagDetectionVM.TapEndCondition == TapEndConditions.Trigger && (String.IsNullOrEmpty(_slagDetectionVM.TriggerName) || !IsTriggerExist()))
            {
                ErrorMessage = StringResources.SlagSettings_Trigger_Error_Message;
                return false;
            }
            // A recording path is required in both live and playback mode.
            if (String.IsNullOrEmpty(SlagRecordingSettingsVM.RecordingPath))
            {
                ErrorMessage = StringResources.EnterValidStorageLocation;
                return false;
            }

            // CSV logging needs at least one selected tag, and this rule applies only in live
            // mode.
            if (_isLiveMode && SlagLogSettingsVM.IsLogToCSV && SlagLogSettingsVM.SelectDataTagVM.CheckedTags.Count == 0)
            {
                ErrorMessage = StringResources.SlagSettings_Reporting_Error_Message;
                return false;
            }

            // A custom log folder must be given and writable whenever the log is not kept next to
            // the recording.
            if (!SlagLogSettingsVM.IsUseSameFolderAsErfx)
            {
                if (string.IsNullOrEmpty(SlagLogSettingsVM.CustomLogFileLocation))
                {
                    ErrorMessage = StringResources.EnterValidStorageLocation;
                    return false;
                }
                if (!Helper.HasWriteAccessToFolder(SlagLogSettingsVM.CustomLogFileLocation))
                {
                    ErrorMessage = StringResources.ErrorCannotWriteToFolder;
                    return false;
                }
            }
            // In live mode the tap number comes from exactly one source. Auto increment is
            // rejected if the TapNumber tag is bound to IO, and manual numbering is rejected if it
            // is not bound.
            if (IsLiveMode && SlagRecordingSettingsVM.IsTapNumberAutoIncrement && _ioServer.CheckIfTagIsBindedToIOPair(_tapNumberTagId))
            {
                ErrorMessage = StringResources.SlagSettings_Tap_Number_Auto_Increament_Error;
                return false;
            }
            if (IsLiveMode && !SlagRecordingSettingsVM.IsTapNumberAutoIncrement && !_ioServer.CheckIfTagIsBindedToIOPair(_tapNumberTagId))
            {
                ErrorMessage = StringResources.SlagSettings_IO_DataPair_Error_Message_Tap_Number;
                return false;
            }
            // The region checks apply only when overspill detection is enabled. Both names must be
            // non-blank and different.
            if (SlagOverspillDetectionVM.IsOverspillEnabled)
            {
                if (string.IsNullOrWhiteSpace(SlagOverspillDetectionVM.EvaluationRoi))
                {
                    ErrorMessage = StringResources.SlagSettings_Overspill_EvaluationROI_Validation;
                    return false;
                }
                if (string.IsNullOrWhiteSpace(SlagOverspillDetectionVM.OverspillRoi))
                {
                    ErrorMessage = StringResources.SlagSettings_Overspill_OverspillROI_Validation;
                    return false;
                }
                // The comparison is ordinal and case-sensitive, so names that differ only by case
                // pass this check.
                if (string.Equals(SlagOverspillDetectionVM.EvaluationRoi, SlagOverspillDetectionVM.OverspillRoi))
                {
                    ErrorMessage = StringResources.SlagSettings_Overspill_SameROI_Validation;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies current tag values into the child view models. Tags missing from the store are
        /// skipped and keep the values loaded from settings.
        /// </summary>
        private void ReadSettingsTags()
        {

            if (_tagStore.GetTag(_tapNumberTagId) != null)
                SlagRecordingSettingsVM.DefaultTapNumber = _tagStore.ReadTagValue<int>(_tapNumberTagId);
            // The stored value is read as a double and truncated to int, so 1600.7 becomes 1600.
            if (_tagStore.GetTag(_tapTemperatureInputTagId) != null)
                SlagDetectionVM.TapTemperatureInput = (int)_tagStore.ReadTagValue<double>(_tapTemperatureInputTagId);
            // If the temperature is not fed from IO and is still 0, it falls back to 1600.
            if (_ioServer.CheckIfTagIsBindedToIOPair(_tapTemperatureInputTagId) == false && SlagDetectionVM.TapTemperatureInput == 0)
                SlagDetectionVM.TapTemperatureInput = 1600;
            if (_tagStore.GetTag(_userDataTagId1) != null)
                SlagDisplayVM.UserDataTag1 = _tagStore.ReadTagValue<double>(_userDataTagId1);
            if (_tagStore.GetTag(_userDataTagId2) != null)
                SlagDisplayVM.UserDataTag2 = _tagStore.ReadTagValue<double>(_userDataTagId2);
            if (_tagStore.GetTag(_userDataTagId3) != null)
                SlagDisplayVM.UserDataTag3 = _tagStore.ReadTagValue<double>(_userDataTagId3);
            if (_tagStore.GetTag(_userDataTagId4) != null)
                SlagDisplayVM.UserDataTag4 = _tagStore.ReadTagValue<double>(_userDataTagId4);
            if (_tagStore.GetTag(_userDataTagId5) != null)
                SlagDisplayVM.UserDataTag5 = _tagStore.ReadTagValue<double>(_userDataTagId5);
        }

        /// <summary>
        /// Writes the tap values edited in the window back to their tags. AsSettings calls this, so
        /// every snapshot does it.
        /// </summary>
        private void UpdateSettingsTags()
        {

            // The tap number tag is written only when the recording view model asks for a default
            // tap number to be set.
            if (SlagRecordingSettingsVM.IsSetDefaultTapNumber)
                _tagStore.UpdateTag(_tapNumberTagId, SlagRecordingSettingsVM.DefaultTapNumber);

            // The temperature is always written, as a TimedDouble built from the integer input.
            _tagStore.UpdateTag(_tapTemperatureInputTagId, new TimedDouble(SlagDetectionVM.TapTemperatureInput));

        }

        /// <summary>
        /// Finds the first configured device whose sub-type is one of four listed values, stores it
        /// in _camera and returns its temperature correction. Other callers depend on this method
        /// having set _camera.
        /// </summary>
        private TemperatureCorrection GetTemperatureCorrection()
        {
            var deviceService = CommonServiceLocator.ServiceLocator.Current.GetInstance<DeviceService>();
            var deviceToConnect = ru.DeviceSettings.Devices.Where(x => x.DeviceSubType == "FTIEA" || x.DeviceSubType == "SDS640" || x.DeviceSubType == "MWIRSDS" || x.DeviceSubType == "CameraSimulator");
            var deviceName = deviceToConnect?.FirstOrDefault()?.DeviceName;
            var device = deviceService.GetDevice(deviceName);
            _camera = device as CameraBase;
            return deviceService.GetTemperatureCorrection(_camera.Name);
        }

        /// <summary>
        /// True when any configured trigger's name exactly equals the selected trigger name.
        /// </summary>
        private bool IsTriggerExist()
        {
            bool res = false;
            if (ru.TriggerConfiguration.Triggers.FirstOrDefault(item => item.Name == _slagDetectionVM.TriggerName) != null)
                res = true;
            return res;
        }
    }
}

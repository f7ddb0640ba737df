/*
 * Edits one log definition of type Continuous, Triggered or Alarmed and turns it into a
 * LogSettings object. The first constructor sets the header, file formats, default storage, the
 * trigger list for triggered logs and the tag list. The second constructor runs the first, then
 * overwrites those values from saved settings. ValidateSettings runs the checks in order, shows
 * the first failure through ErrorMessage and, on success, builds LogStorageConfiguration.
 * AsSettings reads that configuration, so for a new instance it must follow a successful
 * ValidateSettings call.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Processors;
using DalneTec.UI.Wpf.Resources;
using Ookii.Dialogs.Wpf;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class LogSettingsViewModel : MessageViewModel
    {
        private const string Format_CSV = "CSV";
        private const string Format_XML = "XML";

        private string _deviceName;
        private List<string> _availableTriggers;
        /// <summary>
        /// Defaults to one second, so a new log passes the zero-frequency check in ValidateFields
        /// until the user clears it.
        /// </summary>
        private TimeSpan _timeSpanFrequency = new TimeSpan(0, 0, 1);
        private string _triggerName;
        private LogType _logType;
        private TimeSpan _continuousStartTime;
        private TimeSpan _continuousStopTime;
        private string _errorMessage;
        private LogStorageType _logStorageSelected;
        /// <summary>
        /// Kept equal to the first entry that LoadFileFormats adds.
        /// </summary>
        private string _selectedFileFormat = Format_CSV;
        /// <summary>
        /// Starts true, so a new alarmed log records alarms only until the user picks alarm and
        /// warning logging.
        /// </summary>
        private bool _isAlarmLoggingOnly = true;
        private LogStorageConfiguration _logStorageConfig;
        private List<string> _tagList;
        private string _header;
        private bool _isIncludeTagValueInFileName;
        private string _selectedTagName;

        public bool ShowDatabase
        {
            get
            {
                return ShowDatabaseRadioButton();
            }
        }

        /// <summary>
        /// The database option shows only when database use is switched on in the data management
        /// settings and the product code is not FSD. Both the ShowDatabase binding and the
        /// constructor's default storage choice use this.
        /// </summary>
        bool ShowDatabaseRadioButton()
        {
            if (!ru.DataManagementSettings.UseDatabase)
            {
                return false;
            }
            if (ru.ProductCode == Common.Licensing.ProductCode.FSD)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Order matters here. File formats are loaded first so CSV is already selected. The
        /// default storage is the database only where its option shows. Triggers are loaded only
        /// for triggered logs, so AvailableTriggers stays null for the other types.
        /// </summary>
        public LogSettingsViewModel(LogType logType)
        {
            _logType = logType;
            // Continuous and any value the switch does not list get the continuous header.
            switch (_logType)
            {
                case LogType.Triggered:
                    _header = StringResources.TriggerLoggingConfiguration;
                    break;
                case LogType.Alarmed:
                    _header = StringResources.AlarmLoggingConfiguration;
                    break;
                case LogType.Continuous:
                default:
                    _header = StringResources.ContinuousLoggingConfiguration;
                    break;
            }

            BrowseStorageLocationCommand = new DelegateCommand(StorageLocationBrowser);

            SelectDataTagVM = new SelectDataTagControlViewModel(true, true);

            // FileFormats is a get-only property with no initializer, so it must be created here
            // before LoadFileFormats adds to it.
            FileFormats = new List<string>();
            LoadFileFormats();
            // A new log defaults to database storage only where that option is visible, so the
            // user never starts on a hidden choice.
            if (ShowDatabaseRadioButton())
            {
                LogStorageSelected = LogStorageType.DatabaseStorage;
            }
            else
            {
                LogStorageSelected = LogStorageType.FileStorage;
            }
            if (logType == LogType.Triggered)
            {
                LoadTriggers();
            }

            // The list is assigned to the field directly and handed to
            // ProcessHelper.GetListOfTags, so no TagList change notification is raised here.
            _tagList = new List<string>();
            ProcessHelper.GetListOfTags(_tagList);
        }

        /// <summary>
        /// Chaining to the log-type constructor first sets the header, defaults and triggers. The
        /// saved values below then replace them, including the storage choice picked by
        /// ShowDatabaseRadioButton.
        /// </summary>
        public LogSettingsViewModel(Common.Settings.LogSettings settings) : this(settings.LogMode)
        {
            DeviceName = settings.DeviceName;
            ContinuousStartTime = settings.ContinuousStartTime;
            ContinuousStopTime = settings.ContinuousStopTime;
            TimeSpanFrequency = settings.TimeSpanFrequency;
            TriggerName = settings.TriggerName;
            LogStorageConfiguration = settings.LogStorageConfiguration;
            // settings.LogStorageConfiguration is read without a null check here and below, so
            // saved settings must carry a storage configuration.
            LogStorageSelected = settings.LogStorageConfiguration.LogStorage;
            IsAlarmLoggingOnly = settings.IsAlarmLoggingOnly;
            IsIncludeTagValueInFileName = settings.IsIncludeTagValueInFileName;
            SelectedTagName = settings.TagNameForFileName;

            // File format and path are copied only for file storage. For database storage the
            // format stays CSV and FileStorageLocation stays null.
            if (settings.LogStorageConfiguration.LogStorage == LogStorageType.FileStorage)
            {
                SelectedFileFormat = settings.LogStorageConfiguration.FileType;
                FileStorageLocation = settings.LogStorageConfiguration.FilePath;
            }
            // Restores the saved tag selection in the child view model, which TagsToLog then reads
            // back.
            SelectDataTagVM.SetCheckedTags(settings.TagIDs);
        }

        public string Header
        {
            get
            {
                return _header;
            }
        }

        public LogStorageConfiguration LogStorageConfiguration
        {
            get
            {
                return _logStorageConfig;
            }
            set
            {
                _logStorageConfig = value;
                RaisePropertyChanged(nameof(LogStorageConfiguration));
            }
        }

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
            }
        }

        public string TriggerName
        {
            get
            {
                return _triggerName;
            }
            set
            {
                _triggerName = value;
                RaisePropertyChanged(nameof(TriggerName));
            }
        }

        public string SelectedFileFormat
        {
            get
            {
                return _selectedFileFormat;
            }
            set
            {
                _selectedFileFormat = value;
                RaisePropertyChanged(nameof(SelectedFileFormat));
            }
        }

        public LogStorageType LogStorageSelected
        {
            get
            {
                return _logStorageSelected;
            }
            set
            {
                _logStorageSelected = value;
                RaisePropertyChanged(nameof(LogStorageSelected));
            }
        }

        public List<string> AvailableTriggers
        {
            get
            {
                return _availableTriggers;
            }
            set
            {
                _availableTriggers = value;
                RaisePropertyChanged(nameof(AvailableTriggers));
            }
        }

        public TimeSpan ContinuousStartTime
        {
            get
            {
                return _continuousStartTime;
            }
            set
            {
                _continuousStartTime = value;
                RaisePropertyChanged(nameof(ContinuousStartTime));
            }
        }

        public TimeSpan ContinuousStopTime
        {
            get
            {
                return _continuousStopTime;
            }
            set
            {
                _continuousStopTime = value;
                RaisePropertyChanged(nameof(ContinuousStopTime));
            }
        }

        public TimeSpan TimeSpanFrequency
        {
            get
            {
                return _timeSpanFrequency;
            }
            set
            {
                _timeSpanFrequency = value;
                RaisePropertyChanged(nameof(TimeSpanFrequency));
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        public bool IsAlarmLoggingOnly
        {
            get
            {
                return _isAlarmLoggingOnly;
            }
            set
            {
                _isAlarmLoggingOnly = value;
                RaisePropertyChanged(nameof(IsAlarmLoggingOnly));
                // IsAlarmAndWarningLogging is derived from this field, so both bindings must be
                // told about the change.
                RaisePropertyChanged(nameof(IsAlarmAndWarningLogging));
            }
        }

        /// <summary>
        /// Always the inverse of IsAlarmLoggingOnly and has no setter. Changing it means setting
        /// IsAlarmLoggingOnly.
        /// </summary>
        public bool IsAlarmAndWarningLogging
        {
            get
            {
                return !_isAlarmLoggingOnly;
            }
        }

        /// <summary>
        /// Reads the checked tags from SelectDataTagVM on each access. This class keeps no tag list
        /// of its own.
        /// </summary>
        public List<TagId> TagsToLog
        {
            get
            {
                return SelectDataTagVM.CheckedTags;
            }
        }

        public bool IsIncludeTagValueInFileName
        {
            get
            {
                return _isIncludeTagValueInFileName;
            }
            set
            {
                _isIncludeTagValueInFileName = value;
                RaisePropertyChanged(nameof(IsIncludeTagValueInFileName));
            }
        }

        public List<string> TagList
        {
            get
            {
                return _tagList;
            }
            set
            {
                _tagList = value;
                RaisePropertyChanged(nameof(TagList));
            }
        }

        public string SelectedTagName
        {
            get
            {
                return _selectedTagName;
            }
            set
            {
                _selectedTagName = value;
                RaisePropertyChanged(nameof(SelectedTagName));
            }
        }

        public bool ShowTriggerSettings
        {
            get
            {
                return _logType == LogType.Triggered;
            }
        }

        public bool ShowContinuousSettings
        {
            get
            {
                return _logType == LogType.Continuous;
            }
        }

        public bool ShowDataSources
        {
            get
            {
                // Alarmed logs show neither data sources nor file formats, and ValidateFields
                // skips the tag check for them.
                return (_logType == LogType.Continuous || _logType == LogType.Triggered);
            }
        }

        public bool ShowFileFormats
        {
            get
            {
                return (_logType == LogType.Continuous || _logType == LogType.Triggered);
            }
        }

        public bool ShowAlarmSettings
        {
            get
            {
                return _logType == LogType.Alarmed;
            }
        }

        /// <summary>
        /// Auto-property without change notification. StorageLocationBrowser raises PropertyChanged
        /// itself after assigning it.
        /// </summary>
        public string FileStorageLocation
        {
            get; set;
        }

        public List<string> FileFormats
        {
            get;
        }

        public ICommand BrowseStorageLocationCommand { get; private set; }

        public IDialogService ExceptionWindowDialog { get; set; }

        public SelectDataTagControlViewModel SelectDataTagVM
        {
            get;
        }

        /// <summary>
        /// ValidateFields returns true when a check fails, so this inverts it: true means every
        /// check passed and LogStorageConfiguration was rebuilt.
        /// </summary>
        public bool ValidateSettings()
        {
            if (ValidateFields())
            {
                return false;
            }
            return true;
        }

        private void LoadFileFormats()
        {
            FileFormats.Add(Format_CSV);
            FileFormats.Add(Format_XML);
            SelectedFileFormat = Format_CSV;
        }

        /// <summary>
        /// A triggered log with no trigger configuration gets an empty list and a null TriggerName,
        /// which ValidateFields then rejects. With triggers "A" and "B", TriggerName becomes "A".
        /// </summary>
        private void LoadTriggers()
        {
            TriggerConfiguration triggers = ServiceLocator.Current.GetInstance<SettingsBase>().TriggerConfiguration;

            AvailableTriggers = new List<string>();
            if (triggers != null)
            {
                AvailableTriggers.AddRange(triggers.Triggers.Select(y => y.Name));
                TriggerName = AvailableTriggers.FirstOrDefault();
            }
        }

        /// <summary>
        /// Opens a folder picker that starts at the current location when one is set. The location
        /// changes only when the user confirms. ExceptionWindowDialog must be assigned by the
        /// owner, because the catch block uses it.
        /// </summary>
        private void StorageLocationBrowser()
        {
            try
            {
                VistaFolderBrowserDialog fileDialog = new VistaFolderBrowserDialog();

                // use current file storage location
                if (!string.IsNullOrWhiteSpace(FileStorageLocation))
                {
                    fileDialog.SelectedPath = FileStorageLocation;
                }

                // ShowDialog returns a nullable bool, so false and null both count as cancel and
                // keep the old location.
                if (fileDialog.ShowDialog() == true)
                {
                    FileStorageLocation = fileDialog.SelectedPath.ToString();
                    RaisePropertyChanged(nameof(FileStorageLocation));
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Fatal(GetType(), "Error while selecting file path for logfile", ex, nameof(StorageLocationBrowser));
                ExceptionWindowViewModel vm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(vm);
            }
        }

        /// <summary>
        /// Returns true on the first failing check after setting ErrorMessage. ErrorMessage is not
        /// cleared on success. Example: an alarmed log with file storage and an empty path skips
        /// the tag and trigger checks, passes the default one-second frequency and stops at the
        /// storage-location message.
        /// </summary>
        private bool ValidateFields()
        {
            if (_logType != LogType.Alarmed && TagsToLog.Count == 0)
            {
                ErrorMessage = StringResources.TagSelection_Title;
                return true;
            }
            if ((_logType == LogType.Triggered) && String.IsNullOrEmpty(TriggerName))
            {
                ErrorMessage = StringResources.VideoRecordingSettings_SelectATrigger;
                return true;
            }
            // Only a frequency of exactly zero is rejected.
            if (TimeSpanFrequency.TotalMilliseconds == 0)
            {
                ErrorMessage = StringResources.EnterValidFrequency;
                return true;
            }
            if (LogStorageSelected == LogStorageType.FileStorage)
            {
                if (string.IsNullOrEmpty(FileStorageLocation))
                {
                    ErrorMessage = StringResources.EnterValidStorageLocation;
                    return true;
                }
                if (string.IsNullOrEmpty(SelectedFileFormat))
                {
                    ErrorMessage = StringResources.EnterStorageType;
                    return true;
                }
                // The folder write test runs only after the path is known to be non-empty, so it
                // never receives a null or empty path.
                if (!Helper.HasWriteAccessToFolder(FileStorageLocation))
                {
                    ErrorMessage = StringResources.ErrorCannotWriteToFolder;
                    return true;
                }

                // The tag for the file name is required only for file storage with that option on.
                // A database log skips this check.
                if (IsIncludeTagValueInFileName && SelectedTagName == null)
                {
                    ErrorMessage = StringResources.InvalidBindingSelectATag;
                    return true;
                }
            }
            // Built only after every check passes. For database storage the path and format are
            // passed as they are, which may be null and CSV.
            LogStorageConfiguration = new LogStorageConfiguration(LogStorageSelected, FileStorageLocation, SelectedFileFormat);
            return false;
        }

        /// <summary>
        /// Picks the factory that matches the log type. Alarmed settings leave out the device name,
        /// times and tags. Any type not listed falls back to continuous settings, matching the
        /// constructor's header choice.
        /// </summary>
        public LogSettings AsSettings()
        {
            switch (_logType)
            {
                case LogType.Continuous:
                    return LogSettings.CreateContinuousLogSettings(DeviceName, ContinuousStartTime,
                        ContinuousStopTime, TimeSpanFrequency, TagsToLog, LogStorageConfiguration, IsIncludeTagValueInFileName,
                        SelectedTagName);

                case LogType.Triggered:
                    return LogSettings.CreateTriggeredLogSettings(DeviceName,
                        TriggerName, TimeSpanFrequency, TagsToLog, LogStorageConfiguration, IsIncludeTagValueInFileName,
                        SelectedTagName);

                case LogType.Alarmed:
                    return LogSettings.CreateAlarmedLogSettings(TimeSpanFrequency,
                        IsAlarmLoggingOnly, LogStorageConfiguration, IsIncludeTagValueInFileName,
                        SelectedTagName);
                default:
                    return LogSettings.CreateContinuousLogSettings(DeviceName, ContinuousStartTime,
                        ContinuousStopTime, TimeSpanFrequency, TagsToLog, LogStorageConfiguration, IsIncludeTagValueInFileName,
                        SelectedTagName);

            }
        }
    }
}

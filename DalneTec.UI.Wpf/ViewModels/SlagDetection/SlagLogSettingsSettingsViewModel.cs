/*
 * Backs the editor for slag logging options: whether to log to CSV, the log folder, the logged
 * data tags and the log interval. The constructor first fills the interval choices and fetches the
 * shared settings whose recording path the folder option copies. It then loads the given slag
 * settings, so that order matters. The browse command lets the user pick a custom folder, and
 * picking one turns off the same-folder option.
 */
using System;
using System.Collections.Generic;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings.SlagDetection;
using DalneTec.UI.Wpf.Resources;
using Ookii.Dialogs.Wpf;
using Prism.Commands;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels.SlagDetection
{
    public class SlagLogSettingsSettingsViewModel : BindableBase
    {
        private bool _isLogToCSV;
        private SettingsBase _settings;
        private bool _isUseSameFolderAsErfx;
        private string _customLogFileLocation;
        private string _errorMessage;
        private LogIntervalType _selectedLogInterval;

        public SlagLogSettingsSettingsViewModel(SlagSettings settings)
        {
            InitializeLogIntervalComboBox();
            // Must be fetched before LoadSettings, because setting IsUseSameFolderAsErfx to true
            // reads the recording path from it.
            _settings = CommonServiceLocator.ServiceLocator.Current.GetInstance<SettingsBase>();
            
            SelectDataTagVM = new SelectDataTagControlViewModel(true, false);
            // Tags from the named source are left out of the choices.
            SelectDataTagVM.TagsFromSourceExcept("SDSPlayer-SDS");
            LoadSettings(settings);
            SaveLocationCommand = new DelegateCommand(StorageLocationBrowser);
        }

        public DelegateCommand SaveLocationCommand { get; }

        public bool IsLogToCSV
        {
            get
            {
                return _isLogToCSV;
            }
            set
            {
                _isLogToCSV = value;
                RaisePropertyChanged(nameof(IsLogToCSV));
            }
        }

        public bool IsUseSameFolderAsErfx
        {
            get { return _isUseSameFolderAsErfx; }
            set
            {
                _isUseSameFolderAsErfx = value;
                // Turning the option on copies the recording path into the custom location;
                // turning it off leaves the location as it is.
                if (value)
                {
                    CustomLogFileLocation = _settings.DataManagementSettings.RecordingPath;
                }
                RaisePropertyChanged(nameof(IsUseSameFolderAsErfx));
            }
        }

        public string CustomLogFileLocation
        {
            get { return _customLogFileLocation; }
            set
            {
                _customLogFileLocation = value;
                RaisePropertyChanged(nameof(CustomLogFileLocation));
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(nameof(ErrorMessage));
            }

        }

        public LogIntervalType SelectedLogInterval
        {
            get { return _selectedLogInterval; }
            set
            {
                _selectedLogInterval = value;
                RaisePropertyChanged(nameof(SelectedLogInterval));
            }
        }

        public SelectDataTagControlViewModel SelectDataTagVM { get; }

        /// <summary>
        /// Pairs each interval value with its display text for the combo box; filled once, in the
        /// constructor.
        /// </summary>
        public List<Tuple<LogIntervalType, string>> AvailableLogIntervals { get; private set; }

        public void LoadSettings(SlagSettings slagSettings)
        {
            SlagLogSettings settings = slagSettings.LogSettings;
            // With no log settings, every property keeps its current value.
            if (slagSettings.LogSettings != null)
            {
                IsLogToCSV = settings.IsLogToCSV;
                // Set before CustomLogFileLocation, so the stored location overwrites the
                // recording path that this setter copies in when the flag is true.
                IsUseSameFolderAsErfx = settings.IsUseSameFolderAsErfx;
                CustomLogFileLocation = settings.CustomLogFileLocation;
                SelectDataTagVM.SetCheckedTags(settings.SelectedTagIds);
                SelectedLogInterval = settings.SelectedLogInterval;
                RaisePropertyChanged(nameof(SelectDataTagVM));
            }
        }

        private void InitializeLogIntervalComboBox()
        {
            AvailableLogIntervals = new List<Tuple<LogIntervalType, string>>
            {
                new Tuple<LogIntervalType, string>(LogIntervalType.Hourly,
                    StringResources.SlagSettings_LogInterval_Hourly),
                new Tuple<LogIntervalType, string>(LogIntervalType.Daily,
                    StringResources.SlagSettings_LogInterval_Daily),
                new Tuple<LogIntervalType, string>(LogIntervalType.Weekly,
                    StringResources.SlagSettings_LogInterval_Weekly),
                new Tuple<LogIntervalType, string>(LogIntervalType.Monthly,
                    StringResources.SlagSettings_LogInterval_Monthly),
            };

        }
        private void StorageLocationBrowser()
        {
            try
            {
                VistaFolderBrowserDialog vistaFolderBrowserDialog = new VistaFolderBrowserDialog();
                // A blank location leaves the dialog's starting folder unchanged.
                if (!String.IsNullOrWhiteSpace(CustomLogFileLocation))
                {
                    vistaFolderBrowserDialog.SelectedPath = CustomLogFileLocation;
                }

                // ShowDialog returns a nullable result, and a null result counts as cancelled.
                if (vistaFolderBrowserDialog.ShowDialog().GetValueOrDefault())
                {
                    // Choosing a folder turns off the same-folder option so that the flag matches
                    // the custom path.
                    IsUseSameFolderAsErfx = false;
                    // Surrounding whitespace is trimmed from the chosen path.
                    CustomLogFileLocation = vistaFolderBrowserDialog.SelectedPath.ToString().Trim();
                    RaisePropertyChanged(nameof(CustomLogFileLocation));
                }
            }
            catch (Exception ex)
            {
                // Any failure while browsing shows a file path error message and is logged rather
                // than passed to the caller.
                ErrorMessage = StringResources.Error_FilePath;
                ErrorLogService.Fatal(GetType(), "Error while selecting file path", ex, nameof(StorageLocationBrowser));
                new ExceptionWindowViewModel(ex);
            }
        }
    }
}

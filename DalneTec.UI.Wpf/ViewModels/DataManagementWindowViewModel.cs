using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Processors.Recording;
using DalneTec.UI.Wpf.Resources;
using Ookii.Dialogs.Wpf;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// View model for Data Management Window
    /// </summary>
    public class DataManagementWindowViewModel : MessageViewModel
    {
        #region Fields
        
        protected DataManagementSettings _dataManagementSettings;
        private VideoRecordingService _videoRecordingService;
        private bool _isDirectoryExist;
        private bool _hasWriteAccess;
        private bool _isSpaceAvailable;
        private string _driveName;
        private bool _isVideoStorageSupported;
        private bool _isVideoArchiveSupported;

        // Database
        private string _errorMsg;
        private bool _useDatabase;
        private string _serverName;
        private bool _isSQLAuthentication;
        private string _userName;
        private string _password;
        
        // Video Recording
        private string _recordingPath;
        /// <summary>
        /// Starts true because Busy is true when the window is idle and ready, and false while a
        /// connection test runs.
        /// </summary>
        private bool _busy = true;

        // Archive
        private bool _isDeleteLoggedDataEnabled;
        private DateInterval _deleteLoggedDataInterval;
        private bool _isArchiveLoggedDataEnabled;
        private DateInterval _archiveLoggedDataInterval;
        private string _archiveLoggedDataPath;
        private bool _isDeleteVideoDataEnabled;
        private DateInterval _deleteVideoDataInterval;
        private bool _isArchiveVideoDataEnabled;
        private DateInterval _archiveVideoDataInterval;
        private string _archiveVideoDataPath;

        // Window
        private bool? _close;
        private bool _isShowLoggedData = true;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DataManagementWindowViewModel"/> class
        /// </summary>
        public DataManagementWindowViewModel()
        {
            // Works on the shared settings object; edits are written into it only in
            // UpdateSettings.
            _dataManagementSettings = ru.DataManagementSettings;
            _videoRecordingService = ServiceLocator.Current.GetInstance<VideoRecordingService>();

            CloseCommand = new Prism.Commands.DelegateCommand(CloseWindow);
            SaveAndExitCommand = new Prism.Commands.DelegateCommand(SaveAndExit);
            BrowseLoggedDataCommand = new Prism.Commands.DelegateCommand(BrowseLoggedDataPath);
            BrowseVideoDataCommand = new Prism.Commands.DelegateCommand(BrowseVideoDataPath);
            BrowseRecordingCommand = new Prism.Commands.DelegateCommand(BrowseRecordingSettings);
            VerifyCommand = new Prism.Commands.DelegateCommand(Verify);

            // Close is false while the window is open and is set to true to ask the view to close
            // it.
            Close = false;
            ReadSettings();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the close command
        /// </summary>
        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// Gets the browse data path for logged data command
        /// </summary>
        public ICommand BrowseLoggedDataCommand { get; private set; }

        /// <summary>
        /// Gets the browse data command
        /// </summary>
        public ICommand BrowseVideoDataCommand { get; private set; }

        /// <summary>
        /// Gets the verify command
        /// </summary>
        public ICommand VerifyCommand { get; private set; }

        /// <summary>
        /// Gets the save and exit command
        /// </summary>
        public ICommand SaveAndExitCommand { get; private set; }

        /// <summary>
        /// Gets the browse recording command
        /// </summary>
        public ICommand BrowseRecordingCommand { get; private set; }

        /// <summary>
        /// Gets the value indicating if SQL Server Database is supported or not.
        /// </summary>
        public bool IsSQLServerSupported { get; private set; }

        /// <summary>
        /// Gets or sets the value indicating if video storage is supported
        /// </summary>
        public bool IsVideoStorageSupported
        {
            get => _isVideoStorageSupported;
            set
            {
                _isVideoStorageSupported = value;
                RaisePropertyChanged(nameof(IsVideoStorageSupported));
            }
        }

        /// <summary>
        /// Gets or sets the value indicating if video archive is supported
        /// </summary>
        public bool IsVideoArchiveSupported
        {
            get => _isVideoArchiveSupported;
            set
            {
                _isVideoArchiveSupported = value;
                RaisePropertyChanged(nameof(IsVideoArchiveSupported));
            }
        }

        /// <summary>
        /// Gets or sets the error message
        /// </summary>
        public string ErrorMsg
        {
            get { return _errorMsg; }
            set
            {
                _errorMsg = value;
                RaisePropertyChanged(nameof(ErrorMsg));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if SQL Server Database is used for storage
        /// </summary>
        public bool UseDatabase
        {
            get { return _useDatabase; }
            set
            {
                _useDatabase = value;
                if (!_useDatabase)
                {
                    // Turning the database off shows a warning straight away, and turning it back
                    // on clears it.
                    ErrorMsg = StringResources.DataManagement_UseDatabase_WarningMsg;
                }
                else
                {
                    ErrorMsg = string.Empty;
                }
                RaisePropertyChanged(nameof(UseDatabase));
            }
        }

        /// <summary>
        /// Gets or sets the database server name
        /// </summary>
        public string ServerName
        {
            get { return _serverName; }
            set
            {
                _serverName = value;
                RaisePropertyChanged(nameof(ServerName));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if SQL Authentication is selected
        /// </summary>
        public bool IsSQLAuthentication
        {
            get { return _isSQLAuthentication; }
            set
            {
                _isSQLAuthentication = value;
                RaisePropertyChanged(nameof(IsSQLAuthentication));
            }
        }

        /// <summary>
        /// Gets or sets the database username
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                RaisePropertyChanged(nameof(UserName));
            }
        }

        /// <summary>
        /// Gets or sets the database password
        /// </summary>
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        /// <summary>
        /// Gets or sets the recording path
        /// </summary>
        public string RecordingPath
        {
            get { return _recordingPath; }
            set
            {
                _recordingPath = value;
                RaisePropertyChanged(nameof(RecordingPath));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the window is busy
        /// </summary>
        public bool Busy
        {
            get { return _busy; }
            set
            {
                _busy = value;
                RaisePropertyChanged(nameof(Busy));
            }
        }

        #region Archive Properties
        /// <summary>
        /// Gets or sets a value indicating if delete logged data is enabled
        /// </summary>
        public bool IsDeleteLoggedDataEnabled
        {
            get { return _isDeleteLoggedDataEnabled; }
            set
            {
                _isDeleteLoggedDataEnabled = value;
                RaisePropertyChanged(nameof(IsDeleteLoggedDataEnabled));
            }
        }

        /// <summary>
        /// Gets or sets the delete logged data interval
        /// </summary>
        public DateInterval DeleteLoggedDataInterval
        {
            get { return _deleteLoggedDataInterval; }
            set
            {
                _deleteLoggedDataInterval = value;
                RaisePropertyChanged(nameof(DeleteLoggedDataInterval));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if archive logged data is enabled
        /// </summary>
        public bool IsArchiveLoggedDataEnabled
        {
            get { return _isArchiveLoggedDataEnabled; }
            set
            {
                _isArchiveLoggedDataEnabled = value;
                RaisePropertyChanged(nameof(IsArchiveLoggedDataEnabled));
            }
        }

        /// <summary>
        /// Gets or sets the archive logged data interval
        /// </summary>
        public DateInterval ArchiveLoggedDataInterval
        {
            get { return _archiveLoggedDataInterval; }
            set
            {
                _archiveLoggedDataInterval = value;
                RaisePropertyChanged(nameof(ArchiveLoggedDataInterval));
            }
        }

        /// <summary>
        /// Gets or sets the archive logged data path
        /// </summary>
        public string ArchiveLoggedDataPath
        {
            get { return _archiveLoggedDataPath; }
            set
            {
                _archiveLoggedDataPath = value;
                RaisePropertyChanged(nameof(ArchiveLoggedDataPath));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if delete video data is enabled
        /// </summary>
        public bool IsDeleteVideoDataEnabled
        {
            get { return _isDeleteVideoDataEnabled; }
            set
            {
                _isDeleteVideoDataEnabled = value;
                RaisePropertyChanged(nameof(IsDeleteVideoDataEnabled));
            }
        }

        /// <summary>
        /// Gets or sets the delete video data interval
        /// </summary>
        public DateInterval DeleteVideoDataInterval
        {
            get { return _deleteVideoDataInterval; }
            set
            {
                _deleteVideoDataInterval = value;
                RaisePropertyChanged(nameof(DeleteVideoDataInterval));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if archive video data is enabled
        /// </summary>
        public bool IsArchiveVideoDataEnabled
        {
            get { return _isArchiveVideoDataEnabled; }
            set
            {
                _isArchiveVideoDataEnabled = value;
                RaisePropertyChanged(nameof(IsArchiveVideoDataEnabled));
            }
        }

        /// <summary>
        /// Gets or sets the archive video data interval
        /// </summary>
        public DateInterval ArchiveVideoDataInterval
        {
            get { return _archiveVideoDataInterval; }
            set
            {
                _archiveVideoDataInterval = value;
                RaisePropertyChanged(nameof(ArchiveVideoDataInterval));
            }
        }

        /// <summary>
        /// Gets or sets the archive video data path
        /// </summary>
        public string ArchiveVideoDataPath
        {
            get { return _archiveVideoDataPath; }
            set
            {
                _archiveVideoDataPath = value;
                RaisePropertyChanged(nameof(ArchiveVideoDataPath));
            }
        }

        /// <summary>
        /// Gets or sets the close property
        /// </summary>
        public bool? Close
        {
            get { return _close; }
            set
            {
                _close = value;
                RaisePropertyChanged(nameof(Close));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if logged data, should be shown in the data management window
        /// </summary>
        public bool IsShowLoggedData
        {
            get => _isShowLoggedData;
            set
            {
                _isShowLoggedData = value;
                RaisePropertyChanged(nameof(IsShowLoggedData));
            }
        }
        #endregion
        #endregion

        #region Methods

        /// <summary>
        /// Handles the close command
        /// </summary>
        private void CloseWindow()
        {
            Close = true;
        }

        /// <summary>
        /// Browses recording settings
        /// </summary>
        private void BrowseRecordingSettings()
        {
            var dialog = new VistaFolderBrowserDialog();
            if (!string.IsNullOrWhiteSpace(RecordingPath))
            {
                dialog.SelectedPath = RecordingPath;
            }

            if (dialog.ShowDialog() == true)
            {
                RecordingPath = dialog.SelectedPath.ToString();
            }
        }

        /// <summary>
        /// Verifies the sql connection
        /// </summary>
        private async void Verify()
        {
            // A success message is set only on success, because a failed test already leaves its
            // own error text.
            if (await VerifySQLConnection())
            {
                ErrorMsg = StringResources.Connection_success;
            }
        }

        /// <summary>
        /// Verifies the sql connection
        /// </summary>
        /// <returns>A task with a value indicating if the sql connection was verified or not</returns>
        private async Task<bool> VerifySQLConnection()
        {
            // When Busy is false a test is already running, so this call returns false and starts
            // no second connection.
            if (Busy)
            {
                bool success = false;
                ErrorMsg = string.Empty;

                // IsNullOrWhiteSpace alone also covers the null and empty cases checked first.
                if (string.IsNullOrEmpty(ServerName) || string.IsNullOrWhiteSpace(ServerName))
                {
                    ErrorMsg = StringResources.ErrorServerName;
                    return success;
                }

                // Connects to master with a 10 second timeout, so the test only proves the server
                // and login work, not that any application database exists.
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
                {
                    DataSource = ServerName,
                    InitialCatalog = "master",
                    ConnectTimeout = 10,
                };

                // SQL authentication needs both a user name and a password, and Windows
                // authentication uses neither.
                if (IsSQLAuthentication)
                {
                    if (string.IsNullOrEmpty(UserName) || string.IsNullOrWhiteSpace(UserName))
                    {
                        ErrorMsg = StringResources.ErrorUserName;
                        return success;
                    }

                    if (string.IsNullOrEmpty(Password) || string.IsNullOrWhiteSpace(Password))
                    {
                        ErrorMsg = StringResources.ErrorPassword;
                        return success;
                    }

                    builder.UserID = UserName;
                    builder.Password = Password;
                }
                else
                {
                    builder.IntegratedSecurity = true;
                }

                // Busy is cleared before the background test and set back at its end, so a Verify
                // or Save during the test returns false.
                Busy = false;
                await Task.Run(() =>
                {
                    using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
                    {
                        try
                        {
                            // Only the result of Open counts, because it overwrites this value.
                            success = connection != null;
                            connection.Open();
                            bool open = connection.State == ConnectionState.Open;
                            connection.Close();
                            success = open;
                        }
                        catch (SqlException e)
                        {
                            // The message is set from the background thread through the property,
                            // so the view gets it by change notification.
                            ErrorMsg = e.Message;
                            success = false;
                        }
                    }

                    Busy = true;
                });

                return success;
            }

            return false;
        }

        /// <summary>
        /// Validates the delete logged data settings
        /// </summary>
        /// <returns>A value indicating if the delete logged data settings were valid or not</returns>
        private bool ValidateDeleteLoggedData()
        {
            // An enabled interval of zero months, days and hours is rejected, because it would
            // delete data at once.
            if (IsDeleteLoggedDataEnabled && DeleteLoggedDataInterval.Month == 0 && DeleteLoggedDataInterval.Days == 0 && DeleteLoggedDataInterval.Hours == 0)
            {
                ErrorMsg = StringResources.Archive_InvalidDeleteLoggedDate;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the archive logged data settings
        /// </summary>
        /// <returns>A value indicating if archive logged data was valid or not</returns>
        private bool ValidateArchiveLoggedData()
        {
            // A disabled archive needs no interval or path, so neither is checked.
            if (!IsArchiveLoggedDataEnabled)
            {
                return true;
            }

            if (ArchiveLoggedDataInterval.Month == 0 && ArchiveLoggedDataInterval.Days == 0 && ArchiveLoggedDataInterval.Hours == 0)
            {
                ErrorMsg = StringResources.Archive_InvalidArchiveLoggedDate;
                return false;
            }

            // The archive folder must exist, be writable and have space above the reserve level.
            return IsValidPathSelected(ArchiveLoggedDataPath, StringResources.DriveSpaceIsFullForArchiving);
        }

        /// <summary>
        /// Validates the delete video data settings
        /// </summary>
        /// <returns>A value indicating if the delete video data settings were valid or not</returns>
        private bool ValidateDeleteVideoData()
        {
            if (IsDeleteVideoDataEnabled && DeleteVideoDataInterval.Month == 0 && DeleteVideoDataInterval.Days == 0 && DeleteVideoDataInterval.Hours == 0)
            {
                ErrorMsg = StringResources.Archive_InvalidDeleteVideoDate;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the archive video data settings
        /// </summary>
        /// <returns>A value indicating if the archive video data settings were valid or not</returns>
        private bool ValidateArchiveVideoData()
        {
            if (!IsArchiveVideoDataEnabled)
            {
                return true;
            }

            if (ArchiveVideoDataInterval.Month == 0 && ArchiveVideoDataInterval.Days == 0 && ArchiveVideoDataInterval.Hours == 0)
            {
                ErrorMsg = StringResources.Archive_InvalidArchiveVideoDate;
                return false;
            }

            return IsValidPathSelected(ArchiveVideoDataPath, StringResources.DriveSpaceIsFullForArchiving);
        }

        /// <summary>
        /// Validates the recording settings
        /// </summary>
        /// <returns>A value indicating if the recording paths were valid or not</returns>
        private bool ValidateRecordingPath()
        {
            return !IsVideoStorageSupported || IsValidPathSelected(RecordingPath, StringResources.DriveSpaceIsFullForRecording);
        }

        /// <summary>
        /// Browses for logged data path
        /// </summary>
        private void BrowseLoggedDataPath()
        {
            var dialog = new VistaFolderBrowserDialog();
            if (!string.IsNullOrWhiteSpace(ArchiveLoggedDataPath))
            {
                dialog.SelectedPath = ArchiveLoggedDataPath;
            }

            if (dialog.ShowDialog() == true)
            {
                ArchiveLoggedDataPath = dialog.SelectedPath.ToString();
            }
        }

        /// <summary>
        /// Browses for video data path
        /// </summary>
        private void BrowseVideoDataPath()
        {
            var dialog = new VistaFolderBrowserDialog();
            if (!string.IsNullOrWhiteSpace(ArchiveVideoDataPath))
            {
                dialog.SelectedPath = ArchiveVideoDataPath;
            }

            if (dialog.ShowDialog() == true)
            {
                ArchiveVideoDataPath = dialog.SelectedPath.ToString();
            }
        }

        /// <summary>
        /// Reads the settings
        /// </summary>
        private void ReadSettings()
        {
            IsSQLServerSupported = _dataManagementSettings.IsSQLServerSupported;
            IsVideoStorageSupported = _dataManagementSettings.IsVideoStorageSupported;
            IsVideoArchiveSupported = _dataManagementSettings.IsVideoArchiveSupported;

            #region Archive
            IsDeleteLoggedDataEnabled = _dataManagementSettings.IsDeleteLoggedDataEnabled;
            IsArchiveLoggedDataEnabled = _dataManagementSettings.IsArchiveLoggedDataEnabled;

            DeleteLoggedDataInterval = DateInterval.FromString(_dataManagementSettings.DeleteLoggedDataInterval);
            ArchiveLoggedDataInterval = DateInterval.FromString(_dataManagementSettings.ArchiveLoggedDataInterval);
            ArchiveLoggedDataPath = _dataManagementSettings.ArchiveLoggedDataPath;

            // Video archive fields are loaded only when supported, so otherwise they keep their
            // defaults.
            if (IsVideoArchiveSupported)
            {
                IsDeleteVideoDataEnabled = _dataManagementSettings.IsDeleteVideoDataEnabled;
                IsArchiveVideoDataEnabled = _dataManagementSettings.IsArchiveVideoDataEnabled;

                DeleteVideoDataInterval = DateInterval.FromString(_dataManagementSettings.DeleteVideoDataInterval);
                ArchiveVideoDataInterval = DateInterval.FromString(_dataManagementSettings.ArchiveVideoDataInterval);
                ArchiveVideoDataPath = _dataManagementSettings.ArchiveVideoDataPath;
            }
            #endregion

            if (IsVideoStorageSupported)
            {
                RecordingPath = _dataManagementSettings.RecordingPath;
            }

            // Connection fields are loaded only when SQL Server is supported, so otherwise
            // UseDatabase stays false.
            if (IsSQLServerSupported)
            {
                UseDatabase = _dataManagementSettings.UseDatabase;
                ServerName = _dataManagementSettings.ServerName;
                IsSQLAuthentication = _dataManagementSettings.IsSQLAuthentication;
                UserName = _dataManagementSettings.UserName;
                Password = _dataManagementSettings.Password;
            }
        }

        /// <summary>
        /// Updates the settings if settings changed and restarts the data logging task
        /// </summary>
        private void UpdateSettings()
        {
            #region Archive
            _dataManagementSettings.IsDeleteLoggedDataEnabled = IsDeleteLoggedDataEnabled;
            _dataManagementSettings.IsArchiveLoggedDataEnabled = IsArchiveLoggedDataEnabled;
            _dataManagementSettings.DeleteLoggedDataInterval = DeleteLoggedDataInterval.ToString();
            _dataManagementSettings.ArchiveLoggedDataInterval = ArchiveLoggedDataInterval.ToString();
            _dataManagementSettings.ArchiveLoggedDataPath = ArchiveLoggedDataPath;

            // Video archive settings are written only when supported, matching ReadSettings.
            if (IsVideoArchiveSupported)
            {
                // If the path was for the Archive drive was changed; then lets update the recording drive info list
                if (_dataManagementSettings.ArchiveVideoDataPath != ArchiveVideoDataPath)
                {
                    // Any still clears the way for Single, which throws if there is no matching
                    // entry or more than one.
                    if (_videoRecordingService.RecordingDriveInfoList.Any(x => x.RecordingTypeName == _videoRecordingService.Archive))
                    {
                        RecordingDriveInfo info = _videoRecordingService.RecordingDriveInfoList.Single(x => x.RecordingTypeName == _videoRecordingService.Archive);
                        _videoRecordingService.RecordingDriveInfoList.Remove(info);
                    }

                    // Network paths get no drive entry, so the archive type is left out of the
                    // list for them.
                    if (!Helper.IsNetworkDrive(ArchiveVideoDataPath))
                    {
                        _videoRecordingService.RecordingDriveInfoList.Add(_videoRecordingService.RecordingDriveInfo(ArchiveVideoDataPath, _videoRecordingService.Archive));
                    }
                }

                _dataManagementSettings.IsDeleteVideoDataEnabled = IsDeleteVideoDataEnabled;
                _dataManagementSettings.IsArchiveVideoDataEnabled = IsArchiveVideoDataEnabled;
                _dataManagementSettings.DeleteVideoDataInterval = DeleteVideoDataInterval.ToString();
                _dataManagementSettings.ArchiveVideoDataInterval = ArchiveVideoDataInterval.ToString();
                _dataManagementSettings.ArchiveVideoDataPath = ArchiveVideoDataPath;
            }
            #endregion

            if (IsVideoStorageSupported)
            {
                // The recording path is saved only when it changed, after its drive entry has been
                // swapped.
                if (_dataManagementSettings.RecordingPath != RecordingPath)
                {
                    if (_videoRecordingService.RecordingDriveInfoList.Any(x => x.RecordingTypeName == _videoRecordingService.Default))
                    {
                        RecordingDriveInfo info = _videoRecordingService.RecordingDriveInfoList.Single(x => x.RecordingTypeName == _videoRecordingService.Default);
                        _videoRecordingService.RecordingDriveInfoList.Remove(info);
                    }

                    if (!Helper.IsNetworkDrive(RecordingPath))
                    {
                        _videoRecordingService.RecordingDriveInfoList.Add( _videoRecordingService.RecordingDriveInfo(RecordingPath, _videoRecordingService.Default));
                    }
                    
                    _dataManagementSettings.RecordingPath = RecordingPath;
                }
            }

            // UseDatabase is saved even when SQL Server is not supported, where it stays at its
            // default.
            _dataManagementSettings.UseDatabase = UseDatabase;
            if (IsSQLServerSupported)
            {

                _dataManagementSettings.ServerName = ServerName;
                _dataManagementSettings.IsSQLAuthentication = IsSQLAuthentication;
                _dataManagementSettings.UserName = UserName;
                _dataManagementSettings.Password = Password;

            }

            // Assigning back to ru stores the settings even though the same object was edited in
            // place.
            ru.DataManagementSettings = _dataManagementSettings;
        }

        /// <summary>
        /// Saves the changes if changed and exits
        /// </summary>
        private async void SaveAndExit()
        {
            // With the database on, Save needs a working connection and stops if the test fails or
            // another test is running.
            if (UseDatabase)
            {
                if (!await VerifySQLConnection())
                {
                    return;
                }
            }

            // The checks stop at the first failure, so ErrorMsg shows only that failure.
            if (ValidateDeleteLoggedData() && ValidateArchiveLoggedData() && ValidateDeleteVideoData() && ValidateArchiveVideoData() && ValidateRecordingPath())
            {
                UpdateSettings();
                CloseWindow();

                // Listeners are told after the new settings are stored, so they read the saved
                // connection values.
                ru.DataManagementSettings.OnDatabaseConnectionStatusChanged();
            }
        }

        /// <summary>
        /// Validates the selected path
        /// </summary>
        /// <param name="selectedPath">The path to validate</param>
        /// <returns>A value indicating if the path was valid or not</returns>
        private bool IsValidPathSelected(string selectedPath, string errorMassage)
        {
            // The out values fill fields that the message choice below reads.
            bool isValid = Helper.ValidateRecording(selectedPath, ru.DataManagementSettings.ReserveLevel, out _isDirectoryExist, out _hasWriteAccess, out _isSpaceAvailable, out _driveName);
            if (!isValid)
            {
                // The first failed check picks the message: missing folder, then write access,
                // then space. If none of them failed, the message is empty.
                ErrorMsg = !_isDirectoryExist ? StringResources.EnterValidStorageLocation : !_hasWriteAccess ? StringResources.ErrorCannotWriteToFolder + " " + selectedPath : !_isSpaceAvailable ? string.Format(_driveName + " " + errorMassage) : string.Empty;
            }

            return isValid;
        }

        #endregion
    }
}

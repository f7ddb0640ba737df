/*
 * Backs a dialog that chooses and checks the Asset Manager database connection. The constructor
 * copies the values from ru.AssetManagerSettings.Database into bindable properties, filling in
 * defaults where they are empty. Test and Create build a fresh AssetManagerDatabaseSettings from
 * those properties and ask a DatabaseManager to connect or to create the database. They report the
 * outcome through IsConnected, DatabaseFound, ConnectionStatus and its tooltip. Save writes the
 * values back and requests a close with true; Cancel requests a close with false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DalneTec.Common;
using DalneTec.Common.Settings.AssetMonitor;
using DalneTec.Database.AssetMonitor;
using DalneTec.DALTATO.Common;
using IDialogService = DalneTec.DALTATO.Common.IDialogService;
using Prism.Commands;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public class ConfigureDatabaseViewModel : MessageViewModel
    {
        public List<string> AvailableServers { get; } = new List<string>();
        /// <summary>
        /// Keyed by the boolean that IsWindowsAuthentication takes, so a selector can bind its
        /// selected key straight to that property and show the localized caption as its text.
        /// </summary>
        public Dictionary<bool, string> AvailableAuthenticationMethods { get; } = new Dictionary<bool, string>
        {
            { true, Resources.StringResources.AssetManager_DatabaseSettingsWindowsAuthentication },
            { false, Resources.StringResources.AssetManager_DatabaseSettingsSqlServerAuthentication }
        };

        private string _serverName = "";
        private bool _isWindowsAuthentication;
        private string _userName;
        private string _password;
        private string _database;
        private bool _isConnected;
        /// <summary>
        /// Starts true so no missing-database state shows before a test has run; only a reachable
        /// server with a missing database sets it false.
        /// </summary>
        private bool _databaseFound = true;
        private string _connectionStatus = "";
        private string _connectionConnectionStatusTooltip;

        public ConfigureDatabaseViewModel()
            : base(true)
        {
            Initialise();
            TestCommand = new DelegateCommand(OnTest);
            CreateCommand = new DelegateCommand(OnCreate);
            SaveCommand = new DelegateCommand(OnSave);
            CancelCommand = new DelegateCommand(OnCancel);
        }

        /// <summary>
        /// Optional: when it is null, errors in Save and Cancel are still logged but no exception
        /// window appears.
        /// </summary>
        public IDialogService ExceptionWindowDialog { get; set; }

        public ICommand TestCommand { get; }
        public ICommand CreateCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand CancelCommand { get; }

        public string ServerName
        {
            get => _serverName;
            set { _serverName = value; RaisePropertyChanged(); }
        }

        public bool IsWindowsAuthentication
        {
            get => _isWindowsAuthentication;
            set { _isWindowsAuthentication = value; RaisePropertyChanged(); }
        }

        public string UserName
        {
            get => _userName;
            set { _userName = value; RaisePropertyChanged(); }
        }

        public string Password
        {
            get => _password;
            set { _password = value; RaisePropertyChanged(); }
        }

        public string Database
        {
            get => _database;
            set { _database = value; RaisePropertyChanged(); }
        }

        public bool IsConnected
        {
            get => _isConnected;
            set { _isConnected = value; RaisePropertyChanged(); }
        }

        public bool DatabaseFound
        {
            get => _databaseFound;
            set { _databaseFound = value; RaisePropertyChanged(nameof(DatabaseFound)); }
        }

        public string ConnectionStatus
        {
            get => _connectionStatus;
            // The private setter means only Initialise and the Test and Create handlers set the
            // status text.
            private set { _connectionStatus = value; RaisePropertyChanged(); }
        }
        public string ConnectionStatusTooltip
        {
            get => _connectionConnectionStatusTooltip;
            private set { _connectionConnectionStatusTooltip = value; RaisePropertyChanged(); }
        }

        private void Initialise()
        {
            // The list holds only this machine's name, so that name is the one suggested server
            // and the fallback when no server is stored.
            AvailableServers.Add(Environment.MachineName);

            var currentSettings = ru.AssetManagerSettings.Database;
            ServerName = currentSettings.ServerName;
            IsWindowsAuthentication = currentSettings.IsWindowsAuthentication;
            UserName = currentSettings.UserName;
            Password = currentSettings.Password;
            Database = currentSettings.DatabaseName;
            // Empty stored values fall back to defaults: on a machine named PC01, a blank server
            // becomes PC01 and a blank database becomes Asset Manager.
            if (string.IsNullOrEmpty(ServerName))
                ServerName = AvailableServers.FirstOrDefault() ?? "";
            if (string.IsNullOrEmpty(Database))
                Database = "Asset Manager";
            // The connection state always starts as untested, whatever was stored, so the user
            // must run Test to see a result.
            IsConnected = false;
            DatabaseFound = true;
            ConnectionStatus = "";
            ConnectionStatusTooltip = "";
        }

        private void OnTest()
        {
            try
            {
                // The wait cursor covers the blocking connection checks, and the finally block
                // restores the normal cursor even when a check returns early. There is no catch
                // block here, so an exception from the manager reaches the caller.
                Mouse.OverrideCursor = Cursors.Wait;
                // Reset so a missing-database result from an earlier test does not linger while
                // the new test runs.
                DatabaseFound = true;
                if (string.IsNullOrEmpty(ServerName))
                {
                    ConnectionStatus = Resources.StringResources.AssetManager_DatabaseSettingsConnectionFailed;
                }

                // Built from the dialog's current values, not the saved ones, so a test checks
                // edits that are not yet saved.
                var settings = new AssetManagerDatabaseSettings();
                settings.IsWindowsAuthentication = IsWindowsAuthentication;
                settings.ServerName = ServerName;
                settings.UserName = UserName;
                settings.Password = Password;
                settings.DatabaseName = Database;
                using (var manager = new DatabaseManager(settings))
                {
                    // The server is checked first. If that fails, the method returns at once with
                    // DatabaseFound still true, and the tooltip shows the manager's
                    // StatusDescription.
                    if (manager.CanConnectToServer())
                    {
                        IsConnected = true;
                        ConnectionStatus = Resources.StringResources.AssetManager_DatabaseSettingsConnectionSuccess;
                        ConnectionStatusTooltip = "";
                    }
                    else
                    {
                        IsConnected = false;
                        ConnectionStatus = Resources.StringResources.AssetManager_DatabaseSettingsConnectionNoServer;
                        ConnectionStatusTooltip = manager.StatusDescription;
                        return;
                    }

                    // Reached only when the server is reachable. A missing database is the one
                    // case that sets DatabaseFound false; for example, the right server with a
                    // misspelt database name gives the NoDatabase status.
                    if (manager.CanConnectToDatabase())
                    {
                        IsConnected = true;
                        ConnectionStatus = Resources.StringResources.AssetManager_DatabaseSettingsConnectionSuccess;
                        ConnectionStatusTooltip = "";
                    }
                    else
                    {
                        IsConnected = false;
                        ConnectionStatus = Resources.StringResources.AssetManager_DatabaseSettingsConnectionNoDatabase;
                        ConnectionStatusTooltip = manager.StatusDescription;
                        DatabaseFound = false;
                    }
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void OnCreate()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                var settings = new AssetManagerDatabaseSettings();
                settings.IsWindowsAuthentication = IsWindowsAuthentication;
                settings.ServerName = ServerName;
                settings.UserName = UserName;
                settings.Password = Password;
                settings.DatabaseName = Database;
                using (var manager = new DatabaseManager(settings))
                {
                    // On success OnTest runs both checks again to fill in the status; its own
                    // finally clears the wait cursor before this method's finally does the same.
                    if (manager.CreateDatabase())
                    {
                        OnTest();
                    }
                    else
                    {
                        // A failed creation reports the error, with the manager's
                        // StatusDescription as the tooltip, and leaves DatabaseFound unchanged.
                        IsConnected = false;
                        ConnectionStatus = Resources.StringResources.AssetManager_DatabaseSettingsConnectionCreationFailed;
                        ConnectionStatusTooltip = manager.StatusDescription;
                    }
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void OnSave()
        {
            try
            {
                var currentSettings = ru.AssetManagerSettings;

                // The whole settings text is captured before the edits and compared afterwards, so
                // any change to the database values can be detected.
                var old_settings = currentSettings.AsString();
                var dbSettings = currentSettings.Database;
                dbSettings.ServerName = ServerName;
                dbSettings.IsWindowsAuthentication = IsWindowsAuthentication;
                dbSettings.UserName = UserName;
                dbSettings.Password = Password;
                dbSettings.DatabaseName = Database;

                // Switching to a different database, forces a resynchronisation of the settings.
                if (currentSettings.AsString() != old_settings)
                {
                    currentSettings.IsDatabaseSynced = false;
                }

                // Assigned back to ru.AssetManagerSettings before the dialog asks to close with a
                // true result.
                ru.AssetManagerSettings = currentSettings;
                OnCloseRequest(true);
            }
            catch (Exception ex)
            {
                // An exception raised before OnCloseRequest skips the close request. It is logged
                // as fatal and, when a dialog service is set, shown in an exception window.
                ErrorLogService.Fatal(GetType(), "Error saving database configuration", ex, nameof(OnSave));
                var dataContext = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog?.ShowDialog(dataContext);
            }
        }

        private void OnCancel()
        {
            try
            {
                // False reports a cancel, and nothing here writes the edited values back.
                OnCloseRequest(false);
            }
            catch (Exception ex)
            {
                ErrorLogService.Fatal(GetType(), "Error closing database configuration window", ex, nameof(OnCancel));
                var dataContext = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog?.ShowDialog(dataContext);
            }
        }
    }
}

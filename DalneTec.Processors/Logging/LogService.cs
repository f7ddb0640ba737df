/*
 * Keeps one LogProcess for each LogSettings entry in the application settings, and keeps that list
 * and the stored LogGroupConfiguration in step. The constructor subscribes to SettingChanged and
 * creates a process for each entry, choosing the type by LogMode. AddProcess and DeleteProcess
 * update both the list and the configuration, then raise LogProcessChanged. When the trigger
 * configuration changes, Trigger-mode processes are told to re-read their settings. QueryLog reads
 * stored tag data through an application-wide logger on a worker thread and allows one query at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.DALTATO.Common;
using DalneTec.DALTATO.Common.EntityDataModel;
using DalneTec.Tags;


namespace DalneTec.Processors.Logging
{
    public class LogService : IDisposable
    {
        #region Private members

        private SettingsBase _settings;
        private bool _disposed;
        private List<LogProcess> _logProcesses;
        private bool _queryInProgress;
        /// <summary>
        /// Logger for the application-wide storage type, used only by QueryLog; each LogProcess
        /// builds its own logger.
        /// </summary>
        private IDataLogger _dataLogger;
        #endregion Private members

        /// <summary>
        /// Returns the list itself rather than a copy, so Add and Delete show up in it directly.
        /// </summary>
        public IEnumerable<LogProcess> LogProcesses
        {
            get { return _logProcesses; }
        }

        public event EventHandler<ProcessConfigurationChangedEventArgs> LogProcessChanged;

        public LogService(SettingsBase settings, DataBaseService dataBaseService)
        {
            _settings = settings;
            if (_settings == null)
            {
                ErrorLogService.Error(typeof(LogService), "No Settings Service available", ".ctor");
                // With no settings, the constructor only logs an error; the logger and the process
                // list are never created.
                return;
            }

            _settings.SettingChanged += OnSettingChanged;

            // This logger is requested without LogSettings; only the storage type from
            // DataManagementSettings is passed.
            _dataLogger = dataBaseService.GetLoggingInstance(_settings.DataManagementSettings.StorageType);
            _logProcesses = new List<LogProcess>();
            var _logSettingsItems = _settings.LogGroupConfiguration.LogSettingsCollection;
            foreach (var logSettings in _logSettingsItems)
            {
                _logProcesses.Add(CreateLogProcess(logSettings));
            }
        }
        
        /// <summary>
        /// This is only a hint, because another call can start a query between this check and
        /// QueryLog.
        /// </summary>
        public bool CanQuery()
        {
            return !_queryInProgress;
        }

        public async Task<IEnumerable<DataTag>> QueryLog(DateTime fromTime, DateTime toTime)
        {
            // If a query is already running, an empty list is returned at once, the same result as
            // a time range with no rows.
            if(!_queryInProgress)
            {
                _queryInProgress = true;
                // The flag is set before the work is queued, so a second call made while this
                // query runs takes the empty-list path.
                return await Task.Run(() =>
                {
                    try
                    {
                        ErrorLogService.Debug(GetType(), "Starting querying the data log", nameof(QueryLog));
                        IEnumerable<DataTag> retVal = _dataLogger.Query(fromTime, toTime);
                        ErrorLogService.Debug(GetType(), "Finished querying the data log", nameof(QueryLog));

                        return retVal;
                    }
                    finally
                    {
                        // Cleared whether or not Query throws, so later queries can still run.
                        _queryInProgress = false;
                    }
                });
            }

            return new List<DataTag>();            
        }

        private void OnSettingChanged(object sender, SettingChangedEventArgs e)
        {
            // Only a change to TriggerConfiguration is acted on, and only processes in Trigger
            // mode re-read their settings.
            if (e.SettingName == nameof(_settings.TriggerConfiguration))
            {
                foreach (var logProcess in _logProcesses)
                {
                    if (logProcess.LogSettings.LogMode == LogType.Trigger)
                    {
                        logProcess.UpdateSettings();
                    }
                }
            }
        }

        #region Add/Delete

        public LogProcess AddProcess(LogSettings settings)
        {
            // The setting is added to the configuration before its process is created, so both
            // describe the same entry.
            _settings.LogGroupConfiguration.AddLogSetting(settings);
            var process = CreateLogProcess(settings);
            _logProcesses.Add(process);
            // Assigns the configuration back to itself so the property setter runs after the
            // in-place change; DeleteProcess does the same.
            _settings.LogGroupConfiguration = _settings.LogGroupConfiguration;

            ProcessConfigurationChanged(process, ProcessChangeType.Add);

            return process;
        }

        /// <summary>
        /// Maps LogMode to a process type: Continuous and Trigger get their own subclasses, and any
        /// other mode gets a plain LogProcess.
        /// </summary>
        private LogProcess CreateLogProcess(LogSettings settings)
        {
            switch (settings.LogMode)
            {
                case LogType.Continuous:
                    return new ContinuousLogProcess(settings);
                case LogType.Trigger:
                    return new TriggerLogProcess(settings);
                default:
                    return new LogProcess(settings);
            }
        }

        public void PlayAllLogGroups()
        {
            foreach (var logGroup in _logProcesses)
            {
                logGroup.PlayLogging();
            }
        }

        public void PauseAllLogGroups()
        {
            foreach (var logGroup in _logProcesses)
            {
                logGroup.PauseLogging();
            }
        }

        /// <summary>
        /// The process is removed from the list and the configuration, listeners are told while it
        /// is still usable, and only then is it disposed.
        /// </summary>
        public void DeleteProcess(LogProcess process)
        {
            if (process != null)
            {
                _logProcesses.Remove(process);
                _settings.LogGroupConfiguration.RemoveLogSetting(process.LogSettings);

                _settings.LogGroupConfiguration = _settings.LogGroupConfiguration;

                ProcessConfigurationChanged(process, ProcessChangeType.Remove);

                process.Dispose();
            }
        }

        private void ProcessConfigurationChanged(LogProcess process, ProcessChangeType processChangeType)
        {
            if (LogProcessChanged != null)
            {
                LogProcessChanged(
                    this,
                    new ProcessConfigurationChangedEventArgs(process, processChangeType));
            }
        }

        #endregion

        #region IDisposable members

        /// <summary>
        /// The _disposed flag makes repeat calls return at once; unsubscribing from SettingChanged
        /// stops trigger updates from reaching disposed processes.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;

            if (_settings != null)
            {
                _settings.SettingChanged -= OnSettingChanged;
                _settings = null;
            }

            foreach (var logProcess in _logProcesses)
            {
                logProcess.Dispose();
            }
            _logProcesses.Clear();
        }

        #endregion
    }
}

/*
 * Owns one log process per configured LogSettings and picks the subclass from each setting's
 * LogMode. Creation happens at construction and in AddProcess. AddProcess and DeleteProcess keep
 * the process list and the settings' log group in step, then raise LogProcessChanged. Setting
 * changes are pushed into the affected processes. The database logger is fetched only when
 * UseDatabase is set, and every query method returns early when it is absent. The range and filter
 * queries share a single in-progress flag so that only one runs at a time.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Logging;
using DalneTec.Common.Model;
using DalneTec.Common.Settings;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalneTec.Processors.Logging;

public class DataLogService : IDisposable
{
    private SettingsBase _settings;
    public event EventHandler<ProcessConfigurationChangedEventArgs> LogProcessChanged;
    private bool _disposed;

    private readonly List<LogProcessBase> _logProcesses;

    public IEnumerable<LogProcessBase> LogProcesses => _logProcesses;

    /// <summary>
    /// Set before a range or filter query starts and cleared in its finally block. CanQuery reports
    /// it, and a call that finds it set gets an empty list instead of waiting.
    /// </summary>
    private bool _queryInProgress;

    private IDatabase _dataLogger;

    private readonly DataBaseService _dataBaseService;

    public DataLogService(SettingsBase settings, DataBaseService dataBaseService)
    {
        _settings = settings;
        _dataBaseService = dataBaseService;
        // With no settings, the constructor returns before subscribing, fetching a logger or
        // creating the process list, so _logProcesses stays null.
        if (_settings == null)
        {
            ErrorLogService.Error(typeof(DataLogService), "No Settings Service available", ".ctor");
            return;
        }
        _settings.SettingChanged += OnSettingChanged;

        if (_settings.DataManagementSettings.UseDatabase)
        {
            _dataLogger = _dataBaseService.GetLoggingDBInstance(StorageType.SQLServer.ToString());
        }

        _logProcesses = new List<LogProcessBase>();
        InitializeLogProcesses();
    }

    private void InitializeLogProcesses()
    {
        foreach (var logSetting in _settings.LogGroupConfiguration.LogSettingsCollection)
        {
            var process = CreateLogProcess(logSetting);
            _logProcesses.Add(process);
        }
    }

    public bool CanQuery()
    {
        return !_queryInProgress;
    }

    /// <summary>
    /// This overload returns a null Task, not an empty result, when no database logger exists, so
    /// callers must check before awaiting. It clears the in-progress flag but never sets it.
    /// </summary>
    public Task<IEnumerable<DataTag>> QueryLog(DateTime fromTime)
    {
        if (_dataLogger == null) return null;
        return Task.Run(() =>
        {
            ErrorLogService.Debug(GetType(), "Starting querying the data log", "QueryLog");
            var logData = _dataLogger.Query(fromTime);
            ErrorLogService.Debug(GetType(), "Finished querying the data log", "QueryLog");
            _queryInProgress = false;
            return logData;
        });
    }

    public async Task<IEnumerable<DataTag>> QueryLog(DateTime fromTime, DateTime toTime)
    {
        // The flag is set on the caller's thread before Task.Run, so a second call that arrives
        // while this query is running sees it and returns at once.
        if (_dataLogger != null && !_queryInProgress)
        {
            _queryInProgress = true;
            return await Task.Run(() =>
            {
                ErrorLogService.Debug(GetType(), "Starting querying the data log", "QueryLog");
                try
                {
                    var result = _dataLogger.Query(fromTime, toTime);
                    ErrorLogService.Debug(GetType(), "Finished querying the data log", "QueryLog");
                    return result;
                }
                finally
                {
                    // The flag is reset whether or not Query succeeds.
                    _queryInProgress = false;
                }

            });
        }

        // Reached when there is no logger or a query is already running. Both cases give the same
        // empty list.
        return new List<DataTag>();
    }
    public async Task<IEnumerable<DataTag>> QueryFilter(DateTime fromTime, DateTime toTime, List<TagId> tagIds)
    {
        if (_dataLogger != null && !_queryInProgress)
        {
            _queryInProgress = true;
            return await Task.Run(() =>
            {
                ErrorLogService.Debug(GetType(), "Starting querying the data log", "QueryFilter");
                try
                {
                    var result = _dataLogger.QueryWithFilter(fromTime, toTime, tagIds);
                    ErrorLogService.Debug(GetType(), "Finished querying the data log", "QueryFilter");
                    return result;
                }
                finally
                {
                    _queryInProgress = false;
                }
            });
        }

        return new List<DataTag>();
    }
    public async Task<IEnumerable<TagId>> QueryTagsAvailable(DateTime fromTime, DateTime toTime)
    {
        // Unlike the other queries, this one ignores the in-progress flag and can run alongside
        // them.
        if (_dataLogger == null) return new List<TagId>();
        ErrorLogService.Debug(GetType(), "Started querying the tags available", "QueryTagsAvailable");
        return await Task.Run(() => _dataLogger.QueryTagsAvailable(fromTime, toTime));
    }

    private void OnSettingChanged(object sender, SettingChangedEventArgs e)
    {
        // Only triggered processes depend on the trigger configuration, so only they are
        // refreshed.
        if (e.SettingName == nameof(_settings.TriggerConfiguration))
        {
            foreach (var process in _logProcesses)
            {
                if (process.LogSettings.LogMode == LogType.Triggered)
                    process.UpdateSettings();
            }
        }
        if (e.SettingName == nameof(_settings.DataManagementSettings))
        {
            var useDBChanged = _settings.DataManagementSettings.UseDatabase;
            if (useDBChanged)
            {
                // A new logger instance is fetched each time the data-management settings change
                // while UseDatabase is set.
                _dataLogger = _dataBaseService.GetLoggingDBInstance(StorageType.SQLServer.ToString());
            }
            if (!useDBChanged)
            {
                // When the database is switched off, every process that wrote to it is moved to
                // CSV file storage at the recording path and refreshed. Processes already using
                // files are left untouched.
                foreach (var process in _logProcesses)
                {
                    var storage = process.LogSettings.LogStorageConfiguration;
                    if (storage.LogStorage == LogStorageType.DatabaseStorage)
                    {
                        storage.LogStorage = LogStorageType.FileStorage;
                        storage.FileType = "CSV";
                        storage.FilePath = _settings.DataManagementSettings.RecordingPath;
                        process.UpdateSettings();
                    }

                }
                // The log settings were changed in place. Assigning the configuration to itself
                // runs its setter again so that the change goes through the settings object.
                _settings.LogGroupConfiguration = _settings.LogGroupConfiguration;
            }
        }
    }

    /// <summary>
    /// The setting is added to the configuration before the process is created, and the event is
    /// raised only once both the list and the settings hold the new entry.
    /// </summary>
    public LogProcessBase AddProcess(LogSettings settings)
    {
        _settings.LogGroupConfiguration.AddLogSetting(settings);
        var process = CreateLogProcess(settings);
        _logProcesses.Add(process);
        _settings.LogGroupConfiguration = _settings.LogGroupConfiguration;

        ProcessConfigurationChanged(process, ProcessChangeType.Add);
        return process;
    }

    /// <summary>
    /// Any LogMode other than the three handled cases gets a plain LogProcessBase.
    /// </summary>
    private static LogProcessBase CreateLogProcess(LogSettings settings)
    {
        switch (settings.LogMode)
        {
            case LogType.Continuous:
                return new ContinuousLogProcess(settings);
            case LogType.Triggered:
                return new TriggerLogProcess(settings);
            case LogType.Alarmed:
                return new AlarmLogProcess(settings);
            default:
                return new LogProcessBase(settings);
        }
    }
    public void PlayAllLogGroups()
    {
        foreach (var log in _logProcesses)
        {
            log.PlayLogging();
        }
    }

    public void PauseAllLogGroups()
    {
        foreach (var log in _logProcesses)
        {
            log.PauseLogging();
        }
    }

    public void DeleteProcess(LogProcessBase process)
    {
        if (process != null)
        {
            _logProcesses.Remove(process);
            _settings.LogGroupConfiguration.RemoveLogSetting(process.LogSettings);
            _settings.LogGroupConfiguration = _settings.LogGroupConfiguration;

            // Handlers are called before Dispose, so they still receive a live process that is
            // already gone from the list and the settings.
            ProcessConfigurationChanged(process, ProcessChangeType.Remove);

            process.Dispose();
        }
    }

    private void ProcessConfigurationChanged(LogProcessBase process, ProcessChangeType processChangeType)
    {
        LogProcessChanged?.Invoke(this, new ProcessConfigurationChangedEventArgs(process, processChangeType));
    }

    public void Dispose()
    {
        // The _disposed flag makes repeated Dispose calls return at once, so each process is
        // disposed only once.
        if (_disposed)
            return;
        _disposed = true;

        if (_settings != null)
        {
            _settings.SettingChanged -= OnSettingChanged;
            _settings = null;
        }

        foreach (var process in _logProcesses)
        {
            process.Dispose();
        }

        _logProcesses.Clear();
    }
}

/*
 * Samples a logging group's tags on a fixed interval and flushes the samples to a storage logger
 * in batches. It observes the tag store and keeps the latest raw value of each group tag in a
 * dictionary. The interval timer copies every value into a concurrent queue, stamped with the
 * current time. A five-second storage timer drains that queue into one batch and passes it to the
 * IDataLogger. DataLoggingStrategy must be called first: it creates the collections, subscribes to
 * the tag store, and runs InitConfig, which builds the logger and starts both timers.
 */
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.DALTATO.Common;
using DalneTec.DALTATO.Common.EntityDataModel;
using CommonServiceLocator;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace DalneTec.Tags.DataLogging
{
    public class TimeBasedDataLoggingStrategy : IDataLoggingStrategy, IObserver<Tag>, IDisposable
    {

        private IDatabasePluginHost _databaseHost;
        private TagStore _tagStore;
        public bool IsLogging { get; set; }

        private IDisposable _unsubscriber;
        private List<TagId> _tagIDs;
        /// <summary>
        /// Filled by the interval timer and drained by the storage timer, whose Elapsed handlers
        /// run on thread-pool threads; it is cleared, without writing, by InitConfig and Dispose.
        /// </summary>
        private ConcurrentQueue<DataTag> _loggedDataTags;

        private IDataLogger _dataLogger;
        
        private const int _maximumLogTime = 86400000; // maximum logging time in a day

        /// <summary>
        /// Derived from the group's TimeInterval; a value of zero or less means no interval timer
        /// is created.
        /// </summary>
        private int _logIntervalInMilliSeconds;
        /// <summary>
        /// Holds the latest unconverted value per group tag; keys are fixed by InitConfig and only
        /// their values change afterwards.
        /// </summary>
        private Dictionary<TagId, Object> _tagValueDictionary;
        private SettingsBase _settings;
        private Timer _logIntervalTimer;
        private Timer _logStorageIntervalTimer;
        private LoggingGroupConfiguration _loggingGroupConfiguration;

        public void DataLoggingStrategy(LoggingGroupConfiguration logConfiguration)
        {
            _loggingGroupConfiguration = logConfiguration;
            // Settings and the tag store come from the service locator, so both must be registered
            // before this method runs.
            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();

            _tagIDs = new List<TagId>();
            _loggedDataTags = new ConcurrentQueue<DataTag>();
            _tagValueDictionary = new Dictionary<TagId, object>();
            _tagStore = ServiceLocator.Current.GetInstance<TagStore>();

            // Subscribing routes tag updates to OnNext; the returned handle is disposed in Dispose
            // to stop them.
            _unsubscriber = _tagStore.Subscribe(this);
            InitConfig();
        }

        public void Dispose()
        {
            _tagIDs.Clear();
            _tagValueDictionary.Clear();

            // Samples still queued at this point are discarded, not written to storage.
            DataTag dataTag;
            while (_loggedDataTags.TryDequeue(out dataTag)) { };

            StopLogging();
            StopLogIntervalTimer();
            StopLogStorageIntervalTimer();
            _databaseHost = null;
            if (_unsubscriber != null)
            {
                _unsubscriber.Dispose();
                _unsubscriber = null;
            }
            
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }

        public void OnNext(Tag tag)
        {
            // Updates for tags outside this group are ignored, because only keys seeded in
            // InitConfig are ever stored.
            if (_tagValueDictionary.Keys.Contains(tag.Id))
            {
                _tagValueDictionary[tag.Id] = tag.GetUnconvertedValue();
            }
        }

        #region Public Methods

        /// <summary>
        /// Only sets the flag; both timers keep running regardless and check the flag on each tick.
        /// </summary>
        public void StartLogging()
        {
            IsLogging = true;
        }

        public void StopLogging()
        {
            IsLogging = false;
        }

        public void EditLogging()
        {
            // Both timers are stopped and discarded before InitConfig, which creates new ones, so
            // the old timers do not keep ticking alongside them.
            StopLogging();
            StopLogIntervalTimer();
            StopLogStorageIntervalTimer();
            InitConfig();
        }

        public void RemoveLogging()
        {
            Dispose();
        }

        public IDataLogger GetLoggingInstance(string dbType, DataLogSettings dataLogSettings)
        {
            // Works only after InitConfig has created and run the host; before that, and after
            // Dispose, _databaseHost is null.
            return _databaseHost.GetLoggingInstance(dbType, dataLogSettings);
        }

        #endregion Public Methods

        #region Private Methods

        private void InitConfig()
        {
            Common.Settings.DataLogSettings dataLogSettings = null;

            // Resets all per-group state so EditLogging can rerun this method against the current
            // configuration.
            _tagIDs.Clear();
            _tagValueDictionary.Clear();

            DataTag dataTag;
            while (_loggedDataTags.TryDequeue(out dataTag)) { };

            foreach (TagId tagId in _loggingGroupConfiguration.TagIDs)
            {
                _tagIDs.Add(tagId);
                // Every tag starts at 0, and a tag the store never reports keeps logging 0.
                _tagValueDictionary.Add(tagId, 0);
            }

            // The two settings objects built below differ only in their last argument, which is
            // chosen by the storage kind.
            if (_loggingGroupConfiguration.StorageConfiguration.IsFileStorage)
            {

                // Writes the storage type into the shared settings object; GetLoggingInstance
                // below reads it back to pick the logger.
                _settings.DataManagementSettings.StorageType = _loggingGroupConfiguration.StorageConfiguration.FileType;
                dataLogSettings = new Common.Settings.DataLogSettings(true, 100, 100, _loggingGroupConfiguration.StorageConfiguration.FilePath, 90, "Archive", false, 200, "", false);
            }
            else
            {
                _settings.DataManagementSettings.StorageType = DBType.SQLLite.ToString();
                dataLogSettings = new Common.Settings.DataLogSettings(true, 100, 100, _loggingGroupConfiguration.StorageConfiguration.FilePath, 90, "Archive", false, 200, "", true);
            }

            SetDataLogSettings(dataLogSettings);

            // A new host is created and run on every InitConfig call, so an edit also gets a new
            // logger instance.
            _databaseHost = new DatabasePluginHost();

            _databaseHost.Run();

            _dataLogger = GetLoggingInstance(_settings.DataManagementSettings.StorageType, dataLogSettings);
            // Example: a 2.5-second interval gives 2500 ms; any fractional millisecond is dropped
            // by the int cast.
            _logIntervalInMilliSeconds = (int)_loggingGroupConfiguration.StrategyConfiguration.TimeInterval.TotalMilliseconds;
            
            // Logging is switched on here only for a group marked IsLogging; the service starts
            // the others it adds.
            if (_loggingGroupConfiguration.IsLogging)
            {
                StartLogging();
            }
            StartLogIntervalTimer();
            // The storage timer starts even when the interval timer was skipped, and then only
            // ever finds an empty queue.
            StartLogStorageIntervalTimer();

        }

        private void SetDataLogSettings(DataLogSettings dataLogSettings)
        {
            // Device entries are built only for file storage; for database storage the list stays
            // empty and no devices are added.
            List<DeviceLogConfiguration> deviceLogConfigurations = new List<DeviceLogConfiguration>();
            foreach (TagId item in _loggingGroupConfiguration.TagIDs)
            {
                //For File Storage
                if (_loggingGroupConfiguration.StorageConfiguration.IsFileStorage)
                {
                    TagLogConfiguration tagLogConfiguration = new TagLogConfiguration(true, item.ToString(), ValueCaptureStrategies.Continuous.ToString(), TimeSpan.MinValue, "", "");
                    // The first tag opens a new device entry; each later tag joins the entry with
                    // its device name or opens a new one. Example: tags from devices A, B, A give
                    // entry A with two tags and entry B with one.
                    if (deviceLogConfigurations.Count == 0)
                    {
                        DeviceLogConfiguration deviceLogConfiguration = new DeviceLogConfiguration(item.DeviceName, true, "", new TimeSpan());
                        deviceLogConfiguration.AddTag(tagLogConfiguration);
                        deviceLogConfigurations.Add(deviceLogConfiguration);
                    }
                    else
                    {
                        // The match uses the exact device name, so each tag joins its own device's group.
                        DeviceLogConfiguration deviceLogConfiguration = deviceLogConfigurations.Where(x => x.DeviceName == item.DeviceName).FirstOrDefault();
                        if(deviceLogConfiguration != null)
                        {
                            deviceLogConfiguration.AddTag(tagLogConfiguration);
                        }
                        else
                        {
                            DeviceLogConfiguration deviceLogConfiguration1  = new DeviceLogConfiguration(item.DeviceName, true, "", new TimeSpan());
                            deviceLogConfiguration1.AddTag(tagLogConfiguration);
                            deviceLogConfigurations.Add(deviceLogConfiguration1);
                        }
                    }
                }
            }
            foreach (DeviceLogConfiguration idevicelogconfig in deviceLogConfigurations)
            {
                dataLogSettings.AddDevice(idevicelogconfig);
            }
        }

        private void StartLogIntervalTimer()
        {
            // A zero or negative interval skips this timer, so no samples are ever queued.
            if (_logIntervalInMilliSeconds > 0)
            {
                // AutoReset keeps its default, so the timer fires every interval rather than once.
                _logIntervalTimer = new Timer(_logIntervalInMilliSeconds);
                _logIntervalTimer.Elapsed += LogIntervalTimerElapsed;
                 _logIntervalTimer.Enabled = true;
                _logIntervalTimer.Start();
            }
        }

        private void StopLogIntervalTimer()
        {
            if (_logIntervalTimer != null)
            {
                _logIntervalTimer.Stop();
                _logIntervalTimer.Enabled = false;
                _logIntervalTimer.Elapsed -= LogStorageIntervalTimerElapsed;
                _logIntervalTimer.Dispose();
                _logIntervalTimer = null;
            }
        }

        private void LogIntervalTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (IsLogging)
                {
                    // Example: three tags on a one-second interval queue three samples per tick,
                    // about fifteen per five-second flush.
                    foreach (TagId key in _tagIDs)
                    {
                        if (_tagValueDictionary.Keys.Contains(key))
                        {
                            // Every sample in a tick gets the same current local time, not the
                            // time the tag last changed.
                            AddLoggedDataToQueue(key, _tagValueDictionary[key], DateTime.Now);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorLogService.Error(this.GetType(), "Error when logging", exception);
            }
        }

        private void AddLoggedDataToQueue(TagId key, object value, DateTime dt)
        {
            // Null values are skipped; a value whose text does not parse as a double is still
            // queued, but with Value left unset.
            if (value != null)
            {
                DataTag dataTag = new DataTag()
                {
                    DateTime = dt,
                    DeviceName = key.DeviceName,
                    TagName = key.TagName
                };
                double resultValue;
                // Parsing goes through ToString under the current culture, so numeric values and
                // numeric strings both pass.
                if (double.TryParse(value.ToString(), out resultValue))
                {
                    dataTag.Value = resultValue;
                }

                _loggedDataTags.Enqueue(dataTag);
            }
        }

        private void StartLogStorageIntervalTimer()
        {
            // The flush period is fixed at five seconds, whatever the group's sampling interval
            // is.
            TimeSpan TotalSecondsInterval = TimeSpan.FromSeconds(5);
            _logStorageIntervalTimer = new Timer(TotalSecondsInterval.TotalMilliseconds);
            _logStorageIntervalTimer.Elapsed += LogStorageIntervalTimerElapsed;
            _logStorageIntervalTimer.Enabled = true;
            _logStorageIntervalTimer.Start();
        }

        private void StopLogStorageIntervalTimer()
        {
            if (_logStorageIntervalTimer != null)
            {
                _logStorageIntervalTimer.Stop();
                _logStorageIntervalTimer.Enabled = false;
                _logStorageIntervalTimer.Elapsed -= this.LogIntervalTimerElapsed;
                _logStorageIntervalTimer.Dispose();
                _logStorageIntervalTimer = null;
            }
        }

        private void LogStorageIntervalTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Flushing also depends on IsLogging, so samples queued before StopLogging stay in the
            // queue until logging resumes or the strategy is disposed.
            if (IsLogging)
            {
                WriteToStorage();
            }
        }

        private void WriteToStorage()
        {
            try
            {
                Queue<DataTag> datatags = new Queue<DataTag>();
                // Nothing is sent to the logger when the queue is empty, so empty batches are
                // never logged.
                if (_loggedDataTags.Count > 0)
                {
                    // Dequeuing until TryDequeue fails also picks up samples added by the interval
                    // timer while this loop runs.
                    while (true)
                    {
                        DataTag datatag;
                        if (!_loggedDataTags.TryDequeue(out datatag))
                        {
                            break;
                        }
                        datatags.Enqueue(datatag);
                    }
                    _dataLogger.Log(datatags);
                }
            }
            catch (Exception exception)
            {
                // A failed write is logged, and the batch already dequeued is not put back.
                ErrorLogService.Error(this.GetType(), "Error writing to storage", exception);
            }
        }


        #endregion Private Methods

    }
}

/*
 * Samples a configured set of tags at a fixed interval and hands each batch to a data logger. The
 * constructor resolves the settings, the database service and the tag store through the service
 * locator, builds the tag list and interval from LogSettings, and then picks a logger for the
 * configured storage. StartLogging, which is protected and so is called by derived classes, starts
 * a periodic multimedia timer. On each tick every tag is read, each value becomes a DataTag record
 * on a concurrent queue and raises TagLogged, and the queue is then drained into one batch for the
 * logger. UpdateSettings re-reads the same LogSettings object, so changes must be made to that
 * instance before it is called.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.DALTATO.Common;
using DalneTec.DALTATO.Common.EntityDataModel;
using DalneTec.Tags;
using DataTag = DalneTec.DALTATO.Common.EntityDataModel.DataTag;

namespace DalneTec.Processors.Logging
{
    public class LogProcess : IDisposable
    {
        #region Members

        /// <summary>
        /// Copy of the tag IDs from LogSettings, taken by the last InitializeTagsToLog;
        /// UpdateSettings compares it with the live settings to detect added or removed tags.
        /// </summary>
        private List<TagId> _tagIDs;
        private TagStore _tagStore;
        protected SettingsBase _settings;
        protected LogSettings _logSettings;
        /// <summary>
        /// Buffer between reading tags and the logger; it is filled and drained within one timer
        /// tick and emptied whenever the tag set is reinitialised.
        /// </summary>
        private ConcurrentQueue<DataTag> _loggedDataTags;
        private IDataLogger _dataLogger;
        private DataBaseService _dataBaseService;
        /// <summary>
        /// These three fields hold the storage configuration the current logger was built from;
        /// UpdateSettings compares them with LogSettings to decide whether to build a new logger.
        /// </summary>
        private string _storageType;
        private string _storageSubType;
        private string _filePath;
        /// <summary>
        /// The 1000 ms default is overwritten by InitializeTagsToLog in the constructor before any
        /// timer can start.
        /// </summary>
        private int _logIntervalInMilliSeconds = 1000;
        private MultiMediaTimer _multiMediaTimer;

        public event EventHandler<TagLogEventArgs> TagLogged;

        #endregion

        #region Constructor

        public LogProcess(LogSettings logSettings)
        {
            _logSettings = logSettings;
            // The services must be resolved before InitializeStorage runs, because it reads
            // _settings and calls _dataBaseService.
            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
            _dataBaseService = ServiceLocator.Current.GetInstance<DataBaseService>();
            _tagStore = ServiceLocator.Current.GetInstance<TagStore>();


            // Created before InitializeTagsToLog because that method drains this queue.
            _loggedDataTags = new ConcurrentQueue<DataTag>();
            InitializeTagsToLog();
            InitializeStorage();
        }
        #endregion

        #region Properties
        public bool IsLogging { get; set; }
        public bool IsPaused { get; set; }
        public LogSettings LogSettings { get { return _logSettings; } }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Does nothing if logging is already on, so StatusChanged is raised only on a real
        /// transition.
        /// </summary>
        protected void StartLogging()
        {
            if (!IsLogging)
            {
                IsLogging = true;
                StartMultiMediaTimer();
                FireStatusChanged();
            }
        }

        protected void StopLogging()
        {
            if (IsLogging)
            {
                IsLogging = false;
                StopMultiMediaTimer();
                FireStatusChanged();
            }
        }
        #endregion

        #region Events

        public event EventHandler<EventArgs> StatusChanged;

        #endregion

        #region Control Process

        /// <summary>
        /// Pausing leaves the timer running; ticks still fire but skip both reading tags and
        /// calling the logger.
        /// </summary>
        public void PlayLogging()
        {
            IsPaused = false;
            FireStatusChanged();
        }

        public void PauseLogging()
        {
            IsPaused = true;
            FireStatusChanged();
        }

        #endregion

        #region Private Methods

        private void InitializeTagsToLog()
        {
            _tagIDs = new List<TagId>();
            // Drops records left over from the previous tag set so they are not written after a
            // restart.
            while (_loggedDataTags.TryDequeue(out DataTag _)) { }
            foreach (var triggerSetting in _logSettings.TagIDs)
            {
                _tagIDs.Add(triggerSetting);
            }
            // The cast truncates fractions, e.g. 250.7 ms becomes a 250 ms period.
            _logIntervalInMilliSeconds = (int)_logSettings.TimeSpanFrequency.TotalMilliseconds;
        }

        private void InitializeStorage()
        {
            // File storage takes its sub-type and path from this log group's own configuration.
            // Any other storage uses the application-wide StorageType and leaves _filePath
            // unchanged.
            if (_logSettings.LogStorageConfiguration.LogStorage == LogStorageType.File)
            {
                _storageSubType = _logSettings.LogStorageConfiguration.FileType;
                _filePath = _logSettings.LogStorageConfiguration.FilePath;
            }
            else
            {
                _storageSubType = _settings.DataManagementSettings.StorageType;
            }
            _storageType = _logSettings.LogStorageConfiguration.LogStorage.ToString();
            _dataLogger = _dataBaseService.GetLoggingInstance(_storageSubType, _logSettings);
        }

        /// <summary>
        /// While logging, it restarts only if the tags, the interval or the storage changed. A
        /// restart stops the timer, rebuilds the affected parts and starts a new timer with the
        /// current interval. When not logging, it always rebuilds both the tags and the storage.
        /// </summary>
        public virtual void UpdateSettings()
        {
            if (IsLogging)
            {
                bool restartStorage = false;
                bool restartTags = false;
                // Tags match on DeviceName and TagName. For example, settings [A/t1, A/t2] against
                // current [A/t1, B/t3] give A/t2 as added and B/t3 as removed; a change in order
                // alone causes no restart.
                var addedTriggers =
                    _logSettings.TagIDs.Where(x => !_tagIDs.Any(y => x.DeviceName == y.DeviceName && x.TagName == y.TagName)).ToList();
                var removedTriggers =
                    _tagIDs.Where(x => !_logSettings.TagIDs.Any(y => x.DeviceName == y.DeviceName && x.TagName == y.TagName)).ToList();

                if ((addedTriggers != null && addedTriggers.Count > 0) ||
                    (removedTriggers != null && removedTriggers.Count > 0))
                {
                    restartTags = true;
                }

                if (_logIntervalInMilliSeconds != _logSettings.TimeSpanFrequency.TotalMilliseconds)
                {
                    restartTags = true;
                }

                // The file type and path are compared only when the new storage is File.
                if (_logSettings.LogStorageConfiguration.LogStorage == LogStorageType.File)
                {
                    if (_storageSubType != _logSettings.LogStorageConfiguration.FileType ||
                        _filePath != _logSettings.LogStorageConfiguration.FilePath)
                    {
                        restartStorage = true;
                    }
                }

                // Switching between storage kinds, e.g. from File to database, rebuilds the logger
                // even when the sub-type string is the same.
                if (_storageType != _logSettings.LogStorageConfiguration.LogStorage.ToString())
                {
                    restartStorage = true;
                }

                if (restartTags || restartStorage)
                {
                    // The timer is stopped first so StartLogging builds a new one with the updated
                    // interval; stop and start each raise StatusChanged, so a restart gives two
                    // notifications.
                    StopLogging();
                    if (restartTags)
                    {
                        InitializeTagsToLog();
                    }

                    if (restartStorage)
                    {
                        InitializeStorage();
                    }


                    StartLogging();
                }

            }
            else
            {
                InitializeTagsToLog();
                InitializeStorage();
            }
        }

        /// <summary>
        /// Picks a path by runtime type: a collection yields one record per sample with that
        /// sample's own timestamp, a single TimedDouble is stamped with the current time, and any
        /// other value is stamped now with the Value data context.
        /// </summary>
        private void AddLogDataToQueue(TagId key, object value)
        {
            if (value is TimedDoubleCollection doubleCollection)
            {
                AddTimedDoubleCollectionToQueue(key, doubleCollection);
            }
            else if (value is TimedDouble timedDouble)
            {
                AddTimedDoubleToQueue(key, timedDouble);
            }
            else
            {
                AddLoggedDataToQueue(key, value, DateTime.Now);
            }
        }

        private void AddTimedDoubleCollectionToQueue(TagId key, TimedDoubleCollection collection)
        {
            foreach (var timedDouble in collection.Values)
            {
                if (timedDouble.IsValid)
                {
                    AddLoggedDataToQueue(key, timedDouble.Value, timedDouble.TimeStamp, timedDouble.DataContext);
                }
                else
                {
                    // An invalid sample is queued as "-", which does not parse as a double, so its
                    // record is enqueued with Value left unset.
                    AddLoggedDataToQueue(key, "-", timedDouble.TimeStamp);
                }
            }
        }

        private void AddTimedDoubleToQueue(TagId key, TimedDouble timedDouble)
        {
            if (timedDouble.IsValid)
            {
                AddLoggedDataToQueue(key, timedDouble.Value, DateTime.Now, timedDouble.DataContext);
            }
            else
            {
                AddLoggedDataToQueue(key, "-", DateTime.Now);
            }
        }

        /// <summary>
        /// A null value is dropped completely: no record is queued and TagLogged is not raised.
        /// </summary>
        private void AddLoggedDataToQueue(TagId key, object value, DateTime dt,
                TagDataContext tagDataContext = DALTATO.Common.TagDataContext.Value)
        {
            // Log the value to the queue
            if (value != null)
            {
                var loggedData = new DataTag { DateTime = dt, DeviceName = key.DeviceName, TagName = key.TagName };
                loggedData.DataContext = Convert.ToInt16(tagDataContext);
                // Non-numeric text such as "abc" still produces a record without a Value, while
                // "3.5" gives 3.5; parsing follows the current culture.
                if (double.TryParse(value.ToString(), out double dValue))
                {
                    loggedData.Value = dValue;
                }
                _loggedDataTags.Enqueue(loggedData);

                // Raised synchronously on the timer's thread, once per queued record.
                FireTagLogged(_tagStore.GetTag(key));
            }

        }

        private void FireStatusChanged()
        {
            StatusChanged?.Invoke(this, new EventArgs());
        }

        private void FireTagLogged(Tag tag)
        {
            TagLogged?.Invoke(this, new TagLogEventArgs(tag));
        }

        private void StartMultiMediaTimer()
        {
            // Any existing timer is disposed first, so the null check always passes and the new
            // timer picks up the current _logIntervalInMilliSeconds.
            StopMultiMediaTimer();
            if (_multiMediaTimer == null)
            {
                _multiMediaTimer = new MultiMediaTimer
                {
                    Mode = DalneTec.DALTATO.Common.TimerMode.Periodic,
                    Period = (int)_logIntervalInMilliSeconds,
                    Resolution = 1
                };
                _multiMediaTimer.Tick += MultiMediaTimerTick;
                _multiMediaTimer.Start();
            }
        }

        private void StopMultiMediaTimer()
        {
            if (_multiMediaTimer != null)
            {
                _multiMediaTimer.Stop();
                // The handler is detached before Dispose so a stopped timer keeps no reference to
                // this process.
                _multiMediaTimer.Tick -= MultiMediaTimerTick;
                _multiMediaTimer.Dispose();
                _multiMediaTimer = null;
            }
        }

        private void MultiMediaTimerTick(object sender, EventArgs e)
        {
            try
            {
                if (!IsPaused)
                {
                    if (_tagIDs.Count > 0)
                    {
                        // Loops over a copy so that clearing or replacing _tagIDs, as Dispose and
                        // InitializeTagsToLog do, cannot disturb the enumeration mid-tick.
                        var tagIDs = _tagIDs.ToList();
                        foreach (var key in tagIDs)
                        {
                            var val = _tagStore.ReadTagValue<object>(key);
                            AddLogDataToQueue(key, val);
                        }
                    }

                    // Drains everything queued so far into one batch; the logger is called even
                    // with an empty batch, e.g. when no tags are configured.
                    Queue<DataTag> records = new Queue<DataTag>();
                    while (_loggedDataTags.TryDequeue(out DataTag record))
                    {
                        records.Enqueue(record);
                    }

                    _dataLogger.Log(records);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the timer keeps firing and the next
                // tick tries again; records already drained into the failed batch are not queued
                // again.
                ErrorLogService.Error(GetType(), "Error in MultiMediaTimerTick", ex, nameof(MultiMediaTimerTick));
            }
        }

        #endregion

        #region IDisposable members

        /// <summary>
        /// StopLogging disposes the timer and raises StatusChanged if logging was on; the second
        /// StopMultiMediaTimer call does nothing once the timer is null.
        /// </summary>
        public virtual void Dispose()
        {
            _tagIDs.Clear();
            StopLogging();
            StopMultiMediaTimer();
        }

        #endregion IDisposable members

    }
}

/*
 * Reads the configured tag values on a timer, turns them into DataTag records and passes each
 * batch to a file or SQL Server data logger chosen from the log settings. The constructor resolves
 * the settings, the database service and the tag store through the service locator. It then parses
 * the file-name tag, copies the tag list and interval, and creates the logger, in that order,
 * because storage setup reads the parsed file-name tag. StartLogging and StopLogging own the
 * timers and IsLogging, while PlayLogging and PauseLogging only toggle IsPaused, which every tick
 * checks first. Each tick queues values into a concurrent queue, drains it into one batch and logs
 * it; batches that fail with InvalidOperationException are put back and retried up to a limit.
 * Status, logged tags and errors reach subscribers through the three events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Logging;
using DalneTec.Common.Model;
using DalneTec.Common.Settings;
using DalneTec.Common.Timer;
using DalneTec.DataLoggers.Csv;
using DalneTec.Tags;
using IDataLogger = DalneTec.Common.Logging.IDataLogger;
using DalneTec.Processors.Resources;

namespace DalneTec.Processors.Logging
{
    /// <summary>
    /// Log Process Base class
    /// </summary>
    public class LogProcessBase : IDisposable
    {
        #region Protected and Private Variables

        /// <summary>
        /// Copy of the configured tag IDs taken by InitializeTagsToLog; TimerTick reads these tags,
        /// and UpdateSettings compares this copy with _logSettings.TagIDs to find added or removed
        /// tags.
        /// </summary>
        protected List<TagId> _tagIDs;

        protected SettingsBase _settings;

        /// <summary>
        /// Live settings object; UpdateSettings detects changes by comparing it with the cached
        /// copies held in _tagIDs, _logIntervalInMilliSeconds, _storageSubType, _filePath and
        /// _isIncludeTagValueInFileName.
        /// </summary>
        protected LogSettings _logSettings;

        private readonly TagStore _tagStore;

        /// <summary>
        /// Hand-off between the Add*ToQueue methods and the batch drained in TimerTick; failed
        /// database batches are put back here, and InitializeTagsToLog empties it.
        /// </summary>
        private readonly ConcurrentQueue<DataTag> _loggedDataTags;

        /// <summary>
        /// Replaced on every InitializeStorage call; a file logger that implements IFileSystem is
        /// also initialized with the log settings.
        /// </summary>
        private IDataLogger _dataLogger;

        private readonly DataBaseService _dataBaseService;

        /// <summary>
        /// For file storage, the configured FileType, or "AlarmCSV" in alarmed mode; for database
        /// storage, the name of StorageType.SQLServer.
        /// </summary>
        private string _storageSubType;

        /// <summary>
        /// Path cached by InitializeStorage for file storage so that UpdateSettings can see a path
        /// change.
        /// </summary>
        private string _filePath;

        /// <summary>
        /// Only one of the two timers exists at a time; StartTimers chooses between them by
        /// interval.
        /// </summary>
        private MultiMediaTimer _multiMediaTimer;

        private System.Timers.Timer _timer;

        /// <summary>
        /// Set only when the tag value is to be included in the file name and a name is configured;
        /// otherwise it keeps its earlier value, which may be null.
        /// </summary>
        protected TagId _tagNameForFileName;

        protected string _tagValueForFileName;

        /// <summary>
        /// Cached copy of the setting, compared by UpdateSettings to detect a change.
        /// </summary>
        protected bool _isIncludeTagValueInFileName;

        /// <summary>
        /// Maximum number of database retry attempts
        /// </summary>
        private const int MaxDatabaseRetries = 10;

        /// <summary>
        /// Counter for consecutive database errors
        /// </summary>
        private int _databaseErrorCount;

        /// <summary>
        /// Flag to track if we've already notified about final database error
        /// </summary>
        private bool _databaseErrorNotified;

        /// <summary>
        /// Tag Logged Event
        /// </summary>
        public event EventHandler<TagLogEventArgs> TagLogged;

        /// <summary>
        /// Logging Status Changed Event
        /// </summary>
        public event EventHandler<EventArgs> StatusChanged;

        /// <summary>
        /// File Error Event
        /// </summary>
        public event EventHandler<string> FileErrorOccurred;
        #endregion

        #region Private Variables
        
        /// <summary>
        /// Overwritten by InitializeTagsToLog from TimeSpanFrequency, cut to whole milliseconds; a
        /// frequency of 2.5 seconds gives 2500, and the value decides which timer StartTimers uses.
        /// </summary>
        private int _logIntervalInMilliSeconds = 1000; // 1000 ms default
        
        /// <summary>
        /// Keeps the missing-write-access message to one per run of failed starts; a successful
        /// start sets it back to true.
        /// </summary>
        private bool _errorMsgFirstInstance = true;
        #endregion
        
        /// <summary>
        /// Initializes a new instance of the <see cref="LogProcessBase"/> class.
        /// </summary>
        /// <param name="logSettings">The log settings.</param>
        public LogProcessBase(LogSettings logSettings)
        {
            _logSettings = logSettings;
            // ServiceLocator.Current has to be set up with these types before any log process is
            // constructed.
            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
            _dataBaseService = ServiceLocator.Current.GetInstance<DataBaseService>();
            _tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            _loggedDataTags = new ConcurrentQueue<DataTag>();

            // The file-name tag must be parsed before InitializeStorage, which reads it to fill
            // TagValueForFileName.
            InitializeTagValueInFileName();
            InitializeTagsToLog();
            InitializeStorage();
        }

        #region Public Properties

        /// <summary>
        /// Return true if tags selected for logging exists in tag file
        /// </summary>
        public bool IsValid
        {
            get
            {
                // True when no tags are configured, or when at least one configured tag exists in
                // the store; with three tags of which only one is found, the process still counts
                // as valid.
                return _logSettings.TagIDs.Count == 0 || _logSettings.TagIDs.Any(x => _tagStore.GetTag(x) != null);
            }
        }

        /// <summary>
        /// Logging Status
        /// </summary>
        public bool IsLogging { get; set; }

        /// <summary>
        /// Pause logging
        /// </summary>
        public bool IsPaused { get; set; }


        public LogSettings LogSettings
        {
            get { return _logSettings; }
        }

        #endregion

        /// <summary>
        /// Start the logging depending on log mode
        /// </summary>
        protected void StartLogging()
        {
            // A new start retries the database; the final database error notice is not repeated
            // until a successful log clears its flag.
            if (IsValid && _logSettings.HasFileWriteAccess)
            {
                // A start on a running process does nothing, so the timers are not restarted.
                if (!IsLogging)
                {
                    // Clears the pause so the first tick logs; PlayLogging raises StatusChanged
                    // itself, and a second StatusChanged follows once the timers run.
                    PlayLogging();

                    _errorMsgFirstInstance = true;
                    _databaseErrorCount = 0;
                    IsLogging = true;

                    // Uses _logIntervalInMilliSeconds, so InitializeTagsToLog must already have
                    // run.
                    StartTimers();
                    FireStatusChanged();
                }
            }
            else
            {
                if (!_logSettings.HasFileWriteAccess && _errorMsgFirstInstance)
                {
                    _errorMsgFirstInstance = false;
                    // Joins the access-path and drive-error resource strings, filled with the
                    // configured file path and the description of the log mode.
                    string errMessage = string.Format(StringResources.DataLogging_AccessPath, _logSettings.LogStorageConfiguration.FilePath) + ", " + string.Format(StringResources.DataLogging_DriveError, Helper.GetEnumDescription(_logSettings.LogMode));
                    FireErrorOccurred(errMessage);
                }
                // On failure the process is both stopped and paused; StopLogging raises
                // StatusChanged only if it was logging, PauseLogging raises it every time, and a
                // later successful start clears the pause through PlayLogging.
                StopLogging();
                PauseLogging();
            }
        }
        /// <summary>
        /// Stop the logging
        /// </summary>
        protected void StopLogging()
        {
            // A second stop does nothing and raises no event.
            if (IsLogging)
            {
                IsLogging = false;
                StopTimers();
                FireStatusChanged();
            }
        }
        /// <summary>
        /// Play the Log Process
        /// </summary>
        public void PlayLogging()
        {
            // Without valid tags the pause flag stays as it is and no event is raised.
            if (IsValid)
            {
                IsPaused = false;
                FireStatusChanged();
            }
        }

        /// <summary>
        /// Pause the Log Process
        /// </summary>
        public void PauseLogging()
        {
            // Raises StatusChanged even when the process is already paused.
            IsPaused = true;
            FireStatusChanged();
        }

        /// <summary>
        /// Initializes the tag value in file name to be included in the file name.
        /// </summary>
        private void InitializeTagValueInFileName()
        {
            _isIncludeTagValueInFileName = _logSettings.IsIncludeTagValueInFileName;
            // If the option is on but the name is empty, _tagNameForFileName keeps whatever it
            // held before.
            if (_isIncludeTagValueInFileName && !string.IsNullOrEmpty(_logSettings.TagNameForFileName))
            {
                _tagNameForFileName = TagId.TagIdFromString(_logSettings.TagNameForFileName);
            }
        }

        /// <summary>
        /// Initializes a list of tags whose values are logged.
        /// </summary>
        private void InitializeTagsToLog()
        {
            // Rebuilt on each call, and the pending queue is drained as well, so values queued
            // under the old settings are discarded and never written.
            _tagIDs = new List<TagId>();
            while (_loggedDataTags.TryDequeue(out DataTag result)) ;
            foreach (var tagId in _logSettings.TagIDs)
            {
                _tagIDs.Add(tagId);
            }

            // A cast to int truncates fractional milliseconds, so 1000.9 ms becomes 1000.
            _logIntervalInMilliSeconds = (int)_logSettings.TimeSpanFrequency.TotalMilliseconds;
        }

        /// <summary>
        /// Initializes the storage.
        /// </summary>
        protected void InitializeStorage()
        {
            // Any storage type other than FileStorage is handled as SQL Server database storage.
            if (_logSettings.LogStorageConfiguration.LogStorage == LogStorageType.FileStorage)
            {
                _storageSubType = _logSettings.LogStorageConfiguration.FileType;
                if (_logSettings.LogMode == LogType.Alarmed)
                {
                    // Alarmed mode overrides the configured file type.
                    _storageSubType = "AlarmCSV";
                }
                _filePath = _logSettings.LogStorageConfiguration.FilePath;
                // The database service supplies the logger instance for the chosen subtype.
                _dataLogger = _dataBaseService.GetLoggingFileInstance(_storageSubType);

                if (_dataLogger is IFileSystem fs)
                {
                    // The current value of the file-name tag is stored in the settings before
                    // fs.Initialize receives them.
                    if(_isIncludeTagValueInFileName && _tagNameForFileName != null)
                    {
                        _logSettings.TagValueForFileName = ProcessHelper.GetTagValueAsString(_tagNameForFileName);

                    }
                    fs.Initialize(_logSettings);
                }
            }
            else
            {
                _storageSubType = StorageType.SQLServer.ToString();
                _dataLogger = _dataBaseService.GetLoggingDBInstance(_storageSubType);
            }
        }

        /// <summary>
        /// Updates the settings.
        /// </summary>
        public virtual void UpdateSettings()
        {
            // While logging, the process restarts only on a real change; while stopped, it always
            // reinitializes from the current settings.
            if (IsLogging)
            {
                var isSettingsChanged = false;

                // Tags are matched by DeviceName and TagName, not by reference; old [A.T1, A.T2]
                // and new [A.T2, B.T3] give added [B.T3] and removed [A.T1].
                var addedTags = _logSettings.TagIDs.Where(x => !_tagIDs.Any(y => x.DeviceName == y.DeviceName && x.TagName == y.TagName)).ToList();
                var removedTags = _tagIDs.Where(x => !_logSettings.TagIDs.Any(y => x.DeviceName == y.DeviceName && x.TagName == y.TagName)).ToList();
                if ((addedTags != null && addedTags.Count > 0 ) || ((removedTags != null && removedTags.Count > 0)))
                {
                    isSettingsChanged = true;
                }

                // Compares the cached int with the double TotalMilliseconds, so a cached 1000
                // equals 1000.0, but a fractional frequency such as 1000.5 always differs from its
                // truncated copy.
                if (_logIntervalInMilliSeconds != _logSettings.TimeSpanFrequency.TotalMilliseconds)
                {
                    isSettingsChanged = true;
                }
                if (_logSettings.LogStorageConfiguration.LogStorage == LogStorageType.FileStorage)
                {
                    // A change of file type or file path for file storage.
                    if ((_storageSubType != _logSettings.LogStorageConfiguration.FileType) || (_filePath != _logSettings.LogStorageConfiguration.FilePath))
                    {
                        isSettingsChanged = true;
                    }
                }
                if (_logSettings.LogStorageConfiguration.LogStorage == LogStorageType.DatabaseStorage)
                {
                    // A switch from file storage to database storage, seen through the cached
                    // subtype.
                    if (_storageSubType != StorageType.SQLServer.ToString())
                    {
                        isSettingsChanged = true;
                    }
                }

                // The option was turned on or off, or while it is on, the configured name differs
                // from the string form of the cached TagId.
                if (_logSettings.IsIncludeTagValueInFileName != _isIncludeTagValueInFileName || (_logSettings.IsIncludeTagValueInFileName && _logSettings.TagNameForFileName != _tagNameForFileName?.ToString() ))
                {
                    isSettingsChanged = true;
                }
                if (isSettingsChanged)
                {
                    // The timers stop before the tag list, queue and logger are replaced, and
                    // StartLogging then checks validity and write access again.
                    StopLogging();
                    InitializeFileName();
                    StartLogging();
                }
            }
            else
            {
                // A stopped process is reinitialized unconditionally, so the next start uses the
                // current settings.
                InitializeFileName();
            }
        }

        /// <summary>
        /// Re-parses the file-name tag only when the option is on, then rebuilds the tag list and
        /// storage in the same order as the constructor.
        /// </summary>
        private void InitializeFileName()
        {
            if (_logSettings.IsIncludeTagValueInFileName)
            {
                InitializeTagValueInFileName();
            }
            InitializeTagsToLog();
            InitializeStorage();
        }

        /// <summary>
        /// Adds the log data to queue.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        private void AddLogDataToQueue(TagId key, object value)
        {
            // Dispatches on the runtime type: collections are queued per sample, single
            // TimedDouble values by themselves, and any other value, raw and stamped with the
            // current time.
            if (value is TimedDoubleCollection)
            {
                AddTimedDoubleCollectionToQueue(key, (TimedDoubleCollection) value);
            }
            else if (value is TimedDouble)
            {
                AddTimedDoubleToQueue(key, (TimedDouble) value);
            }
            else
            {
                // GetTag returns null for an unknown id; the default data context is used then.
                var tag = _tagStore.GetTag(key);
                AddLoggedDataToQueue(key, value, DateTime.Now, tag?.DataContext ?? TagDataContext.Unknown);
            }
        }

        /// <summary>
        /// Adds the TimedDoubleCollection to queue.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="collection">The collection.</param>
        private void AddTimedDoubleCollectionToQueue(TagId key, TimedDoubleCollection collection)
        {
            // Each sample keeps its own timestamp and data context.
            foreach (var item in collection.Values)
            {
                // push invalid value as null.
                if (item.IsValid)
                {
                    AddLoggedDataToQueue(key, item.Value, item.TimeStamp, item.DataContext);
                }
                else
                {
                    // "-" fails double.TryParse later, so the record is queued with Value left
                    // unset and DataContext Unknown.
                    AddLoggedDataToQueue(key, "-", item.TimeStamp);
                }
            }
        }

        /// <summary>
        /// Adds the TimedDouble to queue.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="timedDouble">The timed double.</param>
        private void AddTimedDoubleToQueue(TagId key, TimedDouble timedDouble)
        {
            // push invalid value as null.
            if (timedDouble.IsValid)
            {
                // Stamped with the current time rather than with a timestamp from the TimedDouble.
                AddLoggedDataToQueue(key, timedDouble.Value, DateTime.Now, timedDouble.DataContext);
            }
            else
            {
                AddLoggedDataToQueue(key, "-", DateTime.Now);
            }
        }

        /// <summary>
        /// Adds the log data to queue.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <param name="dt">The dt.</param>
        private void AddLoggedDataToQueue(TagId key, object value, DateTime dt, TagDataContext tagDataContext = TagDataContext.Unknown)
        {
            // A null value, such as a failed tag read, is dropped and raises no TagLogged event.
            if (value != null)
            {
                var dataTag = new DataTag()
                {
                    DateTime = dt,
                    DeviceName = key.DeviceName,
                    TagName = key.TagName,
                 DataContext = Convert.ToInt16(tagDataContext),
                };
                // Value is parsed from the string form; a non-numeric value such as "-" or "True"
                // leaves Value unset, but the record is still queued.
                if (double.TryParse(value.ToString(), out double valueOut))
                {
                    dataTag.Value = valueOut;
                }

                _loggedDataTags.Enqueue(dataTag);
                // TagLogged is raised once per queued record; because GetTag can return null, the
                // event's Tag may be null.
                FireTagLogged(_tagStore.GetTag(key));
            }
        }
        #region Event Handling Methods
        /// <summary>
        /// Fires the status changed event.
        /// </summary>
        private void FireStatusChanged()
        {
            // Handlers run on the calling thread, which for ticks is the timer's thread.
            StatusChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Fires the tag logged event.
        /// </summary>
        /// <param name="tag"></param>
        private void FireTagLogged(Tag tag)
        {
            TagLogged?.Invoke(this, new TagLogEventArgs(tag));
        }
        #endregion
        #region Background timer control and handling methods
        /// <summary>
        /// Starts the timers.
        /// </summary>
        private void StartTimers()
        {
            // Stops any running timer first so that a restart never leaves two timers firing.
            StopTimers();
            // For smaller interval use multi media timer
            if (_logIntervalInMilliSeconds < (60 * 1000)) // less than one minute
            {
                // Intervals under 60000 ms use the periodic multimedia timer with 1 ms resolution;
                // the 1000 ms default lands here, while 300000 ms uses System.Timers.Timer.
                _multiMediaTimer = new MultiMediaTimer { Mode = TimerMode.Periodic, Period = _logIntervalInMilliSeconds, Resolution = 1 };
                _multiMediaTimer.Tick += TimerTick;
                _multiMediaTimer.Start();
            }
            else // use regular timer
            {
                // System.Timers.Timer fires repeatedly because AutoReset defaults to true.
                _timer = new System.Timers.Timer { Interval = _logIntervalInMilliSeconds };
                _timer.Elapsed += TimerTick;
                _timer.Start();
            }
        }

        /// <summary>
        /// Stops the timers.
        /// </summary>
        private void StopTimers()
        {
            if (_multiMediaTimer != null)
            {
                _multiMediaTimer.Stop();
                // A new delegate for the same target and method is equal to the one added, so this
                // removes the handler.
                _multiMediaTimer.Tick -= new EventHandler(TimerTick);
                _multiMediaTimer.Dispose();
                // Setting the field to null lets StartTimers and later StopTimers calls see that
                // no timer is active.
                _multiMediaTimer = null;
            }
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Elapsed -= TimerTick;
                _timer.Dispose();
                _timer = null;
            }
        }

        private void TimerTick(object sender, EventArgs e)
        {
            try
            {
                // While paused, nothing is read and records already queued stay in the queue until
                // a later unpaused tick.
                if (IsPaused)
                    return;

                if (_tagIDs.Count > 0)
                {
                    // Works on a copy of the list, so replacing or clearing _tagIDs during the
                    // loop does not invalidate the enumeration.
                    foreach (var tag in _tagIDs.ToList())
                    {
                        object tagValue;
                        // A tag whose name contains "Ambient" reads the same device's
                        // "CameraTemperature" tag instead, but its value is still queued under the
                        // original tag id.
                        if (tag.TagName.Contains("Ambient"))
                        {
                            tagValue = _tagStore.ReadTagValue<object>(new TagId(tag.DeviceName, "CameraTemperature"));
                        }
                        else
                        {
                             tagValue = _tagStore.ReadTagValue<object>(tag);
                        }
                        // In alarmed mode the value is handled as a TimedDouble and filtered
                        // through ShouldLogAlarm, with a null alarm status counted as Normal; a
                        // null value goes to the else branch and is then dropped.
                        if (tagValue != null && _logSettings.LogMode == LogType.Alarmed)
                        {
                            // Adding for alarm log
                            TimedDouble tagValueAlarm = (TimedDouble)tagValue;
                            AlarmStatus alarmStatus = tagValueAlarm.AlarmStatus ?? AlarmStatus.Normal;
                            if (ShouldLogAlarm(alarmStatus))
                            {
                                AddLogDataToQueue(tag, tagValue);
                            }
                        }
                        else
                        {
                            AddLogDataToQueue(tag, tagValue);
                        }

                    }
                }

                // Drains everything into one batch, including records put back after an earlier
                // failed attempt.
                var queue = new Queue<DataTag>();

                while (_loggedDataTags.TryDequeue(out var tagValue))
                    queue.Enqueue(tagValue);

                // An empty batch skips the logger call and leaves the error counters unchanged.
                if (queue.Count > 0)
                {
                    try
                    {
                        // The error counter and the notified flag are reset together.
                        _dataLogger.Log(queue);
                        
                        // Reset database error count on successful log
                        if (_databaseErrorCount > 0 || _databaseErrorNotified)
                        {
                            _databaseErrorCount = 0;
                            _databaseErrorNotified = false;
                            ErrorLogService.Info(GetType(), "Database logging resumed successfully", nameof(TimerTick));
                        }
                    }
                    catch (InvalidOperationException dbEx)
                    {
                        // Database-specific errors (connection issues, etc.)
                        _databaseErrorCount++;
                        
                        // The message is filled with the current attempt number, the maximum and
                        // the exception message.
                        var detailedMessage = string.Format(StringResources.DataLogging_Database_Error_Message,
                            _databaseErrorCount, MaxDatabaseRetries, dbEx.Message);
                        
                        ErrorLogService.Error(GetType(), detailedMessage, dbEx, nameof(TimerTick));
                        
                        // At 10 consecutive failures the batch is dropped, and logging stops
                        // until it is started again.
                        if (_databaseErrorCount >= MaxDatabaseRetries)
                        {
                            // Final error notification after max retries
                            if (!_databaseErrorNotified)
                            {
                                // The flag ensures the final notice is sent only once until a
                                // successful log clears it.
                                _databaseErrorNotified = true;
                                var finalErrorMessage = string.Format(StringResources.DataLogging_Database_Final_Error_Message,
                                    MaxDatabaseRetries, dbEx.Message);
                                FireErrorOccurred(finalErrorMessage);
                                ErrorLogService.Error(GetType(), finalErrorMessage, dbEx, nameof(TimerTick));
                            }
                            
                            // Stop logging after max retries to prevent endless loop
                            StopLogging();
                        }
                        else
                        {
                            // Re-queue the data for retry
                            foreach (var item in queue)
                            {
                                // The batch goes back in its original order, so the next tick
                                // sends it again together with that tick's new values.
                                _loggedDataTags.Enqueue(item);
                            }
                            
                            // Show retry notification every 5th error to avoid spam
                            if (_databaseErrorCount == 1 || (_databaseErrorCount % 5) == 0)
                            {
                                // With MaxDatabaseRetries at 10 this fires on attempts 1 and 5
                                // only, because attempt 10 takes the final-error branch.
                                FireErrorOccurred(detailedMessage);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // General database errors
                        ErrorLogService.Error(GetType(), "Unexpected error in data logging", ex, nameof(TimerTick));
                        // Other exceptions raise an event every time; the batch is not put back
                        // and the retry counter is unchanged.
                        FireErrorOccurred(string.Format(StringResources.DataLogging_Error, ex.Message));
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside the logger call, such as those from reading tags, only go to the
                // error log; no event is raised.
                ErrorLogService.Error(GetType(), "Error in MultiMediaTimerTick", ex, nameof(TimerTick));
            }
        }

        public bool ShouldLogAlarm(AlarmStatus alarmStatus)
        {
            // Cleared states are always logged; with IsAlarmLoggingOnly set, only they are, and
            // otherwise any status except Normal is logged too.
            switch (alarmStatus)
            {
                case AlarmStatus.WarningCleared:
                case AlarmStatus.CriticalCleared:
                    return true;

                default:
                    return !_logSettings.IsAlarmLoggingOnly && alarmStatus is not AlarmStatus.Normal;
            }
        }

        private void FireErrorOccurred(string message)
        {
            // Carries every error message of this class, including database errors, not only file
            // errors.
            FileErrorOccurred?.Invoke(this, message);
        }
        #endregion
        #region IDisposable Members
        /// <summary>
        /// Releases resources and stops logging for the
        /// <see cref="LogProcessBase"/>.
        /// </summary>
        public virtual void Dispose()
        {
            // Once the list is cleared, any tick that still starts finds no tags to read.
            _tagIDs.Clear();
            StopLogging();
        }
        #endregion
    }
}

/*
 * Buffers tag values from the TagStore for one logging group and hands them to a data logger in
 * batches. DataLoggingStrategy subscribes this object to the TagStore and runs InitConfig.
 * InitConfig builds the tag list, looks up the trigger for a conditional group, creates the logger
 * and starts a five-second timer. OnNext filters incoming tags, by the trigger result when the
 * group is conditional, and turns each logged value into DataTag entries on a concurrent queue.
 * The timer thread drains that queue through WriteToStorage while IsLogging is true. EditLogging
 * reruns InitConfig on the same subscription, and Dispose clears the buffers, stops the timer and
 * unsubscribes.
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
    public class ConditionalDataLoggingStrategy : IDataLoggingStrategy, IObserver<Tag>, IDisposable
    {
        private TagStore _tagStore;
        private IDisposable _unsubscriber;

        /// <summary>
        /// Tags this group logs. LogData compares every incoming tag against each entry, so a TagId
        /// listed twice is queued twice per update.
        /// </summary>
        List<TagId> _tagIDs;
        /// <summary>
        /// Filled from OnNext on the TagStore's thread and drained on the timer's thread, which is
        /// why a ConcurrentQueue is used.
        /// </summary>
        ConcurrentQueue<DataTag> _loggedDataTags;

        IDataLogger _dataLogger;
        IDatabasePluginHost _databaseHost;
        SettingsBase _settings;
        Timer _logStorageIntervalTimer;

        private string _conditionId;
        private TriggerSettings _condition;
        /// <summary>
        /// Holds the result of the latest trigger-source update and is reused for every later tag
        /// until the source reports again. It starts false, so a conditional group logs nothing
        /// until the source first meets the condition.
        /// </summary>
        private bool _isConditionMet;
        private LoggingGroupConfiguration _loggingGroupConfiguration;

        public bool IsLogging { get; set; }
        public bool IsConditionalLogging { get; set; }

        /// <summary>
        /// Acts as the initializer. It must run before any other member, because it creates the
        /// lists and the subscription and then calls InitConfig, which starts the timer, and
        /// logging for a group marked IsLogging.
        /// </summary>
        public void DataLoggingStrategy(LoggingGroupConfiguration logConfiguration)
        {
            _loggingGroupConfiguration = logConfiguration;
            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();

            _tagIDs = new List<TagId>();
            _loggedDataTags = new ConcurrentQueue<DataTag>();

            _tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            // Kept so that Dispose can end the subscription; OnNext can be called from here on,
            // before InitConfig has finished.
            _unsubscriber = _tagStore.Subscribe(this);
            InitConfig();
        }

        // defer actually doing any data polling till instructed via 
        // start/ stop calls
        public void StartLogging()
        {
            IsLogging = true;
        }

        /// <summary>
        /// Only clears the flag. Entries already queued stay there, because the timer skips writing
        /// while IsLogging is false; they are written once logging resumes, or dropped by
        /// InitConfig or Dispose.
        /// </summary>
        public void StopLogging()
        {
            IsLogging = false;
        }

        /// <summary>
        /// The timer is stopped before InitConfig because InitConfig starts a new one. Logging
        /// restarts only if the group configuration has IsLogging set, and the TagStore
        /// subscription is kept.
        /// </summary>
        public void EditLogging()
        {
            StopLogging();
            StopLogStorageIntervalTimer();
            InitConfig();
        }

        public void RemoveLogging()
        {
            Dispose();
        }

        /// <summary>
        /// End-of-stream is ignored; the subscription lasts until Dispose.
        /// </summary>
        public void OnCompleted()
        {

        }

        /// <summary>
        /// Errors from the tag stream are ignored and logging state is left as it is.
        /// </summary>
        public void OnError(Exception error)
        {
            
        }

        /// <summary>
        /// Called when new data arrives from data source
        /// </summary>
        public void OnNext(Tag tag)
        {
            if (IsLogging)
            {
                // Only the trigger source tag goes through CheckCondition. Every tag is then logged
                // while the last source value met the condition. A strategy that is not
                // conditional logs without a check.
                if (IsConditionalLogging && _conditionId != null && _condition != null)
                {
                    // The trigger source is checked even when it is not one of this group's tags.
                    // In that case it changes _isConditionMet but is not itself logged by LogData.
                    if (_condition.Source == tag.Id)
                    {
                        _isConditionMet = CheckCondition(tag.GetUnconvertedValue());
                    }
                    if (_isConditionMet)
                    {
                        LogData(tag);
                    }
                }
                else
                {
                    LogData(tag);
                }
            }
        }

        /// <summary>
        /// Release resources
        /// </summary>
        public void Dispose()
        {
            // Relies on DataLoggingStrategy having run, since _tagIDs and _loggedDataTags are only
            // created there. Data still in the queue is discarded, not written.
            _tagIDs.Clear();
            while (_loggedDataTags.TryDequeue(out DataTag tag))
            {
                //just clear out de-queued items
            }

            StopLogging();
            StopLogStorageIntervalTimer();
            _databaseHost = null;

            // _unsubscriber is set to null after disposal, so a second Dispose skips this block;
            // the timer stop is also null-guarded.
            if (_unsubscriber != null)
            {
                _unsubscriber.Dispose();
                _unsubscriber = null;
            }
        }

        /// <summary>
        /// Detaches the handler before disposing and sets the field to null, so
        /// StartLogStorageIntervalTimer can create a fresh timer and repeated calls do nothing.
        /// </summary>
        private void StopLogStorageIntervalTimer()
        {
            if (_logStorageIntervalTimer != null)
            {
                _logStorageIntervalTimer.Stop();
                _logStorageIntervalTimer.Enabled = false;
                _logStorageIntervalTimer.Elapsed -= LogStorageIntervalTimerElapsed; ;
                _logStorageIntervalTimer.Dispose();
                _logStorageIntervalTimer = null;
            }
        }
        private void LogData( Tag tag )
        {
            foreach (TagId tagId in _tagIDs)
            {
                if (tag.Id == tagId)
                {
                    object value = tag.GetUnconvertedValue();

                    // A cached tag carries a batch of missed points. Its value must be a
                    // TimedDoubleCollection; any other value type is not logged at all.
                    if (tag.Status == TagStatus.CachedTag)
                    {
                        if (value is TimedDoubleCollection)
                        {
                            AddCachedDataToQueue( tagId, value as TimedDoubleCollection );                           
                        }
                    }
                    else
                    {
                        // Live values are stamped with the local time of arrival, not with a time
                        // carried by the tag.
                        AddLoggedDataToQueue( tagId, tag.GetUnconvertedValue(), DateTime.Now );
                    }
                }
            }
        }

        /// <summary>
        /// An ID that matches no trigger, or a null TriggerConfiguration, leaves _condition
        /// unchanged. After a first InitConfig it is still null, so OnNext takes the unconditional
        /// branch.
        /// </summary>
        private void GetConditionFromConditionId(string conditionId)
        {
            if (_settings.TriggerConfiguration != null)
            {
                // An unknown ID leaves _condition unchanged. _conditionId was already set by
                // InitConfig, so OnNext also checks _condition for null.
                var condition = _settings.TriggerConfiguration.Triggers.FirstOrDefault(i => i.Id == conditionId);
                if (condition != null)
                {
                    _condition = condition;
                    _conditionId = condition.Id;
                }
            }
        }

        /// <summary>
        /// Each TimedDouble goes through AddLogDataToQueue and so keeps its own timestamp, through
        /// AddTimedDoubleToQueue.
        /// </summary>
        private void AddCachedDataToQueue( TagId id, TimedDoubleCollection collection)
        {
            foreach (TimedDouble item in collection.Values)
            {
                DateTime dt = item.TimeStamp;
                AddLogDataToQueue( id, item );
            }
        }

        /// <summary>
        /// Dispatches on the runtime type: a collection is split into points, and a TimedDouble
        /// keeps its timestamp. Anything else is stamped with DateTime.Now.
        /// </summary>
        private void AddLogDataToQueue( TagId key, object value  )
        {
            if ( value is TimedDoubleCollection )
            {
                // log all missed points with timestamps
                AddTimedDoubleCollectionToQueue( key, (TimedDoubleCollection)value );

            }
            else if (value is TimedDouble )
            {
                // log 1 point with a timestamp
                AddTimedDoubleToQueue( key, (TimedDouble)value );
            }
            else
            {
                // log 1 point with a timestamp set to time of call
                AddLoggedDataToQueue( key, value, DateTime.Now ); ;
            }
        }

        private void AddTimedDoubleCollectionToQueue( TagId key, TimedDoubleCollection collection )
        {
            foreach (TimedDouble timedDouble in collection.Values)
            {
                AddTimedDoubleToQueue( key,  timedDouble );
            }
        }

        /// <summary>
        /// An invalid point is still queued with its timestamp but with the value "-". That text
        /// fails the parse in AddLoggedDataToQueue, so the entry is enqueued without a Value being
        /// set.
        /// </summary>
        private void AddTimedDoubleToQueue( TagId key, TimedDouble timedDouble )
        {
            if (timedDouble.IsValid)
            {
                AddLoggedDataToQueue( key , timedDouble.Value, timedDouble.TimeStamp );
            }
            else
            {
                AddLoggedDataToQueue( key, "-", timedDouble.TimeStamp );
            }
        }

        /// <summary>
        /// Null values are dropped. Any other value is converted through its ToString text. For
        /// example, 12.5 gives Value 12.5, while "abc" leaves Value unset but still queues the
        /// entry.
        /// </summary>
        private void AddLoggedDataToQueue( TagId key, object value, DateTime dt )
        {
            if (value != null)
            {
                DataTag data = new DataTag
                {
                    DateTime = dt,
                    DeviceName = key.DeviceName,
                    TagName = key.TagName
                };
                if (double.TryParse( value.ToString(), out double val ))
                {
                    data.Value = val;
                }
                _loggedDataTags.Enqueue( data );
            }
        }
        /// <summary>
        /// Needs _databaseHost, which InitConfig creates and Dispose sets to null.
        /// </summary>
        public IDataLogger GetLoggingInstance(string dbType, DataLogSettings dataLogSettings )
        {
            return _databaseHost.GetLoggingInstance( dbType, dataLogSettings );
        }

        private void InitConfig()
        {

            DataLogSettings settings = null;
            // Clearing first makes InitConfig safe to rerun from EditLogging. Unwritten entries
            // from the old configuration are discarded.
            _tagIDs.Clear();
            while (_loggedDataTags.TryDequeue( out DataTag tag ))
            {
                //just clear out de-queued items
            }

            if (_loggingGroupConfiguration.StrategyConfiguration.StrategyType == DataLoggingStrategyEnum.Conditional)
            {
                IsConditionalLogging = true;
                _conditionId = _loggingGroupConfiguration.StrategyConfiguration.ConditionID;
                GetConditionFromConditionId( _conditionId );
            }

            foreach (TagId tagId in _loggingGroupConfiguration.TagIDs)
            {
                _tagIDs.Add( tagId );
            }

            // The storage type is written into the located SettingsBase, and GetLoggingInstance
            // later reads it back from there to choose the logger. File storage uses the
            // configured FileType; every other case uses SQLServer. The two DataLogSettings calls
            // differ only in their last argument.
            if (_loggingGroupConfiguration.StorageConfiguration.IsFileStorage)
            {

                _settings.DataManagementSettings.StorageType = _loggingGroupConfiguration.StorageConfiguration.FileType;
                settings = new DataLogSettings( true, 100, 100, _loggingGroupConfiguration.StorageConfiguration.FilePath, 90,
                                "Archive", false, 200, "",false);
            }
            else
            {
                _settings.DataManagementSettings.StorageType = DBType.SQLServer.ToString();
                settings = new DataLogSettings( true, 100, 100, _loggingGroupConfiguration.StorageConfiguration.FilePath, 90,
                                "Archive", false, 200, "", true );
            }


            // Must run before GetLoggingInstance so that the device and tag lists are already in
            // the settings the logger receives.
            SetDataLogSettings(settings);
            // A new plugin host is created and started on every InitConfig call.
            _databaseHost = new DatabasePluginHost();
            _databaseHost.Run();
            _dataLogger = GetLoggingInstance( _settings.DataManagementSettings.StorageType, settings );

            if (_loggingGroupConfiguration.IsLogging)
            {
                StartLogging();
            }
            // The timer is started even when logging is off; its handler checks IsLogging on every
            // tick.
            StartLogStorageIntervalTimer();
        }

        /// <summary>
        /// Builds one DeviceLogConfiguration per distinct device name, but only for file storage;
        /// for a database the settings get no devices. For example, tags A.t1, B.t2 and A.t3 give
        /// device A with t1 and t3, and device B with t2.
        /// </summary>
        private void SetDataLogSettings(DataLogSettings dataLogSettings)
        {
            List<DeviceLogConfiguration> deviceList = new List<DeviceLogConfiguration>();
            foreach (TagId item in _loggingGroupConfiguration.TagIDs)
            {
                if (_loggingGroupConfiguration.StorageConfiguration.IsFileStorage)
                {
                    TagLogConfiguration TagLogConfiguration = new TagLogConfiguration( true,
                                                                                       item.ToString(),
                                                                                       "Continuous",
                                                                                       TimeSpan.MinValue,
                                                                                       "","");
                    // The empty-list branch and the not-found branch below both add a new device.
                    // The first tag always takes the first branch.
                    if (deviceList.Count == 0)
                    {
                        DeviceLogConfiguration deviceLogConfiguration = new DeviceLogConfiguration( item.DeviceName, true, "", new TimeSpan() );
                        deviceLogConfiguration.AddTag(TagLogConfiguration);
                        deviceList.Add(deviceLogConfiguration);
                    }
                    else
                    {
                        // Tags are grouped by exact device name.
                        DeviceLogConfiguration deviceLogConfiguration = deviceList.Where(x => x.DeviceName == item.DeviceName).FirstOrDefault();
                        if (deviceLogConfiguration != null)
                        {
                            deviceLogConfiguration.AddTag(TagLogConfiguration);
                        }
                        else
                        {
                            DeviceLogConfiguration newDeviceLogConfiguration = new DeviceLogConfiguration( item.DeviceName, true, "", new TimeSpan() );
                            newDeviceLogConfiguration.AddTag(TagLogConfiguration);
                            deviceList.Add(newDeviceLogConfiguration);
                        }
                    }
                }
            }
            foreach (DeviceLogConfiguration item in deviceList)
            {
                dataLogSettings.AddDevice(item);
            }
        }

        /// <summary>
        /// Moves everything in the concurrent queue into one plain Queue and passes it to the
        /// logger as a single batch. Entries added while draining may join this batch or wait for
        /// the next tick.
        /// </summary>
        private void WriteToStorage()
        {
            try
            {
                Queue<DataTag>  tagsToStore = new Queue<DataTag>();
                // Skips the logger call entirely when there is nothing queued.
                if (_loggedDataTags.Count > 0)
                {
                    while (_loggedDataTags.TryDequeue( out DataTag tag ))
                    {
                        tagsToStore.Enqueue( tag );
                    }
                    _dataLogger.Log( tagsToStore );
                }
            }
            catch (Exception e)
            {
                // The batch has already been dequeued, so entries in a failed write are logged as
                // an error and not retried.
                ErrorLogService.Error( GetType(), "Error logging to storage", e, "WriteToStorage" );
            }
        }

        /// <summary>
        /// Fires every 5 seconds (5000 ms) on a thread-pool thread, separate from the thread that
        /// delivers OnNext.
        /// </summary>
        private void StartLogStorageIntervalTimer()
        {
            TimeSpan periodicTime = TimeSpan.FromSeconds( 5 );
            _logStorageIntervalTimer = new Timer(periodicTime.TotalMilliseconds);        

            _logStorageIntervalTimer.Elapsed += LogStorageIntervalTimerElapsed;
            _logStorageIntervalTimer.Enabled = true;
            _logStorageIntervalTimer.Start();
        }

        private void LogStorageIntervalTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (IsLogging)
            {
                WriteToStorage();
            }
        }


        private bool CheckCondition( object tagUnconvertedValue )
        {
            double value = tagUnconvertedValue is TimedDouble timedDouble ? timedDouble.Value : Convert.ToDouble( tagUnconvertedValue );
            switch (_condition.Condition)
            {
                case Common.Enumerations.TriggerCondition.HighThreshold:
                    // Strict comparison: with HighThreshold 50, a value of 50 is false and 50.1 is
                    // true.
                    return value > _condition.HighThreshold;
                case Common.Enumerations.TriggerCondition.LowThreshold:
                    return value < _condition.LowThreshold;
                case Common.Enumerations.TriggerCondition.InsideRange:
                    // Inclusive at both ends: with Low 10 and High 20, both 10 and 20 count as
                    // inside. OutsideRange below is the exact complement.
                    return value >= _condition.LowThreshold && value <= _condition.HighThreshold;
                case Common.Enumerations.TriggerCondition.OutsideRange:
                    return value < _condition.LowThreshold || value > _condition.HighThreshold;
                case Common.Enumerations.TriggerCondition.EqualsTo:
                    // Any non-zero value counts as true. For example, 3 with BoolValue true gives
                    // true, and 0 with BoolValue true gives false. NotEqualTo returns the
                    // opposite.
                    return (value != 0) == _condition.BoolValue;
                case Common.Enumerations.TriggerCondition.NotEqualTo:
                    return (value != 0) != _condition.BoolValue;
                default:
                    return false;
            }
        }

    }

}

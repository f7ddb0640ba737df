using DalneTec.Common;
using DalneTec.Common.Delegates;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Timer;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;



namespace DalneTec.Tags
{
    /// <summary>
    /// Persistent database of tags.
    /// </summary>
    public class TagStore : IObservable<Tag>
    {
        /// <summary>
        /// Observers are split by whether they implement ISlowObserver; each list is changed only
        /// under _lock.
        /// </summary>
        private List<IObserver<Tag>> _observers;
        private List<IObserver<Tag>> _slowObservers;
        /// <summary>
        /// Keyed by id, so repeated updates of one tag before delivery collapse into one push of
        /// the tag object and its latest value.
        /// </summary>
        ConcurrentDictionary<TagId, Tag> _updatedTags = new ConcurrentDictionary<TagId, Tag>();
        ConcurrentDictionary<TagId, Tag> _updatedTagsSlow = new ConcurrentDictionary<TagId, Tag>();
        readonly ConcurrentDictionary<TagId, Tag> _tags;
        /// <summary>
        /// Tags whose value did not change wait here and are pushed later, a few at a time or all
        /// at the flush.
        /// </summary>
        ConcurrentDictionary<TagId, Tag> _unchangedTagBacklog = new ConcurrentDictionary<TagId, Tag>();

        /// <summary>
        /// Period in ms after which the load figure is recalculated and the whole unchanged backlog
        /// is flushed.
        /// </summary>
        private const int UNCHANGEDTAG_FLUSH_INTERVAL = 6000;
        /// <summary>
        /// Period in ms of the timer that lets slow observers be fed.
        /// </summary>
        private const int SLOWTAG_UPDATE_INTERVAL = 500;

        Thread _tagRunnerThread;
        ManualResetEventSlim _tagRunnerResetEvent;
        bool _pushSlowTags;
        readonly IDisposable _globalTimerEntry;
        ObsLockData _lock = new ObsLockData();

        /// <summary>
        /// Gets a reference to tag list
        /// </summary>
        public IDictionary<TagId, Tag> TagList
        {
            get { return _tags; }
        }

        /// <summary>
        /// Creates a new tag store.
        /// </summary>
        public TagStore()
        {
            _tags = new ConcurrentDictionary<TagId, Tag>();
            _observers = new List<IObserver<Tag>>();
            _slowObservers = new List<IObserver<Tag>>();

            // Starts unset with a spin count of zero, so Wait blocks right away instead of
            // spinning.
            _tagRunnerResetEvent = new ManualResetEventSlim(false, 0);
            _globalTimerEntry = GlobalEventTimer.Instance.RegisterInterval(SLOWTAG_UPDATE_INTERVAL,
                UpdateSlowTagsTimerCallback);

            // Background thread, so it does not keep the process alive; the loop has no exit.
            _tagRunnerThread = new Thread(TagRunnerLoop);
            _tagRunnerThread.IsBackground = true;
            _tagRunnerThread.Start();
        }

        void UpdateSlowTagsTimerCallback()
        {
            // Only marks slow delivery as due and wakes the loop; the pushing itself runs on the
            // runner thread.
            _pushSlowTags = true;
            _tagRunnerResetEvent.Set();
        }

        // Thread loop for pushing og updated tags onto tag subscriber subscriptions.
        // Splits work over 500ms interval. 
        // When subscribers update tags updates are held until the thread feeds these tags to the subscribers
        // Ie. new tags when added to tag store wont automatically be pushed to subsribers 
        //  -> initial values should be pushed as part of subscribe method call
        void TagRunnerLoop()
        {
            // Local copies of the observer lists, so OnNext is called without holding _lock while
            // another thread subscribes.
            List<IObserver<Tag>> obs = new List<IObserver<Tag>>();
            List<IObserver<Tag>> slowObs = new List<IObserver<Tag>>();

            Stopwatch tagLoopAvgSw = new Stopwatch();
            Stopwatch tagLoopPpsSw = new Stopwatch();
            Stopwatch tagLoopPwaitSw = new Stopwatch();

            tagLoopAvgSw.Start();
            tagLoopPpsSw.Start();

            // Special output showing tag distribution workload in percent
            Tag tagStoreLoadPercent = new Tag(TagId.TagIdFromString("Application","TagLoadPercent"), "Tag Distribution Load Percent",
                typeof(double), 0d, 0d, 100d,
                TagState.Good, TagAccess.Read, TagUserLevel.Customer, TagStatus.DataTag, false, true, tagDataContext: TagDataContext.DoNotSave);
            // The load tag is added on the runner thread, so it can be absent right after the
            // constructor returns.
            AddTag(tagStoreLoadPercent);

            while (true)
            {
                // Time spent waiting for next update
                tagLoopPwaitSw.Start();

                // Wakes on a change or on the slow timer, or after 200 ms at most, so backlog
                // top-ups still run when nothing changes.
                _tagRunnerResetEvent.Wait(200);
                // Reset comes after Wait, so a Set that lands between the two is lost; the 200 ms
                // timeout bounds the delay this can cause.
                _tagRunnerResetEvent.Reset();

                tagLoopPwaitSw.Stop();

                // Check if it is time to re-average the execution time
                if (tagLoopAvgSw.ElapsedMilliseconds > UNCHANGEDTAG_FLUSH_INTERVAL)
                {
                    // Calculate percentage: time spent sleeping, over total time spent
                    // in the loop since last calculation. This is a prediction of how long
                    // we would be sleeping in the next period (6s) if the load remains the
                    // same as in the last period
                    double tagLoopWork = 100.0 - (100.0 * tagLoopPwaitSw.ElapsedMilliseconds / tagLoopAvgSw.ElapsedMilliseconds);

                    // Example: 5400 ms waiting in a 6000 ms period gives 100 - 90 = 10 percent
                    // load.
                    tagStoreLoadPercent.SetValue(tagLoopWork);
                    // Pushed through the normal path, so the load value itself is delivered on the
                    // next pass of this loop.
                    NotifyTagChanged(tagStoreLoadPercent);

                    if (tagLoopWork > 90)
                        Common.ErrorLogService.Warn(GetType(), $"Tag distribution workload above 90%", "TagRunnerLoop");

                    tagLoopPwaitSw.Reset();

                    // We need to push all unchanged tag updates at some point for long running screen values.
                    while (_unchangedTagBacklog.Count > 0)
                    {
                        // Retries until the backlog is empty, because other threads may add
                        // entries while it is being drained.
                        foreach (KeyValuePair<TagId, Tag> kvp in _unchangedTagBacklog)
                        {
                            if (_unchangedTagBacklog.TryRemove(kvp))
                            {
                                _updatedTags.TryAdd(kvp.Key, kvp.Value);
                                _updatedTagsSlow.TryAdd(kvp.Key, kvp.Value);
                            }
                        }
                    }

                    // Let it start again immediately after the flush
                    tagLoopAvgSw.Restart();
                    
                }
                else
                {
                    // Top up the updated tags with tags from the unchanged backlog
                    while (_updatedTags.Count < 6)
                    {
                        
                        if(_unchangedTagBacklog.Count>0)
                        {
                            foreach (KeyValuePair<TagId, Tag> kvp in _unchangedTagBacklog)
                            {
                                if (_unchangedTagBacklog.TryRemove(kvp))
                                {
                                    _updatedTags.TryAdd(kvp.Key, kvp.Value);
                                    _updatedTagsSlow.TryAdd(kvp.Key, kvp.Value);
                                }
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // The lists are copied only when a subscribe or unsubscribe has set DataChanged
                // since the last copy.
                lock (_lock)
                {

                    if (_lock.DataChanged)
                    {
                        obs.Clear();
                        slowObs.Clear();
                        obs.AddRange(_observers);
                        slowObs.AddRange(_slowObservers);
                        _lock.DataChanged = false;
                    }
                }
                while (_updatedTags.Count > 0)
                {
                    foreach (KeyValuePair<TagId, Tag> kvp in _updatedTags)
                    {
                        Tag tag = kvp.Value;
                        // A failed TryRemove means the entry was replaced by a newer update; the
                        // short pause lets that writer finish before the next pass.
                        if (_updatedTags.TryRemove(kvp))
                        {
                            foreach (var o in obs)
                            {
                                try
                                {
                                    o.OnNext(tag);
                                }
                                catch (Exception ex)
                                {
                                    Common.ErrorLogService.Error(GetType(), $@"Error in delivering the tag with the Id : {tag.Id}", ex, @"TagRunnerLoop");
                                }
                            }
                        }
                        else
                        {
                            Thread.Sleep(10);
                        }
                    }
                }
                // Pushing slow tags to UI
                if (_pushSlowTags)
                {
                    _pushSlowTags = false;

                    // Slow observers get the backlog built up over the whole slow interval in one
                    // go, each tag once with its latest state.
                    while (_updatedTagsSlow.Count > 0)
                    {
                        foreach (var kvp in _updatedTagsSlow)
                        {
                            if (_updatedTagsSlow.TryRemove(kvp))
                            {
                                foreach (var slowObserver in slowObs)
                                {
                                    try
                                    {
                                        slowObserver.OnNext(kvp.Value);
                                    }
                                    catch (Exception ex)
                                    {
                                        Common.ErrorLogService.Error(GetType(), $@"Error in delivering the tag with the Id : {kvp.Key}", ex, @"TagRunnerLoop");
                                    }
                                }
                            }
                            else
                            {
                                Thread.Sleep(10);
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Checks for existence of a tag.
        /// </summary>
        /// <param name="tagName">Tag name or id to check.</param>
        /// <returns>True is tag exists.</returns>
        public bool ContainsTag(string tagName)
        {
            // The string is parsed into an id first, so both overloads look up the same key.
            var tagId = TagId.TagIdFromString(tagName);
            return _tags.ContainsKey(tagId);
        }

        /// <summary>
        /// Checks for existence of a tag.
        /// </summary>
        /// <param name="tagId">Tag id to check.</param>
        /// <returns>True is tag exists.</returns>
        public bool ContainsTag(TagId tagId)
        {
            return _tags.ContainsKey(tagId);
        }

        /// <summary>
        /// Adds a tag to the store.
        /// </summary>
        /// <param name="id">Id of tag. Must be unique within the application instance.</param>
        /// <param name="description">Description of tag.</param>
        /// <param name="value">Current value of tag.</param>
        /// <param name="minValue">Minimum value for tag. Its type is used as the data type of the tag.</param>
        /// <param name="maxValue">Maximum value for tag.</param>
        /// <param name="access">Read, write or read/write.</param>
        /// <param name="statusType">Data or configuration.</param>
        public void AddTag(TagId id, string description, object value, object minValue, object maxValue, TagAccess access = TagAccess.Read, TagStatus statusType = TagStatus.DataTag)
        {
            var newTag = new Tag(
                id,
                description,
                minValue.GetType(),
                value,
                minValue,
                maxValue,
                TagState.Good,
                access,
                TagUserLevel.Customer,
                statusType,
                false,
                true);
            AddTag(newTag);
        }


        /// <summary>
        /// Adds a new tag to the store.
        /// Note: Internal use only. Use <see cref="TagCreator"/> to add tags instead.
        /// </summary>
        /// <param name="tag">The tag.</param>
        public void AddTag(Tag tag)
        {
            try
            {
                // A duplicate id is only logged at debug level and the existing tag is kept; the
                // new tag is dropped.
                if (!_tags.ContainsKey(tag.Id))
                {
                    _tags.TryAdd(tag.Id, tag);
                }
                else
                {
                    Common.ErrorLogService.Debug(GetType(), $@"Tag already exists. TagId : {tag.Id}", @"AddTag");
                }
            }
            catch (Exception ex)
            {
                DalneTec.Common.ErrorLogService.Error(this.GetType(), $@"Error in adding the tag with the Id : {tag.Id}", ex, @"AddTag");
            }
        }

        /// <summary>
        /// Removes a tag from the store. Note: This action cannot be undone.
        /// Note: Internal use only. Use <see cref="TagCreator"/> to remove tags instead.
        /// </summary>
        /// <param name="tagId">The unique id of the tag.</param>
        public void RemoveTag(TagId tagId)
        {
            try
            {
                if (_tags.ContainsKey(tagId))
                {
                    // Only the lookup entry goes away; write delegates stay, and a tag still
                    // waiting in a delivery queue can still be pushed once.
                    _tags.TryRemove(tagId, out Tag removed);
                }
                else
                {
                    Common.ErrorLogService.Debug(GetType(), $@"Tag does not exist. TagId : {tagId}", @"RemoveTag");
                }
            }
            catch (Exception ex)
            {
                DalneTec.Common.ErrorLogService.Error(this.GetType(), $@"Error in removing the tag with the Id : {tagId}", ex, @"RemoveTag");
            }
        }

        /// <summary>
        /// Updates the value of an existing tag.
        /// Note: Internal use only. Use <see cref="TagCreator"/> to update tags instead.
        /// </summary>
        /// <param name="tagId">The unique id of the tag.</param>
        /// <param name="value">The new value of the tag.</param>
        public void UpdateTag(TagId tagId, object value)
        {
            try
            {
                if (_tags.TryGetValue(tagId, out Tag tag))
                {
                    // SetValue may call the device write delegate on this thread before the change
                    // is queued for observers.
                    tag.SetValue(value);
                    if (value is TimedDouble)
                    {
                        // TimedDouble values carry their own data context, which replaces the
                        // tag's one on each update.
                        tag.DataContext = ((TimedDouble)value).DataContext;
                    }

                    // Queues the tag for delivery; observers receive it later on the runner
                    // thread, not during this call.
                    NotifyTagChanged(tag);
                }
                else
                {
                    // Updates to unknown ids only produce a trace entry.
                    Common.ErrorLogService.Trace(GetType(), $@"Tag does not exist. TagId : {tagId}", @"UpdateTag");
                }
            }
            catch (Exception ex)
            {
                Common.ErrorLogService.Error(GetType(), $@"Error in updating the tag with the Id : {tagId} and value : {value}", ex, @"UpdateTag");
            }
        }

        /// <summary>
        /// Gets an existing tag.
        /// </summary>
        /// <param name="tagId">The unique id of the tag.</param>
        public Tag GetTag(TagId tagId)
        {
            if (_tags.TryGetValue(tagId, out Tag tagToReturn))
            {
                return tagToReturn;
            }

            Common.ErrorLogService.Trace(GetType(), $@"Tag does not exist. TagId : {tagId}", @"GetTag");
            return null;
        }

        /// <summary>
        /// Gets the current value for a tag.
        /// </summary>
        /// <typeparam name="T">Type of all tags in store.</typeparam>
        /// <param name="tagId">The unique quid of the tag.</param>
        /// <returns>The value of the tag.</returns>
        public T ReadTagValue<T>(TagId tagId)
        {
            try
            {
                var tag = GetTag(tagId);
                // An unknown tag reads as default(T), the same as a tag holding null.
                return tag == null ? default(T) : tag.GetValue<T>();
            }
            catch (Exception ex)
            {
                Common.ErrorLogService.Error(GetType(), $@"Error in reading the tag value for the tag with the Id : {tagId}", ex, @"ReadTagValue");
            }

            return default(T);
        }

        /// <summary>
        /// Removes one observer from the list it was added to and flags the runner to copy the
        /// lists again.
        /// </summary>
        private class Unsubscriber : IDisposable
        {
            private List<IObserver<Tag>> _observers;
            private IObserver<Tag> _observer;
            private ObsLockData _obsLock;

            public Unsubscriber(List<IObserver<Tag>> observers, IObserver<Tag> observer, ObsLockData obsLock)
            {
                _observers = observers;
                _observer = observer;
                _obsLock = obsLock;
            }


            /// <inheritdoc />
            public void Dispose()
            {
                lock (_obsLock)
                {
                    if (_observer != null)
                    {
                        if (_observers.Contains(_observer))
                        {
                            _observers.Remove(_observer);
                        }
                    }

                    // Set even when the observer was already gone, which only forces one extra
                    // list copy.
                    _obsLock.DataChanged = true;
                }
            }
        }

        #region Implementation of IObservable<out Tag>

        /// <summary>
        /// Serves as the lock object and carries the flag telling the runner its observer copies
        /// are stale.
        /// </summary>
        private class ObsLockData
        {
            internal bool DataChanged { get; set; }
        }

        /// <inheritdoc />
        public IDisposable Subscribe(IObserver<Tag> observer)
        {
            List<IObserver<Tag>> obsList = _observers;
            // An observer goes into exactly one list; slow ones are fed only when the slow timer
            // has fired.
            if (observer is ISlowObserver<Tag>)
            {
                obsList = _slowObservers;
            }

            lock (_lock)
            {
                // Subscribing the same observer twice keeps one entry, but each call returns its
                // own Unsubscriber.
                if (!obsList.Contains(observer))
                {
                    obsList.Add(observer);
                }

                // Current values are not pushed on subscribe; an observer sees a tag only after
                // its next update.
                _lock.DataChanged = true;
            }

            return new Unsubscriber(
                obsList, 
                observer, 
                _lock);
        }
        #endregion

        public void NotifyTagChanged(Tag tag)
        {
            // Filter out returns where we don't need to push value
            // ie. nothing changed

            if (tag == null)
                return;

            // Unchanged bool, int and string values go to the backlog instead of waking the
            // runner; any other type, double included, is always queued as changed.
            if ((tag.DataType == typeof(bool)) &&
                ((tag.GetUnconvertedValue() as bool?) == (tag.GetUnconvertedLastValue() as bool?)))
            {
                // TryAdd keeps the first entry for an id; the tag object is shared, so its latest
                // value is the one delivered.
                _unchangedTagBacklog.TryAdd(tag.Id, tag);
                return;
            }

            if ((tag.DataType == typeof(int)) &&
                ((tag.GetUnconvertedValue() as int?) == (tag.GetUnconvertedLastValue() as int?)))
            {
                _unchangedTagBacklog.TryAdd(tag.Id, tag);
                return;
            }

            if ((tag.DataType == typeof(string)) &&
                ((tag.GetUnconvertedValue() as string) == (tag.GetUnconvertedLastValue() as string)))
            {
                _unchangedTagBacklog.TryAdd(tag.Id, tag);
                return;
            }


            // Queued for both fast and slow observers; the runner is woken for fast delivery,
            // while slow delivery waits for the timer.
            _updatedTags.TryAdd(tag.Id, tag);
            _updatedTagsSlow.TryAdd(tag.Id, tag);
            _tagRunnerResetEvent.Set();
        }

    }
}

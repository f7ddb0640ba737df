/*
 * Collects log events from every ErrorLogViewerTarget in the NLog configuration and keeps them
 * newest-first for display. Each event is first forwarded through OnEventLogged. It is then added
 * to LogEntries, or to TempLogEntries while the view is paused. StopLogs toggles the pause. On
 * resume, the buffered entries are merged back in order. ClearLogs removes either all entries or
 * only those of the selected level.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using NLog.Common;
using NLog.Targets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace DalneTec.Processors
{
    public class EventViewerService : IDisposable
    {
        #region Properties
        /// <summary>
        /// Raised for each received event, before it is stored.
        /// </summary>
        public event EventHandler<AsyncLogEventInfo> OnEventLogged;
        public event EventHandler OnEventClearLogs;

        private object _lock = new object();
        private bool _isStopped;
        public bool IsStopped
        {
            get { return _isStopped; }
            set
            {
                _isStopped = value;
            }
        }

        private LogLevel _selectedLogLevel;
        public LogLevel SelectedLogLevel
        {
            get { return _selectedLogLevel; }
            set
            {
                _selectedLogLevel = value;
            }
        }

        public FixedSizedObservableCollection<ErrorLogEventModel> LogEntries { get; private set; }
        /// <summary>
        /// Buffer for events that arrive while IsStopped is true.
        /// </summary>
        public FixedSizedObservableCollection<ErrorLogEventModel> TempLogEntries { get; private set; }

        #endregion

        public EventViewerService()
        {
           
            // Both collections are created with a size of 200.
            LogEntries = new FixedSizedObservableCollection<ErrorLogEventModel>(200);
            // Lets WPF bindings read LogEntries from other threads, provided that writers hold
            // _lock.
            BindingOperations.EnableCollectionSynchronization(LogEntries, _lock);
            TempLogEntries = new FixedSizedObservableCollection<ErrorLogEventModel>(200);
            // register target to receive log events
            foreach (ErrorLogViewerTarget target in NLog.LogManager.Configuration.AllTargets.Where(t => t is ErrorLogViewerTarget))
            {
                target.LogReceived += LogReceived;
            }
        }

        public void Dispose()
        {     
            // Disposing clears every entry, whatever the selected level.
            ClearLogs(true);
        }

        public void ClearLogs(bool removeAllEntries)
        {
            if (OnEventClearLogs != null)
            {
                OnEventClearLogs(this, EventArgs.Empty);
            }

            lock (_lock)
            {
                // The All level, like an explicit full clear, empties the list; any other level
                // removes only entries whose Level text equals that level's name.
                if (removeAllEntries || SelectedLogLevel == LogLevel.All)
                {
                    LogEntries.Clear();
                }
                else
                {
                    // The matches are copied to a list first, because the collection cannot be
                    // changed while it is being enumerated.
                    var toRemove = LogEntries.Where(a => a.Level == SelectedLogLevel.ToString()).ToList();
                    foreach (var r in toRemove)
                    {
                        LogEntries.Remove(r);
                    }
                }
            }
        }

        public void StopLogs()
        {
            if (IsStopped)
            {
                IsStopped = false;
                if (TempLogEntries.Count > 0)
                {
                    lock (_lock)
                    {
                        // The buffer is newest-first, so adding each item to the front from the
                        // oldest onward keeps that order. For example, buffer [c,b,a] gives
                        // LogEntries [c,b,a,…older].
                        for (int i = TempLogEntries.Count - 1; i >= 0; i--)
                        {
                            LogEntries.AddToFirst(TempLogEntries[i]);
                        }
                    }
                }
                TempLogEntries.Clear();
            }
            else
            {
                IsStopped = true;
            }
        }

        #region Private Methods

        /// <summary>
        /// Called by the NLog target, possibly on a logging thread, which is why the list is
        /// updated under _lock.
        /// </summary>
        protected void LogReceived(AsyncLogEventInfo log)
        {
            if (OnEventLogged != null)
            {
                OnEventLogged(this, log);
            }

            lock (_lock)
            {
                // The entry records the level that was selected when it arrived.
                var entry = new ErrorLogEventModel(log.LogEvent, SelectedLogLevel);

                lock (_lock)
                {
                    if (!IsStopped)
                    {
                        LogEntries.AddToFirst(entry);
                    }
                    else
                    {
                        TempLogEntries.AddToFirst(entry);
                    }
                }
            }
          
           
           
        }

        #endregion
    }
}

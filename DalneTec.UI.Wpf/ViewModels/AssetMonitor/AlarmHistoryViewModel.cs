using DalneTec.Processors.Applications.AssetMonitor.Alarms;
using CommonServiceLocator;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    /// <summary>
    /// AlarmHistoryViewModel
    /// Maintains the collection of AlarmHistoryEntry objects raised by alarm events.
    /// </summary>
    public class AlarmHistoryViewModel : BindableBase, IDisposable
    {
        private readonly IEventAggregator _eventAggregator;
        private SubscriptionToken _token;
        private bool _alreadyDisposed;

        private const int _entryLimit = 1000;

        public ObservableCollection<AlarmHistoryEntry> Alarms { get; } = new ObservableCollection<AlarmHistoryEntry>();

        public AlarmHistoryViewModel()
        {
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            // The handler runs on the UI thread because Alarms is a bound ObservableCollection and
            // must be changed there.
            _token = _eventAggregator.GetEvent<AlarmEvent>().Subscribe(OnAlarmEvent, ThreadOption.UIThread);
        }

        private void OnAlarmEvent(AssetMonitorAlarm alarm)
        {
            if (alarm == null)
            {
                return;
            }

            // Every raise of an active, unacknowledged alarm adds a new entry, so one alarm can
            // appear once per activation.
            if(alarm.Active && !alarm.Acknowledged)
            {
                //This is a new/unacknowledged alarm so add it to the list
                Alarms.Add(new AlarmHistoryEntry(alarm));
            }
            else
            {
                //This alarm is either acknowledged or become inactive so find and refresh any corresponding entry
                var entry = Alarms.FirstOrDefault(a => a.FullName == alarm.Name && a.ActivationTime == alarm.TimeActivated);
                // Entries are matched by name and activation time. If there is no match, for
                // example because the entry was trimmed, the event is ignored.
                entry?.Refresh();
            }

            //Remove extra entries if too many
            if (Alarms.Count > _entryLimit)
            {
                // Each event adds at most one entry, so removing the oldest one keeps the count at
                // or below the limit.
                Alarms.RemoveAt(0);
            }
        }

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool isDisposing)
        {
            if (_alreadyDisposed) return;

            if (isDisposing)
            {
                _eventAggregator.GetEvent<AlarmEvent>().Unsubscribe(_token);
                _token?.Dispose();
                _token = null;
            }

            _alreadyDisposed = true;
        }

        #endregion
    }
}

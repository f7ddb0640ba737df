/*
 * Keeps a UI-thread list of current alarms in step with alarm events published through Prism's
 * event aggregator, and lets the user acknowledge selected or all alarms through an alarm manager.
 * The constructor subscribes to the event, and Initialise must run before either command executes,
 * because both commands call the manager it fetches. Each event adds, refreshes or removes a row
 * matched by name and activation time, then re-queries both commands. Dispose ends the
 * subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using DalneTec.Processors.Applications.AssetMonitor.Alarms;
using CommonServiceLocator;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public class CurrentAlarmViewModel : BindableBase, IDisposable
    {
        private AlarmManager _alarmManager;
        private readonly IEventAggregator _eventAggregator;
        private SubscriptionToken _token;

        private DelegateCommand _acknowledgeCommand;
        private DelegateCommand _acknowledgeAllCommand;
        private bool _alreadyDisposed;

        public ObservableCollection<AlarmViewModel> Alarms { get; } = new ObservableCollection<AlarmViewModel>();

        public ObservableCollection<AlarmViewModel> SelectedAlarms { get; } = new ObservableCollection<AlarmViewModel>();

        public ICommand AcknowledgeCommand
            => _acknowledgeCommand ?? (_acknowledgeCommand = new DelegateCommand(OnAcknowledgeAlarms, CanAcknowledgeAlarms));

        public ICommand AcknowledgeAllCommand
            => _acknowledgeAllCommand ?? (_acknowledgeAllCommand = new DelegateCommand(OnAcknowledgeAllAlarms, CanAcknowledgeAllAlarms));

        public CurrentAlarmViewModel()
        {
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            
            _token = _eventAggregator.GetEvent<AlarmEvent>()
                .Subscribe(OnAlarmEvent, ThreadOption.UIThread);

            // Re-evaluates AcknowledgeCommand on each selection change so it is enabled only while
            // something is selected; nothing happens until a binding has created the command.
            SelectedAlarms.CollectionChanged += (sender, args) => _acknowledgeCommand?.RaiseCanExecuteChanged();
        }

        public void Initialise()
        {
            _alarmManager = ServiceLocator.Current.GetInstance<AlarmManager>();
        }

        private void OnAlarmEvent(AssetMonitorAlarm alarm)
        {
            if (alarm == null)
                return;

            // Active and unacknowledged adds a row; active and acknowledged, or inactive and
            // unacknowledged, refreshes the matching row; inactive and acknowledged removes it.
            if (alarm.Active)
            {
                if (!alarm.Acknowledged)
                    Alarms.Add(new AlarmViewModel(alarm));
                else
                    Alarms.FirstOrDefault(a => a.FullName == alarm.Name && a.TimeActivated == alarm.TimeActivated)?.Refresh();
            }
            else
            {
                if (!alarm.Acknowledged) Alarms.FirstOrDefault(a => a.FullName == alarm.Name && a.TimeActivated == alarm.TimeActivated)?.Refresh();
                else
                {
                    // When no row matches, tag is null and both Remove calls find nothing to
                    // remove.
                    var tag = Alarms.FirstOrDefault(a => a.FullName == alarm.Name && a.TimeActivated == alarm.TimeActivated);
                    Alarms.Remove(tag);
                    SelectedAlarms.Remove(tag);
                }
            }

            // Both commands are re-queried because the alarm count and the selection may have
            // changed.
            _acknowledgeCommand?.RaiseCanExecuteChanged();
            _acknowledgeAllCommand?.RaiseCanExecuteChanged();
        }

        private void OnAcknowledgeAlarms()
        {
            // Rows are not removed here; they leave the lists only when the later
            // inactive-and-acknowledged event arrives.
            foreach (var alarm in SelectedAlarms) _alarmManager.AcknowledgeAlarm(alarm.FullName);
        }

        private bool CanAcknowledgeAlarms()
        {
            return SelectedAlarms.Count > 0;
        }

        private void OnAcknowledgeAllAlarms()
        {
            _alarmManager.AcknowledgeAllAlarms();
        }

        private bool CanAcknowledgeAllAlarms()
        {
            return Alarms.Count > 0;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool isDisposing)
        {
            // Makes repeated Dispose calls do nothing after the first.
            if (_alreadyDisposed) return;
            if (isDisposing)
            {
                _eventAggregator.GetEvent<AlarmEvent>().Unsubscribe(_token);
                _token?.Dispose();
                _token = null;
            }

            _alreadyDisposed = true;
        }
    }
}

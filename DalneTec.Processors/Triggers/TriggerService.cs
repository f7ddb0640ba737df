/*
 * Owns the live trigger processes and keeps them in step with the stored trigger configuration.
 * One process is created for each configured trigger at construction. AddProcess and DeleteProcess
 * change the configuration and the process list together, then raise TriggerProcessChanged.
 * Dispose disposes every process, which also removes their status tags.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Tags;

namespace DalneTec.Processors.Triggers
{
    public class TriggerService : IDisposable
    {
        private SettingsBase _settings;
        private TriggerConfiguration _triggerConfiguration;
        private TagStore _tagStore;
        private VideoService _videoService;
        private readonly List<TriggerProcessBase> _triggerProcesses = new List<TriggerProcessBase>();
        private bool _isDisposed;

        /// <summary>
        /// This is a public delegate field rather than an event, so any holder can replace or
        /// invoke it directly.
        /// </summary>
        public EventHandler<TriggerProcessConfigurationChangedEventArgs> TriggerProcessChanged;

        public TriggerService(SettingsBase settings, TagStore tagStore, VideoService videoService)
        {
            _settings = settings;
            _triggerConfiguration = _settings.TriggerConfiguration;
            _tagStore = tagStore;
            _videoService = videoService;

            // Initialize processes for each trigger in configuration
            foreach (var trigger in _triggerConfiguration.Triggers)
            {
                // Trigger types other than Conditional and Percentage yield null, which is still
                // added, so TriggerProcesses can contain null entries.
                TriggerProcessBase triggerProcess = CreateTriggerProcess(trigger);
                _triggerProcesses.Add(triggerProcess);
            }
        }

        public IEnumerable<TriggerProcessBase> TriggerProcesses
        {
            get { return _triggerProcesses; }
        }

        /// <summary>
        /// The settings are added to the configuration before the process is built. The returned
        /// process, also carried by the event, is null for an unsupported trigger type.
        /// </summary>
        public TriggerProcessBase AddProcess(TriggerSettings settings)
        {
            _settings.TriggerConfiguration.AddTrigger(settings);

            var process = CreateTriggerProcess(settings);
            _triggerProcesses.Add(process);

            _settings.TriggerConfiguration = _settings.TriggerConfiguration; // Update StorageService

            TriggerProcessConfigurationChanged(process, TriggerProcessChangeType.Add);

            return process;
        }

        public void DeleteProcess(TriggerProcessBase process)
        {
            if (process != null)
            {
                // Disposing first clears and removes the process's status tag and ends its
                // subscriptions, so the event handlers receive a process that is already disposed.
                process.Dispose();
                _triggerProcesses.Remove(process);
                _settings.TriggerConfiguration.RemoveTrigger(process.TriggerSettings);

                TriggerProcessConfigurationChanged(process, TriggerProcessChangeType.Remove);

                _settings.TriggerConfiguration = _settings.TriggerConfiguration; // Update StorageService
            }
        }

        private TriggerProcessBase CreateTriggerProcess(TriggerSettings trigger)
        {
            switch (trigger.SelectedType)
            {
                case TriggerType.Conditional:
                    return new ConditionalTriggerProcess(trigger, _tagStore);

                case TriggerType.Percentage:
                    return new PercentageTriggerProcess(trigger, _tagStore, _videoService);

                default:
                    return null; // Other Type
            }
        }

        #region Event Handlers
        private void TriggerProcessConfigurationChanged(TriggerProcessBase process, TriggerProcessChangeType recordingprocessChangeType)
        {
            if (TriggerProcessChanged != null)
            {
                TriggerProcessChanged.Invoke(this, new TriggerProcessConfigurationChangedEventArgs(process, recordingprocessChangeType));
            }
        }
        #endregion Event Handlers

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (_isDisposed)
            {
                return;
            }

            if (isDisposing)
            {
                foreach (TriggerProcessBase process in _triggerProcesses)
                {
                    // The null-conditional call covers the null entries left by unsupported
                    // trigger types.
                    process?.Dispose();
                }
                _triggerProcesses.Clear();
            }

            _isDisposed = true;
        }
        #endregion IDisposable
    }
}

/*
 * Drives a boolean Status tag in the tag store from status values that subclasses pass to
 * UpdateStatus, with two optional one-shot timers shaping the change. With a hold delay, a true
 * starts the hold timer, a false cancels it and writes false at once, and expiry forwards true.
 * With a wait delay, a true starts the wait timer, every status is ignored until it fires, and it
 * then writes true. UpdateSettings rebuilds both timers from the settings, dropping any pending
 * wait or hold.
 */
using System;
using System.Timers;
using Timer = System.Timers.Timer;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Tags;

namespace DalneTec.Processors.Triggers
{

    public abstract class TriggerProcess : IDisposable
    {
        protected TriggerSettings _triggerSettings;
        protected TagStore _tagStore;

        /// <summary>
        /// Identified by the trigger name plus "Status"; rebuilt on every UpdateSettings.
        /// </summary>
        TagId _triggerStatusTag;

        Timer _waitTimer;

        /// <summary>
        /// While set, UpdateStatus ignores every call, false included, until the wait timer fires.
        /// </summary>
        bool _waitingTrigger;

        Timer _delayHoldTimer;

        /// <summary>
        /// True while the hold timer is running for a pending true status.
        /// </summary>
        bool _delayHoldTrigger;

        public TriggerProcess(TriggerSettings triggerSettings, TagStore tagStore)
        {
            _triggerSettings = triggerSettings;
            _tagStore = tagStore;

            UpdateSettings();
        }

        /// <summary>
        /// Trigger settings
        /// </summary>
        public TriggerSettings TriggerSettings { get { return _triggerSettings; } }

        /// <summary>
        /// Update trigger settings. Ex when alarms are configured
        /// </summary>
        public virtual void UpdateSettings()
        {
            _triggerStatusTag = new TagId(_triggerSettings.Name, "Status");

            // The tag is added only when absent, so repeated UpdateSettings calls keep the
            // existing tag.
            if (!_tagStore.ContainsTag(_triggerStatusTag.ToString()))
                _tagStore.AddTag(_triggerStatusTag, _triggerSettings.Name, false, false);

            CreateTimers();
        }

        /// <summary>
        /// Update the trigger status
        /// </summary>
        protected void UpdateStatus(bool status)
        {
            if (_waitingTrigger)
            {
                return;
            }

            // Hold example with 500 ms: true at 0 ms starts the timer; another true is ignored;
            // false at 300 ms stops it and writes false; with no false, at 500 ms
            // UpdateTrigger(true) runs.
            if (_delayHoldTimer != null)
            {
                if (_delayHoldTrigger && status)
                {
                    return;
                }

                // False skips UpdateTrigger and is written even when the tag already holds false.
                if (!status)
                {
                    _delayHoldTimer.Stop();
                    _delayHoldTrigger = false;
                    _tagStore.UpdateTag(_triggerStatusTag, status);
                    return;
                }
                _delayHoldTimer.Start();
                _delayHoldTrigger = true;
                return;
            }
            UpdateTrigger(status);
        }

        private void UpdateTrigger(bool status)
        {
            if (_waitTimer != null && status)
            {
                // Wait before trigger
                _waitingTrigger = true;
                _waitTimer.Start();
                return;
            }
            // Writes only when the value changes.
            if (_tagStore.ReadTagValue<bool>(_triggerStatusTag) != status)
                _tagStore.UpdateTag(_triggerStatusTag, status);
        }

        /// <summary>
        /// Create the timers based on the trigger settings
        /// </summary>
        private void CreateTimers()
        {
            DestroyTimers();

            // Zero or negative durations create no timer, so that stage is skipped.
            if (_triggerSettings.TriggerHoldDelay.TotalMilliseconds > 0)
            {
                _delayHoldTimer = new Timer(_triggerSettings.TriggerHoldDelay.TotalMilliseconds);
                _delayHoldTimer.Elapsed += _delayHoldTimer_Elapsed;
                // AutoReset false makes the timer fire once per Start.
                _delayHoldTimer.AutoReset = false;
            }

            if (_triggerSettings.TriggerWait.TotalMilliseconds > 0)
            {
                _waitTimer = new Timer(_triggerSettings.TriggerWait.TotalMilliseconds);
                _waitTimer.Elapsed += _waitTimer_Elapsed;
                _waitTimer.AutoReset = false;
            }
        }

        private void DestroyTimers()
        {
            if (_delayHoldTimer != null)
            {
                _delayHoldTrigger = false;
                _delayHoldTimer.Elapsed -= _delayHoldTimer_Elapsed;
                _delayHoldTimer.Stop();
                _delayHoldTimer.Dispose();
                _delayHoldTimer = null;
            }
            if (_waitTimer != null)
            {
                _waitingTrigger = false;
                _waitTimer.Elapsed -= _waitTimer_Elapsed;
                _waitTimer.Stop();
                _waitTimer.Dispose();
                _waitTimer = null;
            }
        }

        private void _delayHoldTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _delayHoldTrigger = false;
            UpdateTrigger(true);
        }

        private void _waitTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Writes true without comparing against the current value.
            _tagStore.UpdateTag(_triggerStatusTag, true);
            _waitingTrigger = false;
        }

        /// <summary>
        /// Removes the tag and destroys the timers
        /// </summary>
        public virtual void Dispose()
        {
            // The tag is set false before removal so its last value is false.
            _tagStore.UpdateTag(_triggerStatusTag, false);
            _tagStore.RemoveTag(_triggerStatusTag);

            DestroyTimers();
        }
    }
}

/*
 * Provides shared status handling for triggers. Each trigger owns a boolean status tag, named from
 * the trigger's name, and derived classes report their raw condition through UpdateStatus. Two
 * optional one-shot timers shape that signal: a hold delay needs the condition to stay true for
 * TriggerHoldDelay, and a wait postpones the rise of the status by TriggerWait while ignoring all
 * input. UpdateSettings creates the tag if it is missing and rebuilds both timers; Dispose clears
 * and removes the tag.
 */
using DalneTec.Common;
using DalneTec.Common.Constant;
using DalneTec.Common.Settings;
using DalneTec.Tags;
using System.Timers;

namespace DalneTec.Processors.Triggers
{
    /// <summary>
    /// Trigger Processor's Base Class
    /// </summary>
    public abstract class TriggerProcessBase : IDisposable
    {
        protected TriggerSettings _triggerSettings;
        protected TagStore _tagStore;
        private TagId _triggerStatusTag;
        private System.Timers.Timer _waitTimer;
        private bool _waitingTrigger;
        private System.Timers.Timer _delayHoldTimer;
        private bool _delayHoldTrigger;

        /// <summary>
        /// Initiate an object of Trigger process
        /// </summary>
        /// <param name="triggerSettings">Current Trigger row in Triggers Grid</param>
        /// <param name="tagStore">All Tags</param>
        public TriggerProcessBase(TriggerSettings triggerSettings, TagStore tagStore)
        {
            _triggerSettings = triggerSettings;
            _tagStore = tagStore;

            // This is a virtual call, so a derived override runs here before the derived
            // constructor body has assigned its own fields.
            UpdateSettings();
        }

        public TriggerSettings TriggerSettings => _triggerSettings;

        #region Overrides
        public virtual void UpdateSettings()
        {
            _triggerStatusTag = new TagId(Constants.TagPrefixTriggers, _triggerSettings.Name);

            if (!_tagStore.ContainsTag(_triggerStatusTag))
            {
                _tagStore.AddTag(_triggerStatusTag, _triggerSettings.Name, false, false, true, TagAccess.Read, TagStatus.StatusTag);
            }

            CreateTimers();
        }
        #endregion Overrides

        #region User Code
        /// <summary>
        /// Example with a 500 ms hold and no wait: true at 0 ms starts the hold timer and repeated
        /// trues are ignored. False at 200 ms stops the timer and writes false at once; if no false
        /// arrives, the timer writes true at 500 ms. Without a hold timer, the status goes straight
        /// to UpdateTrigger.
        /// </summary>
        protected void UpdateStatus(bool status)
        {
            // While a wait is running, every input, false included, is dropped until
            // WaitTimer_Elapsed writes true.
            if (_waitingTrigger)
            {
                return;
            }

            if (_delayHoldTimer != null)
            {
                if (status && _delayHoldTrigger)
                {
                    return;
                }

                if (status == false)
                {
                    _delayHoldTimer.Stop();
                    _delayHoldTrigger = false;
                    _tagStore.UpdateTag(_triggerStatusTag, status);
                }
                else
                {
                    _delayHoldTimer.Start();
                    _delayHoldTrigger = true;
                }
            }
            else
            {
                UpdateTrigger(status);
            }
        }

        // If trigger wait is not 0 wait for trigger wait
        private void UpdateTrigger(bool status)
        {
            // Only a rising status is delayed, and false is written at once. The tag is written
            // only when its value would change.
            if (_waitTimer != null && status)
            {
                _waitingTrigger = true;
                _waitTimer.Start();
                return;
            }

            if (_tagStore.ReadTagValue<bool>(_triggerStatusTag) != status)
            {
                _tagStore.UpdateTag(_triggerStatusTag, status);
            }
        }

        // Create Timer for Wait Trigger
        private void CreateTimers()
        {
            // Destroy Timers in case of Settings Change
            DestroyTimers();

            // AutoReset false makes each timer fire once per Start. A zero or negative duration
            // leaves that timer null, which turns its stage off.
            if (_triggerSettings.TriggerHoldDelay.TotalMilliseconds > 0)
            {
                _delayHoldTimer = new System.Timers.Timer(_triggerSettings.TriggerHoldDelay.TotalMilliseconds);
                _delayHoldTimer.Elapsed += DelayHoldTimer_Elapsed;
                _delayHoldTimer.AutoReset = false;
            }

            if (_triggerSettings.TriggerWait.TotalMilliseconds > 0)
            {
                _waitTimer = new System.Timers.Timer(_triggerSettings.TriggerWait.TotalMilliseconds);
                _waitTimer.Elapsed += WaitTimer_Elapsed;
                _waitTimer.AutoReset = false;
            }
        }

        private void DestroyTimers()
        {
            // Destroy Timer When Trigger hold
            if (_delayHoldTimer != null)
            {
                _delayHoldTrigger = false;
                _delayHoldTimer.Elapsed -= DelayHoldTimer_Elapsed;
                _delayHoldTimer.Stop();
                _delayHoldTimer.Dispose();
                _delayHoldTimer = null;
            }

            // Destroy Trigger wait
            if (_waitTimer != null)
            {
                _waitingTrigger = false;
                _waitTimer.Elapsed -= WaitTimer_Elapsed;
                _waitTimer.Stop();
                _waitTimer.Dispose();
                _waitTimer = null;
            }
        }

        private void DelayHoldTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _delayHoldTrigger = false;
            UpdateTrigger(true);
        }

        private void WaitTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _tagStore.UpdateTag(_triggerStatusTag, true);
            _waitingTrigger = false;
        }
        #endregion User Code

        #region IDisposable
        /// <summary>
        /// False is written before the tag is removed, so the last value the tag held is false.
        /// </summary>
        public virtual void Dispose()
        {
            _tagStore.UpdateTag(_triggerStatusTag, false);
            _tagStore.RemoveTag(_triggerStatusTag);

            DestroyTimers();
        }
        #endregion IDisposable
    }
}

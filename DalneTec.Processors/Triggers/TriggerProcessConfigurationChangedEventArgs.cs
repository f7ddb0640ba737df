/*
 * Carries the trigger process that was added to or removed from TriggerService, together with the
 * change type, for the TriggerProcessChanged handler.
 */
namespace DalneTec.Processors.Triggers
{
    public class TriggerProcessConfigurationChangedEventArgs
    {
        public TriggerProcessConfigurationChangedEventArgs(TriggerProcessBase triggerProcess,
            TriggerProcessChangeType triggerProcessChangeType)
        {
            TriggerProcess = triggerProcess;
            TriggerProcessChangeType = triggerProcessChangeType;
        }

        public TriggerProcessBase TriggerProcess { get; }

        public TriggerProcessChangeType TriggerProcessChangeType { get; }
    }
}

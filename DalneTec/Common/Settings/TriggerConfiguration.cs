namespace DalneTec.Common.Settings;

/// <summary>
/// The triggers defined by the user.
/// </summary>
public class TriggerConfiguration
{
    public List<TriggerSettings> Triggers { get; set; } = new List<TriggerSettings>();

    public void AddTrigger(TriggerSettings trigger) => Triggers.Add(trigger);

    public void RemoveTrigger(TriggerSettings trigger) => Triggers.Remove(trigger);
}

using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Settings;

/// <summary>
/// One named trigger: a tag condition or the percentage of an ROI within thresholds, with its
/// hold and wait times.
/// </summary>
public class TriggerSettings
{
    public TriggerSettings()
    {
    }

    public TriggerSettings(TriggerType type)
    {
        SelectedType = type;
    }

    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; }
    public TriggerType SelectedType { get; set; }
    public TagId Source { get; set; }
    public TriggerCondition Condition { get; set; }
    public double HighThreshold { get; set; }
    public double LowThreshold { get; set; }
    public bool BoolValue { get; set; }
    public double Percentage { get; set; }
    public string SelectedHost { get; set; }
    public string SelectedRoi { get; set; }
    public TimeSpan TriggerHoldDelay { get; set; }
    public TimeSpan TriggerWait { get; set; }
}

namespace DalneTec.Devices.IOModules.Information;

/// <summary>
/// The number of channels of each kind an IO module has.
/// </summary>
public class ChannelCount
{
    public int DigitalInputs { get; set; }

    public int DigitalOutputs { get; set; }

    public int AnalogueInputs { get; set; }

    public int AnalogueOutputs { get; set; }
}

namespace DalneTec.Devices.IOModules.EmulationData;

/// <summary>
/// Supplies simulated analogue input values for modules flagged as emulated, so they can be read
/// without real hardware.
/// </summary>
public interface IAnalogueInputsGenerator
{
    /// <summary>
    /// Get the number of generated values.
    /// </summary>
    int Count { get; }

    /// <summary>
    /// Get the current values.
    /// </summary>
    double[] Values { get; }

    /// <summary>
    /// Generate the next values.
    /// </summary>
    void Generate();
}

namespace DalneTec.Devices.IOModules.EmulationData;

/// <summary>
/// Supplies simulated digital input states for modules flagged as emulated, so they can be read
/// without real hardware.
/// </summary>
public interface IDigitalInputsGenerator
{
    /// <summary>
    /// Get the number of generated bools.
    /// </summary>
    int Count { get; }
    
    /// <summary>
    /// Get the current values.
    /// </summary>
    bool[] Values { get; }
    
    /// <summary>
    /// Generate the next values.
    /// </summary>
    void Generate();
}

using DalneTec.Devices.IOModules.Information;

namespace DalneTec.Devices.IOModules;

/// <summary>
/// An IO module as the IO server and the IO manager screens use it.
/// </summary>
public interface IIOModule
{
    string UniqueId { get; }

    string Name { get; set; }

    string Address { get; }

    ModuleType ModuleType { get; }

    bool IsEnabled { get; set; }

    bool IsConnected { get; }

    bool IsReadStatus { get; set; }

    bool IsWriteStatus { get; set; }

    Version FirmwareVersion { get; }

    int DICount { get; }

    int DOCount { get; }

    int AICount { get; }

    int AOCount { get; }

    AnalogueRange AIRange { get; }

    AnalogueRange AORange { get; }

    bool CanSetAIRange { get; }

    bool CanSetAORange { get; }

    bool InvertDigitalOutputs { get; set; }

    ModuleError Connect();

    ModuleError Disconnect();

    ModuleResponse<bool> CheckConnection();

    ModuleResponse<bool[]> GetDigitalInputs();

    ModuleResponse<double[]> GetAnalogueInputs();

    /// <summary>
    /// Writes the digital outputs; with validate the states are read back and a difference gives
    /// a warning.
    /// </summary>
    ModuleError SetDigitalOutputs(bool[] states, bool validate = false);

    ModuleError SetAnalogueOutputs(double[] values);

    ModuleError SetAnalogueOutputRange(AnalogueRange range);
}

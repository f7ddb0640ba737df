namespace DalneTec.Common.Settings;

/// <summary>
/// The IO modules, their tag pairs and the Modbus link.
/// </summary>
public class IOManagerSettings
{
    public List<IOManagerModuleSettings> Modules { get; set; } = new List<IOManagerModuleSettings>();
    public List<IOManagerPairSettings> Pairs { get; set; } = new List<IOManagerPairSettings>();
    public IOManagerModbusSettings Modbus { get; set; } = new IOManagerModbusSettings();
}

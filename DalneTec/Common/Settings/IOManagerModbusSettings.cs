namespace DalneTec.Common.Settings;

/// <summary>
/// ModbusType 0 none, 1 client of ServerAddress, 2 server.
/// </summary>
public class IOManagerModbusSettings
{
    public int ModbusType { get; set; }
    public string ServerAddress { get; set; }
}

using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Settings;

/// <summary>
/// Where the OPC UA server publishes and how it is secured.
/// </summary>
public class OpcUASettings
{
    public string IPAddress { get; set; }
    public int PortNumber { get; set; }
    public SecurityLevel SecurityLevel { get; set; }
}

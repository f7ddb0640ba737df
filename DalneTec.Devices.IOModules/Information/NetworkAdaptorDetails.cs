namespace DalneTec.Devices.IOModules.Information;

/// <summary>
/// A network adaptor of this computer that modules can be searched on.
/// </summary>
public class NetworkAdaptorDetails
{
    public string Name { get; set; }

    public System.Net.IPAddress IpAddress { get; set; }

    public override string ToString() => $"{Name}, {IpAddress}";
}

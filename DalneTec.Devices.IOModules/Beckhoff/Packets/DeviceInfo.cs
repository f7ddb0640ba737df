using System.Net;
using DalneTec.Devices.IOModules.Beckhoff.Utilities;

namespace DalneTec.Devices.IOModules.Beckhoff.Packets;

/// <summary>
/// A coupler's discovery reply: its name (32 bytes), adaptor MAC address (6 bytes and 2 spare)
/// and IP address.
/// </summary>
public class DeviceInfo
{
    public string Name { get; set; }

    public byte[] Adaptor { get; set; }

    public IPAddress IpAddress { get; set; }

    public static DeviceInfo FromBytes(byte[] buffer, int index) => new()
    {
        Name = ByteConversion.ToString(buffer, index, 32).TrimEnd('\0'),
        Adaptor = buffer[(index + 32)..(index + 38)],
        IpAddress = new IPAddress(buffer[(index + 40)..(index + 44)])
    };

    public override string ToString() => $"{Name}, {IpAddress}";
}

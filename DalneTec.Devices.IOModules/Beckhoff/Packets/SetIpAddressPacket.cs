using System.Net;

namespace DalneTec.Devices.IOModules.Beckhoff.Packets;

/// <summary>
/// Discovery datagram giving the coupler with this adaptor MAC address a new IP address.
/// </summary>
public class SetIpAddressPacket
{
    private readonly byte[] _adaptor;

    private readonly IPAddress _address;

    public SetIpAddressPacket(byte[] adaptor, IPAddress address)
    {
        _adaptor = adaptor;
        _address = address;
    }

    public byte[] ToBytes()
    {
        var buffer = new UdpHeader { MessageType = 768, Status = 16777216, MessageSize = UdpHeader.Size + 12 }.ToBytes();
        _adaptor.CopyTo(buffer, UdpHeader.Size);
        _address.GetAddressBytes().CopyTo(buffer, UdpHeader.Size + 8);
        return buffer;
    }
}

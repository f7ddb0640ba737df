/*
 * Sends one packet, built from the device's adaptor and the new address, as a UDP broadcast to the
 * fixed send port. The target module is picked out by the packet contents, not by the destination
 * address.
 */
namespace DalneTec.Devices.IOModules.Beckhoff;

using DalneTec.Devices.IOModules.Beckhoff.Packets;
using System.Net;
using System.Net.Sockets;

public static class IpSetter
{
    private const int SendPort = 47110;

    public static void SetAddress(DeviceInfo device, IPAddress newAddress)
    {
        var setAddressPacket = new SetIpAddressPacket(device.Adaptor, newAddress);
        var packetToSend = setAddressPacket.ToBytes();

        var sendClient = new UdpClient();
        sendClient.Send(packetToSend, packetToSend.Length, new IPEndPoint(IPAddress.Broadcast, SendPort));
        sendClient.Dispose();
    }
}

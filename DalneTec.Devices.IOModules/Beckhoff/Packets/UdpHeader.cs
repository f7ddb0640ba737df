/*
 * Writes and reads the 12 byte header at the start of a discovery datagram.
 */
using DalneTec.Devices.IOModules.Beckhoff.Utilities;

namespace DalneTec.Devices.IOModules.Beckhoff.Packets;

/// <summary>
/// Starts every discovery datagram: message type, status flags and whole datagram size.
/// </summary>
public class UdpHeader
{
    public const int Size = 12;

    public int MessageType { get; set; }

    public int Status { get; set; }

    public int MessageSize { get; set; }

    public byte[] ToBytes()
    {
        // The buffer is the whole datagram, so a caller writes its payload after offset 12, as
        // SetIpAddressPacket does.
        var buffer = new byte[MessageSize];
        ByteConversion.ToBytes(MessageType).CopyTo(buffer, 0);
        ByteConversion.ToBytes(Status).CopyTo(buffer, 4);
        ByteConversion.ToBytes(MessageSize).CopyTo(buffer, 8);
        return buffer;
    }

    /// <summary>
    /// The index lets a header be read from any offset in a larger received buffer.
    /// </summary>
    public static UdpHeader FromBytes(byte[] buffer, int index) => new()
    {
        MessageType = ByteConversion.ToInt32(buffer, index),
        Status = ByteConversion.ToInt32(buffer, index + 4),
        MessageSize = ByteConversion.ToInt32(buffer, index + 8)
    };
}

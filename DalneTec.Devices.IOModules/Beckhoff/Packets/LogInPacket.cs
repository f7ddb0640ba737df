/*
 * Builds the 24 byte log-in request: the header followed by the device id, log-in type and IP
 * address at offsets 12, 16 and 20.
 */
using DalneTec.Devices.IOModules.Beckhoff.Utilities;

namespace DalneTec.Devices.IOModules.Beckhoff.Packets;

/// <summary>
/// Log-in request. Type 1 asks for the device configuration, type 0 logs in for input/output.
/// </summary>
public class LogInPacket
{
    public const int MessageType = 11001;

    /// <summary>
    /// The 12 body bytes are three 4 byte fields.
    /// </summary>
    public Header Header { get; } = new() { MessageType = MessageType, MessageSize = Header.Size + 12 };

    public int DeviceId { get; set; }

    public int LogInType { get; set; }

    public uint IpAddress { get; set; }

    public byte[] ToBytes()
    {
        var buffer = new byte[Header.MessageSize];
        Header.WriteTo(buffer);
        ByteConversion.ToBytes(DeviceId).CopyTo(buffer, 12);
        ByteConversion.ToBytes(LogInType).CopyTo(buffer, 16);
        // The cast keeps the bit pattern, so addresses above int.MaxValue are written unchanged.
        ByteConversion.ToBytes((int)IpAddress).CopyTo(buffer, 20);
        return buffer;
    }
}

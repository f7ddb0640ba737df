/*
 * Writes and reads the 12 byte header at offset 0 of each TCP message.
 */
using DalneTec.Devices.IOModules.Beckhoff.Utilities;

namespace DalneTec.Devices.IOModules.Beckhoff.Packets;

/// <summary>
/// Starts every TCP message: message type, whole message size in bytes and partner id.
/// </summary>
public class Header
{
    /// <summary>
    /// Type at 0, size at 4 and partner id at 8 as 2 bytes; bytes 10 and 11 are never written, so
    /// they stay zero.
    /// </summary>
    public const uint Size = 12;

    public int MessageType { get; set; }

    public uint MessageSize { get; set; }

    public short PartnerId { get; set; }

    public void WriteTo(byte[] buffer)
    {
        ByteConversion.ToBytes(MessageType).CopyTo(buffer, 0);
        // MessageSize counts the header itself as well as the body.
        ByteConversion.ToBytes((int)MessageSize).CopyTo(buffer, 4);
        ByteConversion.ToBytes(PartnerId).CopyTo(buffer, 8);
    }

    public static Header FromBytes(byte[] buffer) => new()
    {
        MessageType = ByteConversion.ToInt32(buffer, 0),
        MessageSize = (uint)ByteConversion.ToInt32(buffer, 4),
        PartnerId = ByteConversion.ToInt16(buffer, 8)
    };
}

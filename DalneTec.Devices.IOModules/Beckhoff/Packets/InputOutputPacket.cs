/*
 * Builds the input/output request and parses its reply. ToBytes works out the whole size, writes
 * the header, then the PLC id, then both output arrays; the reply holds just the two input arrays
 * after the header. ShortArray writes and reads each array as a 16 bit count followed by its
 * values.
 */
using DalneTec.Devices.IOModules.Beckhoff.Utilities;

namespace DalneTec.Devices.IOModules.Beckhoff.Packets;

/// <summary>
/// Input/output request: the PLC slot, the analogue outputs and the digital outputs, each array
/// preceded by its length.
/// </summary>
public class InputOutputPacket
{
    public const int MessageType = 11003;

    public Header Header { get; } = new() { MessageType = MessageType };

    public int PlcId { get; set; }

    public short[] AnalogueOutputs { get; set; } = [];

    public short[] DigitalOutputs { get; set; } = [];

    public byte[] ToBytes()
    {
        // For example 4 analogue and 8 digital outputs give 12 + 4 + (2 + 8) + (2 + 16) = 44
        // bytes.
        Header.MessageSize = Header.Size + 4 + ShortArray.SizeOf(AnalogueOutputs) + ShortArray.SizeOf(DigitalOutputs);
        var buffer = new byte[Header.MessageSize];
        Header.WriteTo(buffer);
        // The PLC id takes bytes 12 to 15, so the first array starts at 16.
        ByteConversion.ToBytes(PlcId).CopyTo(buffer, 12);
        // Write returns the offset just past the analogue array, where the digital array begins.
        var index = ShortArray.Write(AnalogueOutputs, buffer, 16);
        ShortArray.Write(DigitalOutputs, buffer, index);
        return buffer;
    }
}

/// <summary>
/// Reply to an input/output request: the analogue inputs and the digital inputs, each array
/// preceded by its length.
/// </summary>
public class InputOutputResponse
{
    public short[] AnalogueInputs { get; set; } = [];

    public short[] DigitalInputs { get; set; } = [];

    public static InputOutputResponse FromBytes(byte[] buffer)
    {
        // Unlike the request, the reply has no PLC id, so the first array starts right after the
        // header.
        var response = new InputOutputResponse { AnalogueInputs = ShortArray.Read(buffer, (int)Header.Size, out var index) };
        response.DigitalInputs = ShortArray.Read(buffer, index, out _);
        return response;
    }
}

internal static class ShortArray
{
    /// <summary>
    /// Two bytes for the count plus two per element, as Write lays them out.
    /// </summary>
    public static uint SizeOf(short[] values) => 2 + 2 * (uint)values.Length;

    public static int Write(short[] values, byte[] buffer, int index)
    {
        ByteConversion.ToBytes((short)values.Length).CopyTo(buffer, index);
        for (var i = 0; i < values.Length; ++i)
        {
            ByteConversion.ToBytes(values[i]).CopyTo(buffer, index + 2 + 2 * i);
        }
        return index + 2 + 2 * values.Length;
    }

    public static short[] Read(byte[] buffer, int index, out int next)
    {
        var values = new short[ByteConversion.ToInt16(buffer, index)];
        for (var i = 0; i < values.Length; ++i)
        {
            values[i] = ByteConversion.ToInt16(buffer, index + 2 + 2 * i);
        }
        // Points just past this array so the caller can read the next one.
        next = index + 2 + 2 * values.Length;
        return values;
    }
}

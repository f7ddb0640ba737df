/*
 * Builds, validates and serialises a single Modbus register request. User-facing addresses are
 * one-based and are shifted down by one on the wire. The constructor rejects bad parameters by
 * throwing DeviceException. ToPdu writes the request bytes, and FromPdu parses bytes back and
 * sends the result through the same constructor, so parsed requests obey the same limits. The size
 * properties give the byte lengths of the request and of the reply it expects. ModbusResponse
 * reads the function code, start address, register count and ResponseSize from the request it
 * holds.
 */
using System.Collections.ObjectModel;
using System.Text;

namespace DalneTec.Modbus;

internal class ModbusRequest
{
    #region Constructors

    /// <summary>
    /// Each failed check throws DeviceException with InvalidParameters before any property is
    /// stored, so no half-built request escapes.
    /// </summary>
    internal ModbusRequest(FunctionCode functionCode, ushort startAddress, ushort registerCount = 1, short[]? data = null)
    {
        if (functionCode == FunctionCode.Undefined)
        {
            throw new DeviceException(new DeviceEventArgs(StatusCode.InvalidParameters, functionCode, startAddress,
                registerCount), "The function code cannot be undefined.");
        }

        // Zero is rejected because ToPdu subtracts one from the address, and zero would wrap to
        // 0xFFFF.
        if (startAddress < 1)
        {
            throw new DeviceException(new DeviceEventArgs(StatusCode.InvalidParameters, functionCode, startAddress,
                registerCount), "The start address cannot be less than one.");
        }

        if (registerCount == 0)
        {
            throw new DeviceException(
                new DeviceEventArgs(StatusCode.InvalidParameters, functionCode, startAddress, registerCount),
                "The number of registers cannot be zero.");
        }

        // This is assigned before the remaining checks because IsRead and IsWrite read the
        // property.
        FunctionCode = functionCode;

        // Example: reading 126 registers throws here, while writing 124 throws at the next check
        // because writes are limited to 123.
        if (IsRead && registerCount > MaximumReadRegisters)
        {
            throw new DeviceException(new DeviceEventArgs(StatusCode.InvalidParameters, functionCode, startAddress,
                    registerCount),
                $"The number of registers read in a single operation cannot be greater than {MaximumReadRegisters}.");
        }

        if (IsWrite && registerCount > MaximumWriteRegisters)
        {
            throw new DeviceException(new DeviceEventArgs(StatusCode.InvalidParameters, functionCode, startAddress,
                    registerCount),
                $"The number of registers written in a single operation cannot be greater than {MaximumWriteRegisters}.");
        }

        if (IsWrite)
        {
            // A single-register write has a count of one, so its data array must hold exactly one
            // value.
            if (data == null || data.Length != registerCount)
            {
                throw new DeviceException(new DeviceEventArgs(StatusCode.InvalidParameters, functionCode, startAddress,
                        registerCount),
                    "The length of the data array doesn't match the number of registers to be written.");
            }
        }

        StartAddress = startAddress;
        RegisterCount = registerCount;
        _data = data;
    }

    #endregion Constructors

    #region Properties

    internal static ushort MaximumReadRegisters => 125;

    internal static ushort MaximumWriteRegisters => 123;

    internal FunctionCode FunctionCode { get; }

    internal ushort StartAddress { get; }

    internal ushort RegisterCount { get; }

    internal bool IsRead => FunctionCode is FunctionCode.ReadHoldingRegisters or FunctionCode.ReadInputRegisters;

    internal bool IsWrite =>
        FunctionCode is FunctionCode.WriteSingleRegister or FunctionCode.WriteMultipleRegisters;

    /// <summary>
    /// Reads and single writes need 5 bytes: function code, two address bytes, then two count or
    /// value bytes. A multiple write adds a byte count and two bytes per register, so 3 registers
    /// need 12 bytes.
    /// </summary>
    internal int RequestSize
    {
        get
        {
            switch (FunctionCode)
            {
                case FunctionCode.ReadHoldingRegisters:
                    return 5;
                case FunctionCode.ReadInputRegisters:
                    return 5;
                case FunctionCode.WriteSingleRegister:
                    return 5;
                case FunctionCode.WriteMultipleRegisters:
                    return 6 + 2 * RegisterCount;
                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// A read reply is the function code, a byte count, then two bytes per register, so 3 registers
    /// need 8 bytes; both write replies are a fixed 5-byte echo.
    /// </summary>
    internal int ResponseSize
    {
        get
        {
            switch (FunctionCode)
            {
                case FunctionCode.ReadHoldingRegisters:
                    return 2 + 2 * RegisterCount;
                case FunctionCode.ReadInputRegisters:
                    return 2 + 2 * RegisterCount;
                case FunctionCode.WriteSingleRegister:
                    return 5;
                case FunctionCode.WriteMultipleRegisters:
                    return 5;
                default:
                    return 0;
            }
        }
    }

    internal int ReceivedDataSize
    {
        get
        {
            if (IsRead)
            {
                return 2 * RegisterCount;
            }

            return 0;
        }
    }

    /// <summary>
    /// A new read-only wrapper is returned on each call, viewing the stored array.
    /// </summary>
    internal ReadOnlyCollection<short>? Data => _data == null ? null : new ReadOnlyCollection<short>(_data);

    #endregion Properties

    #region Public & Internal Methods

    internal byte[] ToPdu()
    {
        var pdu = new byte[RequestSize];

        pdu[0] = (byte)FunctionCode;

        // nb. We subtract one from the start address as Modbus slave addresses are zero-based.
        var bytes = BitConverter.GetBytes((ushort)(StartAddress - 1));
        // bytes[1] is written before bytes[0]; with BitConverter's little-endian output this puts
        // the high byte first. E.g. start address 40 becomes 39, giving pdu[1]=0x00 and
        // pdu[2]=0x27.
        pdu[1] = bytes[1];
        pdu[2] = bytes[0];

        switch (FunctionCode)
        {
            case FunctionCode.ReadHoldingRegisters:
            case FunctionCode.ReadInputRegisters:
                bytes = BitConverter.GetBytes(RegisterCount);
                pdu[3] = bytes[1];
                pdu[4] = bytes[0];
                break;

            case FunctionCode.WriteSingleRegister:
                bytes = BitConverter.GetBytes(_data![0]); // number of registers is always one
                pdu[3] = bytes[1];
                pdu[4] = bytes[0];
                break;

            case FunctionCode.WriteMultipleRegisters:
                bytes = BitConverter.GetBytes(RegisterCount);
                pdu[3] = bytes[1];
                pdu[4] = bytes[0];
                // At most 123 registers gives 246, which still fits the single byte-count field.
                bytes = new[] { (byte)(2 * RegisterCount) };
                pdu[5] = bytes[0];
                var index = 6;
                foreach (var value in _data!)
                {
                    bytes = BitConverter.GetBytes(value);
                    pdu[index++] = bytes[1];
                    pdu[index++] = bytes[0];
                }

                break;
        }

        return pdu;
    }

    internal static ModbusRequest? FromPdu(byte[] pdu)
    {
        // Input shorter than five bytes, or whose first byte is no known function code, yields
        // null instead of throwing.
        if (pdu.Length < 5 || !Enum.IsDefined(typeof(FunctionCode), pdu[0]))
        {
            return null;
        }

        var functionCode = (FunctionCode)pdu[0];

        // nb. we need to plus one here because the TCP Modbus addresses are zero-based. i.e. 002F refers to register 40 in a control program. 
        var startAddress = (ushort)(TypeHelper.SetBytes(pdu[2], pdu[1]) + 1);
        // Stays 1 for a single-register write, whose bytes 3-4 carry the value, not a count.
        ushort registerCount = 1;
        short[]? data = null;
        switch (functionCode)
        {
            case FunctionCode.ReadHoldingRegisters:
            case FunctionCode.ReadInputRegisters:
                registerCount = (ushort)TypeHelper.SetBytes(pdu[4], pdu[3]);
                break;
            case FunctionCode.WriteSingleRegister:
                data =
                [
                    TypeHelper.SetBytes(pdu[4], pdu[3])
                ];
                break;
            case FunctionCode.WriteMultipleRegisters:
                registerCount = (ushort)TypeHelper.SetBytes(pdu[4], pdu[3]);
                // A multiple write needs six header bytes plus two per register; anything shorter
                // yields null.
                if (pdu.Length < 6 + 2 * registerCount)
                {
                    return null;
                }

                var index = 0;
                data = new short[registerCount];
                // Values start at byte 6, and the byte-count field at pdu[5] is not read.
                for (var i = 6; index < registerCount; i += 2)
                {
                    data[index++] = TypeHelper.SetBytes(pdu[i + 1], pdu[i]);
                }

                break;
        }

        // Re-running the constructor means out-of-range parsed values throw DeviceException rather
        // than returning null; e.g. wire address 0xFFFF plus one wraps to 0 and is rejected.
        return new ModbusRequest(functionCode, startAddress, registerCount, data);
    }

    /// <inheritdoc />
    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        // Any request that is not a read is described as a write.
        if (IsRead)
        {
            stringBuilder.AppendFormat("Read of {0} register(s) starting at register {1}", RegisterCount, StartAddress);
        }
        else
        {
            stringBuilder.AppendFormat("Write of {0} register(s) starting at register {1}", RegisterCount,
                StartAddress);
        }

        return stringBuilder.ToString();
    }

    #endregion Public & Internal Methods

    #region Fields

    private readonly short[]? _data;

    #endregion Fields
}

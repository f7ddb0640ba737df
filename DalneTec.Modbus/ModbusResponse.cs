/*
 * Holds the result of one request: either a Modbus exception code, or for reads the register
 * values. It can be parsed from reply bytes or built directly from values. It keeps the
 * ModbusRequest it answers, and ToPdu uses that request's function code, start address, register
 * count and ResponseSize to rebuild the reply bytes.
 */
using System.Collections.ObjectModel;
namespace DalneTec.Modbus;

internal class ModbusResponse
{
    #region Constructors

    internal ModbusResponse(ModbusRequest request, byte[] responseBytes)
    {
        Request = request;
        // A reply whose first byte differs from the request's function code counts as an error,
        // and byte 1 then holds the exception code, matching the two-byte form ToPdu writes.
        IsError = responseBytes[0] != (byte)request.FunctionCode;
        if (IsError)
        {
            ExceptionCode = responseBytes[1];
        }
        else
        {
            // Write replies carry no register values, so _data stays null and HasData is false.
            if (!request.IsRead)
            {
                return;
            }

            // Register i sits at bytes 2+2i (high) and 3+2i (low). E.g. reply bytes [fc, 4, 0x12,
            // 0x34, 0xFF, 0xFE] give 0x1234 and -2.
            _data = new short[request.RegisterCount];
            var data = new byte[2];
            for (var i = 0; i < request.RegisterCount; i++)
            {
                data[0] = responseBytes[2 + i * 2 + 1];
                data[1] = responseBytes[2 + i * 2];
                _data[i] = BitConverter.ToInt16(data, 0);
            }
        }
    }

    /// <summary>
    /// A non-null exception code marks an error; the data array reference is stored as given.
    /// </summary>
    internal ModbusResponse(ModbusRequest request, byte? exceptionCode = null, short[]? data = null)
    {
        Request = request;
        IsError = exceptionCode != null;

        if (IsError)
        {
            ExceptionCode = exceptionCode.GetValueOrDefault();
        }

        _data = data;
    }

    #endregion Constructors

    #region Properties

    internal ModbusRequest Request { get; }

    internal bool IsError { get; }

    internal byte ExceptionCode { get; }

    internal bool HasData => _data != null;

    /// <summary>
    /// Each call copies the values into a new list, so callers never see later changes to the
    /// stored array.
    /// </summary>
    internal ReadOnlyCollection<short>? Data => _data == null ? null : new ReadOnlyCollection<short>(new List<short>(_data));

    #endregion Properties

    #region Public & Internal Methods

    internal byte[] ToPdu()
    {
        if (IsError)
        {
            // E.g. function code 3 with exception code 2 yields bytes 0x83, 0x02.
            return [(byte)((byte)Request.FunctionCode + 0x80), ExceptionCode];
        }

        var pdu = new byte[Request.ResponseSize];
        pdu[0] = (byte)Request.FunctionCode;
        switch (Request.FunctionCode)
        {
            case FunctionCode.ReadHoldingRegisters:
            case FunctionCode.ReadInputRegisters:
                // Two bytes per register; the 125-register read limit gives at most 250, which
                // fits a byte.
                pdu[1] = (byte)(Request.RegisterCount * 2);
                var index = 2;
                for (var i = 0; i < Request.RegisterCount; i++)
                {
                    var bytes = BitConverter.GetBytes(Data![i]);
                    pdu[index++] = bytes[1];
                    pdu[index++] = bytes[0];
                }

                break;
            case FunctionCode.WriteSingleRegister:
            {
                // Write replies echo the zero-based address, followed by the written value for a
                // single write or the register count for a multiple write.
                var bytes = BitConverter.GetBytes((ushort)(Request.StartAddress - 1));
                pdu[1] = bytes[1];
                pdu[2] = bytes[0];
                bytes = BitConverter.GetBytes(_data![0]);
                pdu[3] = bytes[1];
                pdu[4] = bytes[0];
                break;
            }
            case FunctionCode.WriteMultipleRegisters:
            {
                var bytes = BitConverter.GetBytes((ushort)(Request.StartAddress - 1));
                pdu[1] = bytes[1];
                pdu[2] = bytes[0];
                bytes = BitConverter.GetBytes(Request.RegisterCount);
                pdu[3] = bytes[1];
                pdu[4] = bytes[0];
                break;
            }
        }

        return pdu;
    }

    /// <summary>
    /// This uses the same +128 encoding as ToPdu but works from raw bytes, for when no request
    /// object exists.
    /// </summary>
    internal static byte[] GetExceptionPdu(byte functionCode, byte exceptionCode) => [(byte)(functionCode + 128), exceptionCode];

    #endregion Public & Internal Methods

    #region Fields

    private readonly short[]? _data;

    #endregion Fields
}

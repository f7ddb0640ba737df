/*
 * Carries the outcome of one device operation: its status, the kind of operation, the register
 * range, whether it ran asynchronously, an optional Modbus exception code and optional register
 * data. Each constructor sets these fields in one of three ways. The first takes the status
 * directly. The second derives the operation from a Modbus function code. The third derives the
 * status from a Modbus exception code. ToString gives a status message, and the IFormattable
 * overload can add a description of the operation and its data, chosen by format string.
 */
using System.Text;

namespace DalneTec.Modbus;

public class DeviceEventArgs : EventArgs, IFormattable
{
    public DeviceEventArgs(StatusCode statusCode, Operation operation, ushort startAddress, ushort registerCount,
        bool? isAsynchronous = null, short[]? data = null)
    {
        StatusCode = statusCode;
        Operation = operation;
        IsAsynchronous = isAsynchronous;
        StartAddress = startAddress;
        RegisterCount = registerCount;
        _data = data;
    }

    /// <summary>
    /// Only ReadHoldingRegisters and the two write codes map to an operation here; any other
    /// function code, ReadInputRegisters included, leaves Operation at its enum default value.
    /// </summary>
    public DeviceEventArgs(StatusCode statusCode, FunctionCode functionCode, ushort startAddress, ushort registerCount,
        bool? isAsynchronous = null, short[]? data = null)
    {
        StatusCode = statusCode;
        switch (functionCode)
        {
            case FunctionCode.ReadHoldingRegisters:
                Operation = Operation.Read;
                break;
            case FunctionCode.WriteSingleRegister or FunctionCode.WriteMultipleRegisters:
                Operation = Operation.Write;
                break;
        }

        IsAsynchronous = isAsynchronous;
        StartAddress = startAddress;
        RegisterCount = registerCount;
        _data = data;
    }

    /// <summary>
    /// Exception code 1 becomes UnsupportedDeviceOperation, 2 and 3 both become InvalidParameters,
    /// and 4 or any other value becomes OperationFailed; the raw byte is still kept in
    /// ExceptionCode so ToString can show it.
    /// </summary>
    public DeviceEventArgs(byte exceptionCode, Operation operation, ushort startAddress, ushort registerCount,
        bool? isAsynchronous = null, short[]? data = null)
    {
        switch (exceptionCode)
        {
            case 0x01:
                StatusCode = StatusCode.UnsupportedDeviceOperation;
                break;
            case 0x02:
                StatusCode = StatusCode.InvalidParameters;
                break;
            case 0x03:
                StatusCode = StatusCode.InvalidParameters;
                break;
            case 0x04:
                StatusCode = StatusCode.OperationFailed;
                break;
            default:
                StatusCode = StatusCode.OperationFailed;
                break;
        }

        ExceptionCode = exceptionCode;
        Operation = operation;
        IsAsynchronous = isAsynchronous;
        StartAddress = startAddress;
        RegisterCount = registerCount;
        _data = data;
    }

    /// <summary>
    ///     Operation succeeded.
    /// </summary>
    public bool Succeeded => StatusCode == StatusCode.Success;

    public bool Failed => !Succeeded;

    public StatusCode StatusCode { get; }

    public Operation Operation { get; }

    public ushort StartAddress { get; }

    public ushort RegisterCount { get; }

    /// <summary>
    /// Null when the constructor was given no value; GetOperationDescription then drops the
    /// Synchronous/Asynchronous prefix and capitalises the operation word instead.
    /// </summary>
    public bool? IsAsynchronous { get; }

    /// <summary>
    /// Only the exception-code constructor sets this; the other two leave it null.
    /// </summary>
    public byte? ExceptionCode { get; }

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();

        // Any status value not listed falls to the default text rather than throwing.
        switch (StatusCode)
        {
            case StatusCode.Success:
                stringBuilder.Append("The operation completed successfully.");
                break;

            case StatusCode.OperationFailed:
                stringBuilder.Append("The operation failed.");
                break;

            case StatusCode.UnsupportedDeviceOperation:
                stringBuilder.Append("The requested operation is not supported by the connected instrument.");
                break;

            case StatusCode.UnsupportedSdkOperation:
                stringBuilder.Append("The requested operation is not supported by the SDK.");
                break;

            case StatusCode.Timeout:
                stringBuilder.Append("The operation timed out.");
                break;

            case StatusCode.OperationCurrentlyUnavailable:
                stringBuilder.Append("The requested operation is not currently available.");
                break;

            case StatusCode.InvalidParameters:
                stringBuilder.Append("The supplied parameters are invalid.");
                break;

            case StatusCode.NotConnected:
                stringBuilder.Append("There is no connected instrument.");
                break;

            default:
                stringBuilder.Append("Unrecognised status code.");
                break;
        }

        // The raw Modbus code is appended in parentheses, e.g. exception code 2 gives "The
        // supplied parameters are invalid. (2)".
        if (ExceptionCode != null)
        {
            stringBuilder.AppendFormat(" ({0})", ExceptionCode.Value);
        }

        return stringBuilder.ToString();
    }

    public string ToString(string? format, IFormatProvider? formatProvider)
    {
        // A provider that returns an ICustomFormatter for this type takes over completely, and the
        // format string below is not interpreted.
        if (formatProvider?.GetFormat(GetType()) is ICustomFormatter formatter)
        {
            return formatter.Format(format, this, formatProvider);
        }

        // "m" gives the status message, "o" the operation description, and "mo" or "om" both
        // joined by a line break; a null or unknown format falls back to the status message.
        switch (format)
        {
            case "m":
                return ToString();

            case "o":
                return GetOperationDescription();

            case "mo":
            case "om":
                var stringBuilder = new StringBuilder(ToString());
                stringBuilder.AppendLine();
                stringBuilder.Append(GetOperationDescription());
                return stringBuilder.ToString();

            default:
                return ToString();
        }
    }

    private string GetOperationDescription()
    {
        var stringBuilder = new StringBuilder();

        // Example: IsAsynchronous false, a read of 3 registers at 40 gives "Synchronous read of 3
        // register(s) from address 40."; with null it gives "Read of 3 register(s) from address
        // 40.". Connect and Disconnect get no full stop.
        if (IsAsynchronous != null)
        {
            stringBuilder.Append(IsAsynchronous.Value ? "Asynchronous" : "Synchronous");
            switch (Operation)
            {
                case Operation.Connect:
                    stringBuilder.Append(" connection");
                    break;

                case Operation.Disconnect:
                    stringBuilder.Append(" disconnection");
                    break;

                case Operation.Read:
                    stringBuilder.AppendFormat(" read of {0} register(s) from address {1}.", RegisterCount,
                        StartAddress);
                    break;

                case Operation.Write:
                    stringBuilder.AppendFormat(" write of {0} register(s) to address {1}.", RegisterCount,
                        StartAddress);
                    break;
            }
        }
        else
        {
            switch (Operation)
            {
                case Operation.Connect:
                    stringBuilder.Append("Connection");
                    break;

                case Operation.Disconnect:
                    stringBuilder.Append("Disconnection");
                    break;

                case Operation.Read:
                    stringBuilder.AppendFormat("Read of {0} register(s) from address {1}.", RegisterCount, StartAddress);
                    break;

                case Operation.Write:
                    stringBuilder.AppendFormat("Write of {0} register(s) to address {1}.", RegisterCount, StartAddress);
                    break;
            }
        }

        // Each value prints as four hex digits, so data {1, -1} adds a new line "Data: 0x0001
        // 0xFFFF".
        if (_data != null)
        {
            stringBuilder.AppendLine();
            stringBuilder.Append("Data:");
            foreach (var t in _data)
            {
                stringBuilder.AppendFormat(" 0x{0:X4}", t);
            }
        }

        return stringBuilder.ToString();
    }

    #region Fields

    /// <summary>
    /// Only the operation description reads this array; no property exposes it.
    /// </summary>
    private readonly short[]? _data;

    #endregion Fields
}

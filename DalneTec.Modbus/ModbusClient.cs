using System.Text;
using System.Net;

namespace DalneTec.Modbus;

public sealed class ModbusClient : ILandModbus, IModbusSynchronisation, IDisposable
{
    #region Constructors

    /// <summary>
    ///     Initialises a new ModbusClient object.
    /// </summary>
    public ModbusClient()
    {
    }

    #endregion Constructors

    #region Events

    /// <summary>
    ///     Occurs when a message is sent from the device.
    /// </summary>
    public event EventHandler<DeviceEventArgs>? DeviceEvent;

    #endregion Events

    #region Properties

    public ModbusType ModbusType => ModbusType.Client;


    /// <summary>
    ///     The time (in milliseconds) to wait for a response from the instrument before timing out the connection.
    ///     This value should be set to a positive number.
    /// </summary>
    public uint TimeoutMs
    {
        get => _clientConnection != null ? _clientConnection.AsynchronousTimeout : 1000;
        set
        {
            if (_clientConnection != null)
            {
                _clientConnection.AsynchronousTimeout = value;
            }
        }
    }

    /// <summary>
    ///     Gets an indication of whether an instrument is connected.
    /// </summary>
    public bool IsConnected => _clientConnection != null && _clientConnection.IsConnected;

    /// <summary>
    ///     Gets an indication of whether an ongoing Modbus operation is in progress.
    /// </summary>
    public bool InProgress => _clientConnection != null && _clientConnection.InProgress;

    /// <summary>
    ///     Gets the IP address of the connected instrument.
    /// </summary>
    public IPAddress Address =>
        _clientConnection != null ? _clientConnection.Address : new IPAddress(new byte[4]);

    /// <summary>
    ///     Gets the operation last performed.
    /// </summary>
    public Operation Operation { get; set; }

    #endregion Properties

    #region Public Functions

    /// <summary>
    ///     Establishes a Modbus TCP Client connection.
    /// </summary>
    /// <param name="address">The instrument's IP address.</param>
    /// <param name="connectTimeout">The connection timeout in milliseconds.</param>
    public DeviceEventArgs Connect(IPAddress address, int connectTimeout = 1500)
    {
        if (!IsConnected)
        {
            _clientConnection = new TcpClientConnection(address, _modbusTcpPort);
            _clientConnection.DeviceEvent += OnDeviceEvent;
            if (!_clientConnection.Connect(connectTimeout))
            {
                return new DeviceEventArgs(StatusCode.OperationFailed, Operation.Connect, 0, 0, false);
            }
        }

        return new DeviceEventArgs(StatusCode.Success, Operation.Connect, 0, 0, false);
    }

    /// <summary>
    ///     Begins a Modbus TCP Client connection using asynchronous operations. This method will return to the caller prior to
    ///     the
    ///     connection being established.
    /// </summary>
    public DeviceEventArgs BeginConnect(IPAddress address)
    {
        if (!IsConnected)
        {
            _clientConnection = new TcpClientConnection(address, _modbusTcpPort);
            _clientConnection.DeviceEvent += OnDeviceEvent;
            if (!_clientConnection.BeginConnect())
            {
                return new DeviceEventArgs(StatusCode.OperationFailed, Operation.Connect, 0, 0, false);
            }
        }

        return new DeviceEventArgs(StatusCode.Success, Operation.Connect, 0, 0, true);
    }

    /// <summary>
    ///     Disconnects from the TCP client connection.
    /// </summary>
    public DeviceEventArgs Disconnect()
    {
        if (_clientConnection != null)
        {
            if (!_clientConnection.Disconnect())
            {
                return new DeviceEventArgs(StatusCode.OperationFailed, Operation.Disconnect, 0, 0, false);
            }

            _clientConnection.DeviceEvent -= OnDeviceEvent;
            _clientConnection.Dispose();
            _clientConnection = null;
        }

        return new DeviceEventArgs(StatusCode.Success, Operation.Disconnect, 0, 0, false);
    }

    /// <summary>
    ///     Read a register.
    /// </summary>
    /// <param name="address">The device register's address</param>
    /// <param name="value">The value read from the register.</param>
    public DeviceEventArgs Read(ushort address, out short value)
    {
        value = 0;

        if (!IsConnected)
        {
            return new DeviceEventArgs(StatusCode.NotConnected, Operation.Read, address, 1, false);
        }

        if (InProgress)
        {
            return new DeviceEventArgs(StatusCode.OperationCurrentlyUnavailable, Operation.Read, address, 1, false);
        }

        var modbusRequest = new ModbusRequest(FunctionCode.ReadHoldingRegisters, address, 1);
        var modbusResponse = _clientConnection!.ProcessRequest(modbusRequest);
        if (!modbusResponse.IsError)
        {
            value = modbusResponse.Data![0];
            Operation = Operation.Read;
            return new DeviceEventArgs(StatusCode.Success, Operation.Read, address, 1, false);
        }

        return new DeviceEventArgs(modbusResponse.ExceptionCode, Operation.Read, address, 1, false);
    }

    /// <summary>
    ///     Read several registers.
    /// </summary>
    /// <param name="startAddress">The address of the first register.</param>
    /// <param name="registerCount">The number of registers to read.</param>
    /// <param name="values">The array of values read from the specified number of registers beginning at the start address.</param>
    public DeviceEventArgs Read(ushort startAddress, ushort registerCount, out short[] values)
    {
        values = new short[registerCount];

        if (!IsConnected)
        {
            return new DeviceEventArgs(StatusCode.NotConnected, Operation.Read, startAddress, registerCount, false);
        }

        if (InProgress)
        {
            return new DeviceEventArgs(StatusCode.OperationCurrentlyUnavailable, Operation.Read, startAddress,
                registerCount, false);
        }

        var numberOfBlocks = registerCount / MaximumBlockSize;
        if (registerCount % MaximumBlockSize != 0)
        {
            numberOfBlocks++;
        }

        var tempStartAddress = startAddress;
        var tempRegisterCount = Math.Min(registerCount, MaximumBlockSize);
        ushort arrayIndex = 0;
        for (var block = 0; block < numberOfBlocks; block++)
        {
            var modbusRequest = new ModbusRequest(FunctionCode.ReadHoldingRegisters, tempStartAddress,
                tempRegisterCount);
            var modbusResponse = _clientConnection!.ProcessRequest(modbusRequest);
            if (!modbusResponse.IsError)
            {
                Array.Copy(modbusResponse.Data!.ToArray(), 0, values, arrayIndex, tempRegisterCount);
            }
            else
            {
                return new DeviceEventArgs(modbusResponse.ExceptionCode, Operation.Read, startAddress, registerCount,
                    false);
            }

            tempStartAddress += tempRegisterCount;
            arrayIndex += tempRegisterCount;
            var lengthLeft = registerCount - arrayIndex;
            tempRegisterCount = (ushort)Math.Min(lengthLeft, MaximumBlockSize);
        }

        Operation = Operation.Read;
        return new DeviceEventArgs(StatusCode.Success, Operation.Read, startAddress, registerCount, false);
    }

    /// <summary>
    ///     Write a value to a register.
    /// </summary>
    /// <param name="address">The device register address.</param>
    /// <param name="value">The value to write to the device register.</param>
    public DeviceEventArgs Write(ushort address, short value)
    {
        if (!IsConnected)
        {
            return new DeviceEventArgs(StatusCode.NotConnected, Operation.Write, address, 1, false);
        }

        if (InProgress)
        {
            return new DeviceEventArgs(StatusCode.OperationCurrentlyUnavailable, Operation.Write, address, 1, false);
        }

        var modbusRequest = new ModbusRequest(FunctionCode.WriteSingleRegister, address, 1, [value]);
        var modbusResponse = _clientConnection!.ProcessRequest(modbusRequest);
        if (!modbusResponse.IsError)
        {
            Operation = Operation.Write;
            return new DeviceEventArgs(StatusCode.Success, Operation.Write, address, 1, false);
        }

        return new DeviceEventArgs(modbusResponse.ExceptionCode, Operation.Write, address, 1, false);
    }

    /// <summary>
    ///     Write values to several registers.
    /// </summary>
    /// <param name="startAddress">The register address to write to first.</param>
    /// <param name="registerCount">The number of registers to write.</param>
    /// <param name="values">An array of values to write to the specified multiple registers.</param>
    public DeviceEventArgs Write(ushort startAddress, ushort registerCount, short[] values)
    {
        if (!IsConnected)
        {
            return new DeviceEventArgs(StatusCode.NotConnected, Operation.Write, startAddress, registerCount, false);
        }

        if (InProgress)
        {
            return new DeviceEventArgs(StatusCode.OperationCurrentlyUnavailable, Operation.Write, startAddress,
                registerCount, false);
        }

        var numberOfBlocks = registerCount / MaximumBlockSize;
        if (registerCount % MaximumBlockSize != 0)
        {
            numberOfBlocks++;
        }

        var tempStartAddress = startAddress;
        var tempRegisterCount = Math.Min(registerCount, MaximumBlockSize);
        ushort arrayIndex = 0;
        for (var block = 0; block < numberOfBlocks; block++)
        {
            var tempValues = new short[tempRegisterCount];
            Array.Copy(values, arrayIndex, tempValues, 0, tempRegisterCount);
            var modbusRequest = new ModbusRequest(FunctionCode.WriteMultipleRegisters, tempStartAddress,
                tempRegisterCount, tempValues);
            var modbusResponse = _clientConnection!.ProcessRequest(modbusRequest);
            if (modbusResponse.IsError)
            {
                return new DeviceEventArgs(modbusResponse.ExceptionCode, Operation.Write, startAddress, registerCount,
                    false);
            }

            tempStartAddress += tempRegisterCount;
            arrayIndex += tempRegisterCount;
            var lengthLeft = registerCount - arrayIndex;
            tempRegisterCount = (ushort)Math.Min(lengthLeft, MaximumBlockSize);
        }

        Operation = Operation.Write;
        return new DeviceEventArgs(StatusCode.Success, Operation.Write, startAddress, registerCount, false);
    }

    /// <summary>
    ///     Attempts to read a register asynchronously by adding the request to an outgoing queue. This method does not wait for
    ///     the
    ///     response.
    /// </summary>
    /// <param name="address">The device register's address</param>
    public DeviceEventArgs BeginRead(ushort address)
    {
        if (!IsConnected)
        {
            return new DeviceEventArgs(StatusCode.NotConnected, Operation.Read, address, 1, true);
        }

        if (InProgress)
        {
            return new DeviceEventArgs(StatusCode.OperationCurrentlyUnavailable, Operation.Read, address, 1, true);
        }

        var modbusRequest = new ModbusRequest(FunctionCode.ReadHoldingRegisters, address, 1);
        Operation = Operation.Read;
        return _clientConnection!.BeginProcessRequest(modbusRequest);
    }

    /// <summary>
    ///     Attempts to read several registers asynchronously by adding the request to an outgoing queue. This method does not
    ///     wait for
    ///     the response.
    /// </summary>
    /// <param name="startAddress">The address of the first register.</param>
    /// <param name="registerCount">The number of registers to read.</param>
    public DeviceEventArgs BeginRead(ushort startAddress, ushort registerCount)
    {
        if (!IsConnected)
        {
            return new DeviceEventArgs(StatusCode.NotConnected, Operation.Read, startAddress, registerCount, true);
        }

        if (InProgress)
        {
            return new DeviceEventArgs(StatusCode.OperationCurrentlyUnavailable, Operation.Read, startAddress,
                registerCount, true);
        }

        var modbusRequest = new ModbusRequest(FunctionCode.ReadHoldingRegisters, startAddress, registerCount);
        Operation = Operation.Read;
        return _clientConnection!.BeginProcessRequest(modbusRequest);
    }

    /// <summary>
    ///     Attempts to write to a register asynchronously by adding the request to an outgoing queue. This method does not wait
    ///     for
    ///     the response.
    /// </summary>
    /// <param name="address">The register address to write to first.</param>
    /// <param name="value">The value to write to the device register.</param>
    public DeviceEventArgs BeginWrite(ushort address, short value)
    {
        if (!IsConnected)
        {
            return new DeviceEventArgs(StatusCode.NotConnected, Operation.Write, address, 1, false);
        }

        if (InProgress)
        {
            return new DeviceEventArgs(StatusCode.OperationCurrentlyUnavailable, Operation.Write, address, 1, false);
        }

        var modbusRequest = new ModbusRequest(FunctionCode.WriteSingleRegister, address, 1, [value]);
        Operation = Operation.Write;
        return _clientConnection!.BeginProcessRequest(modbusRequest);
    }

    /// <summary>
    ///     Attempts to write to several registers asynchronously by adding the request to an outgoing queue. This method does
    ///     not
    ///     wait for the response.
    /// </summary>
    /// <param name="startAddress">The register address to start writing to.</param>
    /// <param name="registerCount">The number of registers to write.</param>
    /// <param name="values">The array of values to write to the specified number of registers beginning at the start address.</param>
    public DeviceEventArgs BeginWrite(ushort startAddress, ushort registerCount, short[] values)
    {
        if (!IsConnected)
        {
            return new DeviceEventArgs(StatusCode.NotConnected, Operation.Write, startAddress, registerCount, false);
        }

        if (InProgress)
        {
            return new DeviceEventArgs(StatusCode.OperationCurrentlyUnavailable, Operation.Write, startAddress,
                registerCount, false);
        }

        var modbusRequest =
            new ModbusRequest(FunctionCode.WriteMultipleRegisters, startAddress, registerCount, values);
        Operation = Operation.Write;
        return _clientConnection!.BeginProcessRequest(modbusRequest);
    }

    public override string ToString()
    {
        var stringBuilder = new StringBuilder("Modbus Instrument, ");
        if (_clientConnection != null)
        {
            stringBuilder.Append(_clientConnection.Address);
            stringBuilder.Append(", ");
        }

        stringBuilder.Append(IsConnected ? "Connected" : "Disconnected");
        return stringBuilder.ToString();
    }

    public void Dispose()
    {
        Dispose(true);
    }

    #endregion Public Functions

    #region Private & Protected Methods

    private void OnDeviceEvent(object? sender, DeviceEventArgs e)
    {
        DeviceEvent?.Invoke(this, e);
    }

    private void Dispose(bool isDisposing)
    {
        if (_alreadyDisposed)
        {
            return;
        }

        if (isDisposing)
        {
            _clientConnection?.Dispose();
        }

        _alreadyDisposed = true;
    }

    #endregion Private Methods

    #region Fields

    private TcpClientConnection? _clientConnection;
    private bool _alreadyDisposed;
    private readonly int _modbusTcpPort = 502;
    private const ushort MaximumBlockSize = 120;

    #endregion Fields

    #region Modbus (EasyModbusTCP) Methods

    /// <summary>
    /// Writes a value to an input register.
    /// </summary>
    /// <param name="register">The register to write to.</param>
    /// <param name="value">The value to write.</param>
    public void WriteRegister(ushort register, short value)
    {
        BeginWrite(register, value);
    }

    /// <summary>
    /// Reads a value from an input register, waiting for the response.
    /// </summary>
    /// <param name="register">The register address to read from.</param>
    /// <param name="value">The value to be returned.</param>
    /// <returns>True if successful, false if there was an error.</returns>
    public bool ReadRegister(ushort register, out short value)
    {
        value = 0;
        var result = Read(register, out var outputValue);
        if (result.Failed)
        {
            return false;
        }
        
        value = outputValue;
        return true;
    }

    #endregion Modbus (EasyModbusTCP) Methods
}

/*
 * Enumerations shared across the library: the Modbus function codes the server dispatches on, the
 * client or server role, the server lifecycle states, the kind of operation reported in events,
 * and the status codes that calls return.
 */
namespace DalneTec.Modbus
{
    public enum FunctionCode : byte
    {
        /// <summary>
        /// Stands for a request that could not be parsed; like any unlisted code, the server
        /// answers it with an illegal-function exception.
        /// </summary>
        Undefined = 0,
        ReadHoldingRegisters = 0x03,
        ReadInputRegisters = 0x04,
        WriteSingleRegister = 6,
        WriteMultipleRegisters = 16
    }

	public enum ModbusType
	{
		None,
		Client,
		Server
	}

	public enum ServerState
	{
		Idle,
		Starting,
		WaitingForConnection,
		Connected,
		Stopping
	}

	public enum Operation 
    {
        Connect,
        Disconnect,
        Read,
        Write
    }

	/// <summary>
	/// Defines the return code for function calls.
	/// </summary>
	public enum StatusCode
    {
        Success = 0,
        OperationFailed = 1,
        UnsupportedDeviceOperation = 2,
        UnsupportedSdkOperation = 3,
        Timeout = 4,
        OperationCurrentlyUnavailable = 5,
        InvalidParameters = 6, // e.g. IP oob
        NotConnected = 7
    }
}

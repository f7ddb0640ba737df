using System;

namespace DalneTec.Modbus
{
	/// <summary>
	/// Synchronises the in-device and out-device register table for the server. Do not implement this on any devices as it is a server only function.
	/// </summary>
	public interface IModbusSynchronisation
    {
		/// <summary>
		/// Gets the ModbusType of the device. Use this to check whether the device is Client/Server
		/// </summary>
	    ModbusType ModbusType { get; }

		/// <summary>
		/// Write to the server's register table.
		/// </summary>
		/// <param name="register"></param>
		/// <param name="value"></param>
		void WriteRegister(ushort register, Int16 value);

		/// <summary>
		/// Read from the server's register table.
		/// </summary>
		/// <param name="register"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		bool ReadRegister(ushort register, out Int16 value);

		bool IsConnected { get; }
		/// <summary>
		/// Operation is one of Connect, Disconnect, Read or Write; it has no idle value, so it
		/// alone cannot show that nothing is in progress.
		/// </summary>
		Operation Operation { get; }
	}

}

/*
 * Declares the client-side device contract: connecting to an address, reading and writing 16-bit
 * registers, and reporting through DeviceEvent. Each operation returns a DeviceEventArgs. The
 * blocking variants also hand register values back through out parameters. The Begin variants have
 * no out parameter, so their read results can arrive only through DeviceEvent.
 */
using System;
using System.Net;

namespace DalneTec.Modbus
{
	public interface ILandModbus
	{
		event EventHandler<DeviceEventArgs> DeviceEvent;

		uint TimeoutMs { get; set; }

        // PROPERTIES
        bool IsConnected { get; }

		bool InProgress { get; }

		IPAddress Address { get; }

		// CONNECTION
		DeviceEventArgs Connect(IPAddress address, int connectTimeout);
		DeviceEventArgs BeginConnect(IPAddress address);
		DeviceEventArgs Disconnect();

		// READ/WRITE
		
		DeviceEventArgs Read(ushort address, out Int16 value);
		DeviceEventArgs Read(ushort startAddress, ushort registerCount, out Int16[] values);
		DeviceEventArgs Write(ushort address, Int16 value);
		DeviceEventArgs Write(ushort startAddress, ushort registerCount, Int16[] values);

		// ASYNCHRONOUS READ/WRITE
		DeviceEventArgs BeginRead(ushort address);
		DeviceEventArgs BeginRead(ushort startAddress, ushort registerCount);
		DeviceEventArgs BeginWrite(ushort address, Int16 value);
		DeviceEventArgs BeginWrite(ushort startAddress, ushort registerCount, Int16[] values);

	}
}

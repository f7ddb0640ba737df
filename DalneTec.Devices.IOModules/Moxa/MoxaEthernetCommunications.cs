/*
 * Drives a networked I/O module through the MXIO_CS library on port 502. Connect opens a session
 * and stores its handle in _connectionId, which every later call passes to the library, so Connect
 * must succeed before anything else works. On a good connection it caches the analogue ranges,
 * firmware version and module type. Digital channels are packed into a uint bitmask with channel 0
 * in bit 0, while analogue arrays are passed straight through. Library error codes are returned
 * unchanged, with 0 meaning success.
 */
using System.Net;
using System.Text;

namespace DalneTec.Devices.IOModules.Moxa;

public class MoxaEthernetCommunications : IMoxaCommunications
{
	private int _connectionId;

	public IPAddress IpAddress { get; set; }

	public string LoginPassword { get; set; }
	public static ushort Port => 502;
	public string MacAddress { get; set; }
	public int Ok => 0;
	public int TimeOut => 2001;
	public int AIRange { get; private set; }
	public int AORange { get; private set; }
	public Version FirmwareVersion { get; private set; }
	public int ModuleType { get; private set; }

	public int Connect()
	{
		// A null password is sent as an empty byte array.
		var password = LoginPassword ?? string.Empty;
		var connectionState = new byte[1];

		var error = MXIO_CS.MXEIO_CheckConnection( _connectionId, 500, connectionState );

		// The library writes the new session handle into _connectionId.
		error = MXIO_CS.MXEIO_E1K_Connect(
			Encoding.UTF8.GetBytes( IpAddress.ToString() ),
			Port, 500, out  _connectionId,
			Encoding.UTF8.GetBytes( password ) );

		if( error != 0 )
		{
			return error;
		}

		error = MXIO_CS.MXEIO_CheckConnection( _connectionId, 500, connectionState );

		if( error != 0 )
		{
			return error;
		}

		// States 1 and 2 are returned as the result so callers see a non-zero value; 0 and any
		// other state are treated as connected.
		switch( connectionState[0] )
		{
			case 1:
				return connectionState[0];

			case 2:
				return connectionState[0];

			case 0:
			default:
				{
					var buffer = new ushort[1];
					error = MXIO_CS.E1K_AI_GetRanges( _connectionId, 0, 1, buffer );
					// -1 records a failed range read; the same one-element buffer is then reused
					// for the output range.
					AIRange = error != 0 ? -1 : buffer[0];

					error = MXIO_CS.E1K_AO_GetRanges( _connectionId, 0, 1, buffer );
					AORange = error != 0 ? -1 : buffer[0];

					var version = new byte[4];
					error = MXIO_CS.MXIO_ReadFirmwareRevision( _connectionId, version );

					// On failure FirmwareVersion keeps its previous value, which is null before
					// the first successful read.
					if( error == 0 )
					{
						FirmwareVersion = new Version( version[0], version[1], version[2], version[3] );
					}

					var moduleType = new ushort[1];
					error = MXIO_CS.MXIO_GetModuleType( _connectionId, 0, moduleType );

					if( error == 0 )
					{
						ModuleType = moduleType[0];
					}

					// Returns 0 even if any of the metadata reads above failed.
					return 0;
				}
		}
	}

	public int Disconnect()
	{
		return MXIO_CS.MXEIO_Disconnect( _connectionId );
	}

	public bool CheckConnection()
	{
		var connectionStatus = new byte[1];
		var error = MXIO_CS.MXEIO_CheckConnection( _connectionId, 500, connectionStatus );

		// Connected only when the call succeeds and the state byte is 0, matching the connected
		// case in Connect.
		return error == 0 && connectionStatus[0] == 0;
	}

	public int GetDigitalOutputStates( ref bool[] states )
	{
		var value = new uint[1];
		// Reads starting at channel 0; the count is the caller's array length cast to a byte.
		var error = MXIO_CS.E1K_DO_Reads( _connectionId, 0, (byte)states.Length, value );

		if( error != 0 )
		{
			return error;
		}

		// Example: a value of 5 (binary 101) with three states gives true, false, true.
		var mask = 1u;

		for( var i = 0; i < states.Length; ++i )
		{
			var channelState = ( value[0] & mask ) != 0;
			states[i] = channelState;
			mask <<= 1;
		}

		return 0;
	}

	public int SetDigitalOutputs( bool[] states )
	{
		uint value = 0;
		var mask = 1u;

		// Example: states true, false, true build the value 5 (binary 101).
		for( var i = 0; i < states.Length; ++i )
		{
			if( states[i] )
			{
				value |= mask;
			}

			mask <<= 1;
		}

		return MXIO_CS.E1K_DO_Writes( _connectionId, 0, (byte)states.Length, value );
	}

	public int GetDigitalInputs( ref bool[] states )
	{
		var value = new uint[1];
		var error = MXIO_CS.E1K_DI_Reads( _connectionId, 0, (byte)states.Length, value );

		if( error != 0 )
		{
			return error;
		}

		var mask = 1u;

		for( var i = 0; i < states.Length; ++i )
		{
			var channelState = ( value[0] & mask ) != 0;
			states[i] = channelState;
			mask <<= 1;
		}

		return 0;
	}

	public int GetAnalogueInputs( ref double[] values )
	{
		// The library fills the caller's array directly.
		return MXIO_CS.E1K_AI_Reads( _connectionId, 0, (byte)values.Length, values );
	}

	public int SetAnalogueOutputs( double[] values )
	{
		return MXIO_CS.E1K_AO_Writes( _connectionId, 0, (byte)values.Length, values );
	}

	public int SetAnalogueOutputRange( int[] range )
	{
		// Each range code is narrowed to ushort and the ranges apply from channel 0 upward.
		var ranges = new ushort[range.Length];

		for( var i = 0; i < range.Length; ++i )
		{
			ranges[i] = (ushort)range[i];
		}

		return MXIO_CS.E1K_AO_SetRanges( _connectionId, 0, (byte)ranges.Length, ranges );
	}
}

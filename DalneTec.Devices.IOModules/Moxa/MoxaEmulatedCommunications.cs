/*
 * Stands in for a Moxa I/O module entirely in memory, with fixed arrays for six digital outputs,
 * six digital inputs, four analogue outputs and eight analogue inputs. Connection calls do
 * nothing, and every int-returning method reports 0, matching Ok. Values written through the
 * output setters are read back by the matching output getters. Input reads come from the optional
 * generators when they are supplied; otherwise they return whatever was last stored through
 * SetDigitalInputStates or SetAnalogueInputStates, which lets callers inject input values.
 */
using System.Net;
using DalneTec.Devices.IOModules.EmulationData;

namespace DalneTec.Devices.IOModules.Moxa;

public class MoxaEmulatedCommunications : IMoxaCommunications
{
	/// <summary>
	/// Channel counts are fixed by these array sizes; every copy loop indexes into them directly.
	/// </summary>
	private readonly bool[] _doStates = new bool[6];
	private readonly bool[] _diStates = new bool[6];
	private readonly double[] _aoStates = new double[4];
	private readonly double[] _aiStates = new double[8];

	private readonly IAnalogueInputsGenerator _analogueGenerator;
	private readonly IDigitalInputsGenerator _digitalGenerator;
	/// <summary>
	/// Set only by the constructor and reported unchanged through AIRange.
	/// </summary>
	private readonly int _aiRange;

	public MoxaEmulatedCommunications( IAnalogueInputsGenerator analogueGenerator,
		IDigitalInputsGenerator digitalGenerator, int analogIORange = 0 )
	{
		_analogueGenerator = analogueGenerator;
		_digitalGenerator = digitalGenerator;
		_aiRange = analogIORange;
	}

	public IPAddress IpAddress { get; set; }
	public int Ok => 0;
	public int TimeOut => 2001;
	public int AIRange => _aiRange;
	public int AORange => 0;
	public Version FirmwareVersion => new( "1.2.3.4" );
	public int ModuleType => -1;
	/// <summary>
	/// True if either generator was supplied.
	/// </summary>
	public bool HasGenerator => _analogueGenerator != null || _digitalGenerator != null;

	public string LoginPassword { get; set; }

	public int Connect()
	{
		return 0;
	}

	public int Disconnect()
	{
		return 0;
	}

	public bool CheckConnection()
	{
		return true;
	}

	public int GetDigitalOutputStates( ref bool[] states )
	{
		// Copies as many channels as the caller's array holds, so that array must not be longer
		// than six.
		for( var i = 0; i < states.Length; ++i )
		{
			states[i] = _doStates[i];
		}

		return 0;
	}

	public int SetDigitalOutputs( bool[] states )
	{
		for( var i = 0; i < states.Length; ++i )
		{
			_doStates[i] = states[i];

		}

		return 0;
	}

	public int GetDigitalInputs( ref bool[] states )
	{
		if( _digitalGenerator != null )
		{
			// Generate runs on every read, so each poll can see new values rather than a fixed
			// snapshot.
			_digitalGenerator.Generate();

			for( var i = 0; i < states.Length; ++i )
			{
				states[i] = _digitalGenerator.Values[i];
			}
		}
		else
		{
			for( var i = 0; i < states.Length; ++i )
			{
				states[i] = _diStates[i];
			}
		}

		return 0;
	}

	/// <summary>
	/// Stored states are only seen by GetDigitalInputs when no digital generator was supplied.
	/// </summary>
	public int SetDigitalInputStates( bool[] states )
	{
		for( var i = 0; i < states.Length; ++i )
		{
			_diStates[i] = states[i];
		}

		return 0;
	}

	public int GetAnalogueInputs( ref double[] values )
	{
		if( _analogueGenerator != null )
		{
			// Generate runs on every read, and the caller's array length decides how many
			// generated values are copied.
			_analogueGenerator.Generate();

			for( var i = 0; i < values.Length; ++i )
			{
				values[i] = _analogueGenerator.Values[i];
			}
		}
		else
		{
			for( var i = 0; i < values.Length; ++i )
			{
				values[i] = _aiStates[i];
			}
		}

		return 0;
	}

	public int SetAnalogueInputStates( double[] values )
	{
		for( var i = 0; i < values.Length; ++i )
		{
			_aiStates[i] = values[i];
		}

		return 0;
	}

	public int SetAnalogueOutputs( double[] values )
	{
		// The loop runs over the four stored channels, not the argument, so the caller must pass
		// at least four values.
		for( var i = 0; i < _aoStates.Length; ++i )
		{
			_aoStates[i] = values[i];
		}

		return 0;
	}

	public int GetAnalogueOutputStates( ref double[] values )
	{
		for( var i = 0; i < values.Length; ++i )
		{
			values[i] = _aoStates[i];
		}

		return 0;
	}

	/// <summary>
	/// The range is ignored, so AORange stays 0.
	/// </summary>
	public int SetAnalogueOutputRange( int[] range )
	{
		return 0;
	}
}

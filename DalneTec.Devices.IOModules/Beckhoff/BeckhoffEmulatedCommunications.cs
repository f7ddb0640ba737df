/*
 * Stands in for a Beckhoff module link without any network traffic. Connect, Disconnect,
 * CheckConnection and LogIn only set or report flags and always succeed, and LogIn returns an
 * empty module list. InputOutput keeps a copy of the outputs it is given and returns 8 analogue
 * and 8 digital inputs. Those inputs come from the generators when they were supplied; otherwise
 * they come from the internal input arrays. Callers can fill those arrays through AnalogueInputs
 * and DigitalInputs, because both properties hand out the arrays themselves rather than copies.
 */
using System.Collections.Generic;
using System.Net;
using DalneTec.Devices.IOModules.EmulationData;

namespace DalneTec.Devices.IOModules.Beckhoff;

public class BeckhoffEmulatedCommunications : IBeckhoffCommunications
{
    public IPAddress IpAddress { get; set; } = IPAddress.Parse("192.168.1.200");

    public bool IsConnected { get; private set; }

    public bool IsLoggedIn { get; private set; }

    /// <summary>
    /// A fixed version 2.1 is reported, whether or not a connection was made.
    /// </summary>
    public System.Version FirmwareVersion => new(2, 1);

    /// <summary>
    /// Has no setter or initialiser, so it stays null.
    /// </summary>
    public string LastError { get; }

    /// <summary>
    /// Returns a copy, so a caller changing the result cannot alter the outputs stored by
    /// InputOutput.
    /// </summary>
    public short[] AOCurrent
    {
        get
        {
            short[] pins = new short[_analogueOutputs.Length];
            System.Array.Copy(_analogueOutputs, pins, pins.Length);
            return pins;
        }
    }

    public short[] DOCurrent
    {
        get
        {
            short[] pins = new short[_digitalOutputs.Length];
            System.Array.Copy(_digitalOutputs, pins, pins.Length);
            return pins;
        }
    }

    /// <summary>
    /// Unlike AOCurrent and DOCurrent, these return the live arrays, so writes through them change
    /// the emulator's state directly.
    /// </summary>
    public short[] AnalogueOutputs => _analogueOutputs;

    public short[] DigitalOutputs => _digitalOutputs;

    public short[] AnalogueInputs => _analogueInputs;

    public short[] DigitalInputs => _digitalInputs;

    private readonly IAnalogueInputsGenerator _analogueGenerator;

    private readonly IDigitalInputsGenerator _digitalGenerator;

    private readonly short[] _analogueOutputs = new short[16];

    private readonly short[] _digitalOutputs = new short[16];

    private readonly short[] _analogueInputs = new short[8];

    private readonly short[] _digitalInputs = new short[8];

    public BeckhoffEmulatedCommunications(IAnalogueInputsGenerator analogueGenerator, IDigitalInputsGenerator digitalGenerator)
    {
        _analogueGenerator = analogueGenerator;
        _digitalGenerator = digitalGenerator;
    }

    public bool Connect()
    {
        IsConnected = true;
        return true;
    }

    public bool Disconnect()
    {
        IsConnected = false;
        IsLoggedIn = false;
        return true;
    }

    public bool CheckConnection()
    {
        return true;
    }

    public List<BeckhoffModuleDetails> LogIn(int partnerId, int deviceId)
    {
        IsLoggedIn = true;
        return new List<BeckhoffModuleDetails>();
    }

    public bool InputOutput(short[] analogueOutputs, short[] digitalOutputs, out short[] analogueInputs, out short[] digitalInputs)
    {
        analogueInputs = new short[8];
        digitalInputs = new short[8];

        // Array.Copy throws if either array is null or has more than 16 elements.
        System.Array.Copy(analogueOutputs, 0, _analogueOutputs, 0, analogueOutputs.Length);
        System.Array.Copy(digitalOutputs, 0, _digitalOutputs, 0, digitalOutputs.Length);

        if (_digitalGenerator != null)
        {
            _digitalGenerator.Generate();

            for (int i = 0; i < digitalInputs.Length; ++i)
            {
                // Values must hold at least 8 entries after Generate, so the digital generator's
                // Count has to be 8 or more.
                digitalInputs[i] = (short)(_digitalGenerator.Values[i] ? 1 : 0);
            }
        }
        else
        {
            for (var i = 0; i < digitalInputs.Length; ++i)
            {
                digitalInputs[i] = _digitalInputs[i];
            }
        }

        if (_analogueGenerator != null)
        {
            _analogueGenerator.Generate();

            for (int i = 0; i < analogueInputs.Length; ++i)
            {
                // Adding 0.5 before the truncating cast rounds positive values to nearest, e.g.
                // 12.6 becomes 13.1 and then 13, while -2.7 becomes -2.2 and then -2.
                analogueInputs[i] = (short)(_analogueGenerator.Values[i] + 0.5);
            }
        }
        else
        {
            for (var i = 0; i < analogueInputs.Length; ++i)
            {
                analogueInputs[i] = _analogueInputs[i];
            }
        }

        return true;
    }
}

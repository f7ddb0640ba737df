using System;
using System.Net;

namespace DalneTec.Devices.IOModules.Moxa;

/// <summary>
/// Defines all the common communication methods and features of Moxa IO modules. 
/// </summary>
public interface IMoxaCommunications
{
    /// <summary>
    /// Address of the module to connect to; set it before calling Connect so the connection targets
    /// the intended device. The integer results returned by the methods below are meant to be
    /// compared against Ok and TimeOut rather than hard-coded values, even though the documented
    /// codes are 0 for OK and 1 for time out. The ref array parameters let an implementation fill
    /// the caller's array or replace it, so callers should read the result from the variable after
    /// the call. CheckConnection asks the module itself about its state, unlike the status codes
    /// returned by Connect and Disconnect.
    /// </summary>
    IPAddress IpAddress { get; set; }
    
    /// <summary>
    /// Contains the value representing an OK state.
    /// </summary>
    int Ok { get; }

    /// <summary>
    /// Contains the value representing a time out state.
    /// </summary>
    int TimeOut { get; }

    /// <summary>
    /// The input voltage range used by the Moxa module.
    /// </summary>
    int AIRange { get; }

    /// <summary>
    /// The output voltage range used by the Moxa module.
    /// </summary>
    int AORange { get; }

    /// <summary>
    /// Get the firmware version string of the module.
    /// </summary>
    Version FirmwareVersion { get; }

    /// <summary>
    /// Get the module type.
    /// </summary>
    int ModuleType { get; }

    /// <summary>
    /// The telnet login password.
    /// </summary>
    string LoginPassword { get; set; }

    /// <summary>
    /// Connect to an IO module.
    /// </summary>
    int Connect();

    /// <summary>
    /// Disconnect from an IO module.
    /// </summary>
    int Disconnect();

    /// <summary>
    /// Checks connection state form the module itself.
    /// </summary>
    bool CheckConnection();

    /// <summary>
    /// Get all digital output states of the module.
    /// </summary>
    /// <param name="states">The states to save the digital output states in. </param>
    /// <returns>0 on OK, otherwise, 1 for time out. </returns>
    int GetDigitalOutputStates(ref bool[] states);

    /// <summary>
    /// Set all digital output states of the module. 
    /// </summary>
    /// <param name="states">The states to set. </param>
    /// <returns>0 on OK, otherwise, 1 for time out. </returns>
    int SetDigitalOutputs(bool[] states);

    /// <summary>
    /// Get all digital input states of the module. 
    /// </summary>
    /// <param name="states">The states to save the digital input states in. </param>
    /// <returns>0 on OK, otherwise, 1 for time out. </returns>
    int GetDigitalInputs(ref bool[] states);

    /// <summary>
    /// Gets all analogue input values of the module.
    /// </summary>
    /// <param name="values">The values for the analogue input values. </param>
    /// <returns>0 on OK, otherwise, 1 for time out. </returns>
    public int GetAnalogueInputs(ref double[] values);

    /// <summary>
    /// Set the analogue output values.
    /// </summary>
    /// <param name="values">The values to set. </param>
    /// <returns>0 on OK, otherwise, 1 for time out. </returns>
    int SetAnalogueOutputs(double[] values);

    /// <summary>
    /// Set the analogue output range for each channel.
    /// Not all modules supports different range for each channel. 
    /// </summary>
    /// <param name="range">The ranges to set. </param>
    /// <returns>0 on OK, otherwise, 1 for time out. </returns>
    int SetAnalogueOutputRange(int[] range);
}

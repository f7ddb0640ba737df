using System;
using System.Collections.Generic;
using System.Net;

namespace DalneTec.Devices.IOModules.Beckhoff;

/// <summary>
/// The link to a Beckhoff coupler: one exchange writes every output and reads every input.
/// </summary>
public interface IBeckhoffCommunications
{
    IPAddress IpAddress { get; set; }

    bool IsConnected { get; }

    bool IsLoggedIn { get; }

    Version FirmwareVersion { get; }

    /// <summary>
    /// The reason the last call failed, or null.
    /// </summary>
    string LastError { get; }

    /// <summary>
    /// The analogue outputs last sent.
    /// </summary>
    short[] AOCurrent { get; }

    /// <summary>
    /// The digital outputs last sent.
    /// </summary>
    short[] DOCurrent { get; }

    bool Connect();

    bool Disconnect();

    bool CheckConnection();

    /// <summary>
    /// Logs in and returns the terminals found on the coupler, or null on failure.
    /// </summary>
    List<BeckhoffModuleDetails> LogIn(int partnerId, int deviceId);

    bool InputOutput(short[] analogueOutputs, short[] digitalOutputs, out short[] analogueInputs, out short[] digitalInputs);
}

/*
 * Base state for Moxa I/O module wrappers: user-set name, enable and output-inversion flags, plus
 * connection-derived address, firmware, ranges and connected flag. Address and password go through
 * the protected communications object, which a derived class must assign first.
 */
using System;
using DalneTec.Common.Settings;
using DalneTec.Devices.IOModules.Information;

#nullable disable

namespace DalneTec.Devices.IOModules.Moxa;

public abstract class MoxaModuleBase
{
    #region Public Properties

    public bool IsEnabled { get; set; } = true;

    public string Name { get; set; }

    public string Address => _communications.IpAddress.ToString();

    public bool InvertDigitalOutputs { get; set; }

    /// <summary>
    /// Analogue input range is fixed, while the output range can be set.
    /// </summary>
    public bool CanSetAIRange => false;

    public bool CanSetAORange => true;

    public AnalogueRange AIRange { get; protected set; }

    public AnalogueRange AORange { get; protected set; }

    public Version FirmwareVersion { get; protected set; }

    public bool IsConnected { get; protected set; }
    public string LoginPassword
    {
        get => _communications.LoginPassword;
        // A password change takes effect only on the next connection, so a live connection is
        // dropped, but only when the derived class also implements IIOModule.
        set
        {
            _communications.LoginPassword = value;
            if (IsConnected && this is IIOModule iomodule)
                iomodule.Disconnect();
        }
    }
    #endregion

    #region Protected Fields

        /// <summary>
        /// Null until a derived class assigns it; Address and LoginPassword both dereference it.
        /// </summary>
        protected IMoxaCommunications _communications;
    #endregion

    #region Public Methods

    public override string ToString() => $"{Name}, {Address}, Connected: {IsConnected}";

    #endregion
}

/*
 * Declares the settings a device exposes (network addressing, IP mode, operational mode, an enable
 * flag and a string-to-string property map), plus a call that returns its tag configuration.
 */
using DalneTec.DALTATO.Common;
using System.Collections.Generic;

namespace DalneTec.Devices.Api.Level1
{
    public interface IDeviceUserInterface
    {
        string DeviceName { get; set; }

        string IPAddress { get; set; }

        int Port { get; set; }

        string SubnetMask { get; set; }

        string Gateway { get; set; }

        /// <summary>
        /// DeviceType is the only member here without a setter, so callers cannot change it through
        /// this interface.
        /// </summary>
        string DeviceType { get; }

        IPMode IPMode { get; set; }

        Dictionary<string, string> PropertyNames { get; set; }

        OperationalMode OperationalMode { get; set; }

        bool DeviceEnable { get; set; }

        TagConfiguration GetAllTags();
    }
}

using System.Net;
using System.Net.NetworkInformation;
using DalneTec.DALTATO.Common;
using IPMode = DalneTec.Common.Enumerations.IPMode;

namespace DalneTec.Devices.Api.Level1;

/// <summary>
///     TCP/IP communication settings
/// </summary>
public class TCPCommsSettings : CommsSettings
{
    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="ipAddress">Device IP address</param>
    /// <param name="port">Device port</param>
    /// <param name="subnetMask">Device subnet mask</param>
    /// <param name="gateway">Device gateway</param>
    /// <param name="ipMode">How the device gets its address</param>
    /// <param name="userDeviceName">User specific device name</param>
    /// <param name="isDeviceEnable">Controls whether the device is enabled or disabled by Device Handler</param>
    /// <param name="deviceType">Device type</param>
    /// <param name="deviceSubType">Device sub type</param>
    public TCPCommsSettings(IPAddress ipAddress, int port, IPAddress subnetMask, IPAddress gateway, IPMode ipMode,
        string userDeviceName, bool isDeviceEnable, string deviceType, string deviceSubType)
        : base(userDeviceName, isDeviceEnable, deviceType, deviceSubType)
    {
        DeviceIPAddress = ipAddress;
        DevicePort = port;
        DeviceSubnetMask = subnetMask;
        DeviceGateway = gateway;
        DeviceIPMode = ipMode;
    }

    public IPAddress DeviceIPAddress { get; set; }

    public int DevicePort { get; set; }

    public IPAddress DeviceSubnetMask { get; set; }

    public IPAddress DeviceGateway { get; set; }

    public IPMode DeviceIPMode { get; set; }

    public PhysicalAddress DeviceMACAddress { get; set; }

    /// <summary>
    ///     Set while a device uses these settings, so discovery leaves it alone
    /// </summary>
    public bool Use { get; set; }

    public OperationalMode OperationalMode { get; set; }

    /// <summary>
    ///     Return device identity info in this case the IP address
    /// </summary>
    public override string GetConnectionIdentity() => DeviceIPAddress?.ToString();
}

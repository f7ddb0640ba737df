namespace DalneTec.Devices.Api.Level1;

/// <summary>
///     Communication settings common to every device connection
/// </summary>
public abstract class CommsSettings
{
    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="userDeviceName">User specific device name</param>
    /// <param name="isDeviceEnable">Controls whether the device is enabled or disabled by Device Handler</param>
    /// <param name="deviceType">Device type</param>
    /// <param name="deviceSubType">Device sub type</param>
    protected CommsSettings(string userDeviceName, bool isDeviceEnable, string deviceType, string deviceSubType)
    {
        UserDeviceName = userDeviceName;
        IsDeviceEnable = isDeviceEnable;
        DeviceType = deviceType;
        DeviceSubType = deviceSubType;
    }

    /// <summary>
    ///     User specific device name
    /// </summary>
    public string UserDeviceName { get; set; }

    /// <summary>
    ///     Whether the device is enabled
    /// </summary>
    public bool IsDeviceEnable { get; set; }

    /// <summary>
    ///     Device type
    /// </summary>
    public string DeviceType { get; set; }

    /// <summary>
    ///     Device sub type
    /// </summary>
    public string DeviceSubType { get; set; }

    /// <summary>
    ///     Return device identity info, e.g. its address
    /// </summary>
    public abstract string GetConnectionIdentity();
}

namespace DalneTec.Devices.Api.Level1;

/// <summary>
///     Supported device
/// </summary>
public class SupportedDevice
{
    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="deviceCategory">Device category</param>
    /// <param name="deviceType">Device type</param>
    public SupportedDevice(DeviceLevel1Enumerations.DeviceCategory deviceCategory, string deviceType)
        : this(deviceCategory, deviceType, deviceType, deviceType) {}

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="deviceCategory">Device category</param>
    /// <param name="deviceType">Device type</param>
    /// <param name="deviceIdentity">Device identity for persistence</param>
    /// <param name="displayName">Name used for displaying the device to user</param>
    public SupportedDevice(DeviceLevel1Enumerations.DeviceCategory deviceCategory, string deviceType,
        string deviceIdentity, string displayName)
    {
        // The two-argument constructor passes deviceType as the identity and the display name too,
        // so all three strings are equal. No argument is checked for null. All properties are
        // fixed once construction finishes.
        DeviceCategory = deviceCategory;
        DeviceType = deviceType;
        DeviceIdentity = deviceIdentity;
        DisplayName = displayName;
    }

    /// <summary>
    ///     Device category
    /// </summary>
    public DeviceLevel1Enumerations.DeviceCategory DeviceCategory { get; }

    /// <summary>
    ///     Device type
    /// </summary>
    public string DeviceType { get; }

    /// <summary>
    ///     Device identity
    /// </summary>
    public string DeviceIdentity { get; }

    /// <summary>
    ///     Display name
    /// </summary>
    public string DisplayName { get; }
}

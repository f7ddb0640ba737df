namespace DalneTec.Common.Settings;

/// <summary>
/// A device configuration that was added, removed or changed.
/// </summary>
public class DeviceConfigurationChangedEventArgs : EventArgs
{
    public DeviceConfigurationChangedEventArgs(DeviceConfiguration deviceConfiguration, DeviceChangeType deviceChangeType)
    {
        DeviceConfiguration = deviceConfiguration;
        DeviceChangeType = deviceChangeType;
    }

    public DeviceConfiguration DeviceConfiguration { get; }
    public DeviceChangeType DeviceChangeType { get; }
}

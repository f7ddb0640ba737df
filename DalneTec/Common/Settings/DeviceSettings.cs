/*
 * Keeps the device configurations in insertion order and turns them into or out of one XML element
 * with a child per device. Adding or removing a configuration raises no event; callers call
 * OnConfigurationChanged themselves.
 */
using System.Xml.Linq;

namespace DalneTec.Common.Settings;

/// <summary>
/// The configured devices. Changes are announced through DeviceConfigurationChanged; they are
/// saved when the object is assigned back to SettingsBase.DeviceSettings.
/// </summary>
public class DeviceSettings
{
    private readonly List<DeviceConfiguration> _devices = new List<DeviceConfiguration>();

    public event EventHandler<DeviceConfigurationChangedEventArgs> DeviceConfigurationChanged;

    public IEnumerable<DeviceConfiguration> Devices => _devices;

    public DeviceConfiguration GetDeviceConfiguration(string deviceName)
    {
        // Finds the first device whose name matches exactly, case included, or null when none
        // does.
        return _devices.FirstOrDefault(x => x.DeviceName == deviceName);
    }

    public void AddDeviceConfiguration(DeviceConfiguration deviceConfiguration)
    {
        _devices.Add(deviceConfiguration);
    }

    public void RemoveDeviceConfiguration(DeviceConfiguration deviceConfiguration)
    {
        // Removes the first entry that is this same object, since DeviceConfiguration does not
        // override equality.
        _devices.Remove(deviceConfiguration);
    }

    public void OnConfigurationChanged(DeviceConfiguration deviceConfiguration, DeviceChangeType deviceChangeType)
    {
        DeviceConfigurationChanged?.Invoke(this, new DeviceConfigurationChangedEventArgs(deviceConfiguration, deviceChangeType));
    }

    public XElement AsXml()
    {
        return new XElement("DeviceSettings", _devices.Select(x => x.AsXml()));
    }

    public static DeviceSettings FromXml(XElement element)
    {
        var settings = new DeviceSettings();
        // Each child element is read as one device, in document order.
        settings._devices.AddRange(element.Elements().Select(DeviceConfiguration.FromXml));
        return settings;
    }
}

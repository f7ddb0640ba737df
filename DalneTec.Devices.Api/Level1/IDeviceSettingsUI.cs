/*
 * Settings view for a device; it receives the device through a write-only property and reports its
 * type and window title.
 */
namespace DalneTec.Devices.Api.Level1;

public interface IDeviceSettingsUI
{
    Device Device { set; }
    string DeviceType { get; }
    string WindowTitle { get; }
}

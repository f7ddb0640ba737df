/*
 * Contract for a plugin host that runs, creates devices by type string and supplies their settings
 * UI.
 */
namespace DalneTec.Devices.Api;

public interface IDevicePluginHost
{
    void Run();
    Level1.Device GetDeviceInstance(string DeviceType);
    Level1.IDeviceSettingsUI GetDeviceSettingsUI(Level1.Device device);
}

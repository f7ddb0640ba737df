/*
 * Holds the device type string that identifies the playback device.
 */
namespace DalneTec.Devices.Api;

public static class PlaybackDeviceConstants
{
    public const string DeviceType = "PlaybackDevice";
}

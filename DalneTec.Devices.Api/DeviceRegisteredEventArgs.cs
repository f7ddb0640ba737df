/*
 * Event arguments carrying one device name, set by the constructor and read-only.
 */
namespace DalneTec.Devices.Api
{
    public class DeviceRegisteredEventArgs(string deviceName) : System.EventArgs
    {
        #region Public fields and properties

        public string DeviceName { get; } = deviceName;

        #endregion
    }
}

/*
 * Holds an enable flag with an IP address and port. The three-argument constructor sets all three,
 * and the parameterless one leaves false, null and 0.
 */
namespace DalneTec.Devices.Api.Level2
{
    public class CameraIOStatus
    {

        public CameraIOStatus()
        {
        }

        public CameraIOStatus(bool isEnabled, string iPAddress, int port)
        {
            IsEnabled = isEnabled;
            IPAddress = iPAddress;
            Port = port;
        }
        public bool IsEnabled { get; set; }
        public string IPAddress { get; set; }
        public int Port { get; set; }
    }
}

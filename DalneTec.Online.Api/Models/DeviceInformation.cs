/*
 * Describes one device: its name, address, connection state, image data, temperature unit and
 * frame rate.
 */
namespace DalneTec.Online.Api.Models
{
    public class DeviceInformation
    {
        public string Name { get; set; }
        public string IPAddress { get; set; }
        public string ConnectionStatus { get; set; }
        public string ImageData { get; set; }
        public string TemperatureUnit { get; set; }
        public double FrameRate { get; set; }
    }

}

using DalneTec.Common.Imaging;
using DalneTec.Common.Settings.AssetMonitor;

namespace DalneTec.Database.AssetMonitor.Model
{
    /// <summary>
    /// Latest frame of a camera with the temperatures of the image and its four ROIs, written to
    /// the archive once per period.
    /// </summary>
    public class ImageArchive
    {
        public DateTime DateTime { get; set; }
        public string CameraName { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public double AmbientTemperature { get; set; }
        public ImageFrame FrameData { get; set; }
        public FrameDisplay FrameDisplay { get; set; }
        public TemperatureArchive Image { get; set; } = new TemperatureArchive();
        public TemperatureArchive[] Roi { get; set; } = [new(), new(), new(), new()];
    }
}

namespace DalneTec.Database.AssetMonitor.Model
{
    /// <summary>
    /// Temperatures of the image or of one ROI in an <see cref="ImageArchive"/>.
    /// </summary>
    public class TemperatureArchive
    {
        public double MinimumTemperature { get; set; }
        public double MeanTemperature { get; set; }
        public double MaximumTemperature { get; set; }
        public double MaximumTemperatureRateOfChange { get; set; }
        public int MaximumTemperaturePixelX { get; set; }
        public int MaximumTemperaturePixelY { get; set; }
    }
}

namespace DalneTec.Common.Imaging
{
    /// <summary>
    /// One thermal image: its pixel buffers, its metadata and the readings taken with it.
    /// </summary>
    public class ImageFrame
    {
        public ImageFrame()
        {
        }

        public ImageFrame(int length)
        {
            FrameData = new FrameData(length, false);
        }

        /// <summary>
        /// A copy with its own metadata and pixel buffers.
        /// </summary>
        public ImageFrame(ImageFrame other)
        {
            MetaData = new FrameMetaData(other.MetaData);
            FrameData = other.FrameData == null ? null : new FrameData(other.FrameData);
            AmbientC = other.AmbientC;
            ThermocoupleTempC = other.ThermocoupleTempC;
            ThermocoupleStatus = other.ThermocoupleStatus;
            FrameRate = other.FrameRate;
            IsRelativeValues = other.IsRelativeValues;
            Offset = other.Offset;
        }

        public FrameMetaData MetaData { get; set; } = new FrameMetaData();

        public FrameData FrameData { get; set; }

        public float AmbientC { get; set; }

        public float ThermocoupleTempC { get; set; }

        public int ThermocoupleStatus { get; set; }

        public double FrameRate { get; set; }

        /// <summary>
        /// True when the deci-Kelvin values are differences shifted by Offset, as in a calculated image.
        /// </summary>
        public bool IsRelativeValues { get; set; }

        public int Offset { get; set; }
    }
}

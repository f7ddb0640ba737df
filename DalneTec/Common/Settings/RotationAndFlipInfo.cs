namespace DalneTec.Common.Settings
{
    /// <summary>
    /// How a view shows the image: its rotation in degrees and its flips as scale factors, 1 for
    /// none and -1 for flipped.
    /// </summary>
    public class RotationAndFlipInfo
    {
        public RotationAndFlipInfo()
        {
        }

        public RotationAndFlipInfo(double rotationAngle, int imageTransformY = 1, int imageTransformX = 1)
        {
            RotationAngle = rotationAngle;
            ImageTransformY = imageTransformY;
            ImageTransformX = imageTransformX;
        }

        public double RotationAngle { get; set; }

        public int ImageTransformY { get; set; } = 1;

        public int ImageTransformX { get; set; } = 1;
    }
}

/*
 * Image orientation: a rotation angle and integer transform values for the X and Y axes.
 */
namespace DalneTec.Online.Api.Models
{
    public class RotationAndFlipInformation
    {
        public double RotationAngle { get; set; }
        public int ImageTransformY { get; set; }
        public int ImageTransformX { get; set; }
    }
}

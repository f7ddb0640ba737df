/*
 * Image rotations whose values are the angles in degrees, from 0 to 270.
 */
namespace DalneTec.Common.Enumerations;

public enum ImageRotation
{
    Rotate0 = 0,
    Rotate90 = 90,
    Rotate180 = 180,
    Rotate270 = 270
}

/*
 * Label rotations, with the angle in degrees as the value: 0 or 90.
 */
namespace DalneTec.Common.Enumerations;

public enum LabelRotation
{
    Rotate0 = 0,
    Rotate90 = 90
}

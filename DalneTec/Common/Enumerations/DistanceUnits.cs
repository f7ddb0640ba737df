/*
 * Distance units, with Metres pinned at 0 and the others following.
 */
namespace DalneTec.Common.Enumerations;

public enum DistanceUnits
{
    Metres = 0,
    Feet,
    Inches
}

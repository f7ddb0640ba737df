/*
 * Lens correction switch: Off is 0 and On is 1.
 */
namespace DalneTec.Common.Enumerations;

public enum LensCorrection
{
    Off,
    On,
}

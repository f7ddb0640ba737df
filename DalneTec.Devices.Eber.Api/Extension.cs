/*
 * Maps each EberResolution to a (width, height) pair in pixels; any value not matched explicitly,
 * which covers Resolution1968x1476 and any undefined value, falls to the 1968x1476 arm.
 */
using System;

namespace DalneTec.Devices.Eber.Api;
public static class Extension
{
    /// <summary>
    /// Return resolution in width x height pixels
    /// </summary>
    public static Tuple<int, int> Resolution(this EberResolution res)
    {
        return res switch
        {
            EberResolution.Resolution656x492 => new Tuple<int, int>(656, 492),
            EberResolution.Resolution656x494 => new Tuple<int, int>(656, 494),
            EberResolution.Resolution984x738 => new Tuple<int, int>(984, 738),
            _ => new Tuple<int, int>(1968, 1476),
        };
    }
}

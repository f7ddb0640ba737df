/*
 * Maps the integer codes 0 to 2 to voltage or current ranges and back. ToRange builds a new
 * AnalogueRange per call; ToCode searches those codes for a range with equal bounds and units.
 */
using DalneTec.Devices.IOModules.Information;

namespace DalneTec.Devices.IOModules;

/// <summary>
/// The analogue ranges a module channel can be set to, by their settings code.
/// </summary>
public static class AnalogueIO
{
    public enum VoltageRange
    {
        ZeroToTenVolts = 0,
        FourToTwentyMilliAmps = 1,
        ZeroToTwentyMilliAmps = 2
    }

    /// <summary>
    /// Codes outside 0 to 2 fall to default and give null.
    /// </summary>
    public static AnalogueRange ToRange(int code)
    {
        switch ((VoltageRange)code)
        {
            case VoltageRange.ZeroToTenVolts:
                return new AnalogueRange(0, 10, "V");
            case VoltageRange.FourToTwentyMilliAmps:
                return new AnalogueRange(4, 20, "mA");
            case VoltageRange.ZeroToTwentyMilliAmps:
                return new AnalogueRange(0, 20, "mA");
            default:
                return null;
        }
    }

    /// <summary>
    /// Tries each known code; for example 4, 20, "mA" matches code 1, and anything unmatched, such
    /// as 0 to 5 V, gives -1. Units compare with case-sensitive string equality.
    /// </summary>
    public static int ToCode(AnalogueRange range)
    {
        for (var code = 0; code <= (int)VoltageRange.ZeroToTwentyMilliAmps; code++)
        {
            var known = ToRange(code);
            if (known.Minimum == range.Minimum && known.Maximum == range.Maximum && known.Units == range.Units)
            {
                return code;
            }
        }

        return -1;
    }
}

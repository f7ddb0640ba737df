/*
 * Holds one immutable set of System5 alarm settings: a short threshold and an enabled flag for
 * each of the high target, low target, high ambient, low ambient and low signal alarms. All ten
 * values are set only through the constructor, so changing one means building a new instance. No
 * scaling or units are applied to the thresholds here.
 */
namespace DalneTec.Devices.System5.Api.Settings
{
    /// <summary>
    /// The five alarm thresholds of a System5 and whether each alarm is enabled, read and written
    /// together.
    /// </summary>
    public class AlarmSettings
    {
        /// <summary>
        /// All parameters are positional and five of them share the type short, so two swapped
        /// thresholds still compile; pass them in the declared order.
        /// </summary>
        public AlarmSettings(short highTargetThreshold, short lowTargetThreshold, short highAmbientThreshold,
            short lowAmbientThreshold, short lowSignalThreshold, bool isHighTargetEnabled, bool isLowTargetEnabled,
            bool isHighAmbientEnabled, bool isLowAmbientEnabled, bool isLowSignalEnabled)
        {
            HighTargetThreshold = highTargetThreshold;
            LowTargetThreshold = lowTargetThreshold;
            HighAmbientThreshold = highAmbientThreshold;
            LowAmbientThreshold = lowAmbientThreshold;
            LowSignalThreshold = lowSignalThreshold;
            IsHighTargetEnabled = isHighTargetEnabled;
            IsLowTargetEnabled = isLowTargetEnabled;
            IsHighAmbientEnabled = isHighAmbientEnabled;
            IsLowAmbientEnabled = isLowAmbientEnabled;
            IsLowSignalEnabled = isLowSignalEnabled;
        }

        public short HighTargetThreshold { get; }

        public short LowTargetThreshold { get; }

        public short HighAmbientThreshold { get; }

        public short LowAmbientThreshold { get; }

        public short LowSignalThreshold { get; }

        public bool IsHighTargetEnabled { get; }

        public bool IsLowTargetEnabled { get; }

        public bool IsHighAmbientEnabled { get; }

        public bool IsLowAmbientEnabled { get; }

        public bool IsLowSignalEnabled { get; }
    }
}

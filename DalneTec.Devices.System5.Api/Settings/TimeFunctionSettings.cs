/*
 * Holds the time-function settings of a System5 as one unchangeable value: the constructor copies
 * its thirteen arguments into get-only properties, so changing any setting means building a new
 * instance. System5.GetTimeFunctions fills one from registers 105 to 117, and
 * System5.SetTimeFunctions writes each property back to its register.
 */
namespace DalneTec.Devices.System5.Api.Settings
{
    /// <summary>
    /// Time functions of a System5: averager, mode master, ratio raw, peak picker and ranger.
    /// </summary>
    public class TimeFunctionSettings
    {
        public TimeFunctionSettings(bool useAverager, byte averagerTime, bool useModeMaster, bool useRatioRaw,
            bool usePeakPicker, bool isPeakOrValley, bool isPeakPickerReset, short peakPickDecay, short peakPickOffDelay,
            short peakPickOnDelay, short peakPickThreshold, bool useRanger, bool isRangerMode)
        {
            UseAverager = useAverager;
            AveragerTime = averagerTime;
            UseModeMaster = useModeMaster;
            UseRatioRaw = useRatioRaw;
            UsePeakPicker = usePeakPicker;
            IsPeakOrValley = isPeakOrValley;
            IsPeakPickerReset = isPeakPickerReset;
            PeakPickDecay = peakPickDecay;
            PeakPickOffDelay = peakPickOffDelay;
            PeakPickOnDelay = peakPickOnDelay;
            PeakPickThreshold = peakPickThreshold;
            UseRanger = useRanger;
            IsRangerMode = isRangerMode;
        }

        public bool UseAverager { get; }

        /// <summary>
        /// Held as a byte. System5.GetTimeFunctions narrows register 106 into it, and
        /// SetTimeFunctions widens it back to a short when writing.
        /// </summary>
        public byte AveragerTime { get; }

        public bool UseModeMaster { get; }

        public bool UseRatioRaw { get; }

        public bool UsePeakPicker { get; }

        public bool IsPeakOrValley { get; }

        /// <summary>
        /// Filled from GetPeakPickerModeFlag, register 111, and written back through
        /// SetPeakPickerModeFlag.
        /// </summary>
        public bool IsPeakPickerReset { get; }

        public short PeakPickDecay { get; }

        public short PeakPickOffDelay { get; }

        public short PeakPickOnDelay { get; }

        public short PeakPickThreshold { get; }

        public bool UseRanger { get; }

        public bool IsRangerMode { get; }
    }
}

/*
 * Holds the tap detection settings of the slag application: when a tap starts and ends, whether
 * and when the slag alarm sounds, and the apparent temperature bands that separate steel from
 * slag. The parameterless constructor passes the defaults to the full constructor, which copies
 * each argument into its property. The Calculated properties pick the emissivity and scale factor
 * that SlagSettings.CalculateApparentTemperature applies.
 */
using DalneTec.Common.Enumerations;
using DalneTec.Common.TemperatureProcessing;

namespace DalneTec.Common.Settings.SlagDetection;

/// <summary>
/// When a tap starts and ends, the steel and slag alarm thresholds, and the apparent
/// temperature bands (deg C) that tell steel from slag.
/// </summary>
public class SlagDetectionSettings
{
    /// <summary>
    /// These two defaults serve twice: the parameterless constructor stores them, and the
    /// Calculated emissivity properties return them whenever custom emissivity is off.
    /// </summary>
    private const double DefaultSteelEmissivity = 0.35;
    private const double DefaultSlagEmissivity = 0.85;

    /// <summary>
    /// By position, the defaults are: auto tap on with 100 pixels, tap end after 45, alarm
    /// thresholds 30 for steel and 20 for slag, tap temperature 1650, and bands starting at 886
    /// (steel) and 1350 (slag) and ending at 2000; every flag but auto tap is off.
    /// </summary>
    public SlagDetectionSettings()
        : this(true, 100, 0, false, default, 0, null, 45, false, 30, 20, 0, 1650, false, DefaultSteelEmissivity, 886, 1350,
            DefaultSlagEmissivity, 2000, false, false, false)
    {
    }

    /// <summary>
    /// The parameters interleave emissivities and band limits (steel emissivity, steel start, slag
    /// start, slag emissivity, slag end), so a positional call that swaps two of them still
    /// compiles.
    /// </summary>
    public SlagDetectionSettings(bool isAutoTap, int autoTapPixelCount, double autoTapStartDelay, bool isTapDetectionOff,
        TapEndConditions tapEndCondition, double endTapDelayTime, string triggerName, int endTapTime, bool isSlagAlarm,
        int alarmThresholdForSteel, int alarmThresholdForSlag, double alarmDelayTime, int tapTemperatureInput,
        bool isCustomEmissivity, double steelEmissivity, int apparentSteelTempRangeStart, int apparentSlagTempRangeStart,
        double slagEmissivity, int apparentSlagTempRangeEnd, bool isMeltMasterCalculation,
        bool isPeakPickerForSteelSmoothing, bool isValleyPickerForSlagSmoothing)
    {
        IsAutoTap = isAutoTap;
        AutoTapPixelCount = autoTapPixelCount;
        AutoTapStartDelay = autoTapStartDelay;
        IsTapDetectionOff = isTapDetectionOff;
        TapEndCondition = tapEndCondition;
        EndTapDelayTime = endTapDelayTime;
        TriggerName = triggerName;
        EndTapTime = endTapTime;
        IsSlagAlarm = isSlagAlarm;
        AlarmThresholdForSteel = alarmThresholdForSteel;
        AlarmThresholdForSlag = alarmThresholdForSlag;
        AlarmDelayTime = alarmDelayTime;
        TapTemperatureInput = tapTemperatureInput;
        IsCustomEmissivity = isCustomEmissivity;
        SteelEmissivity = steelEmissivity;
        ApparentSteelTempRangeStart = apparentSteelTempRangeStart;
        ApparentSlagTempRangeStart = apparentSlagTempRangeStart;
        SlagEmissivity = slagEmissivity;
        ApparentSlagTempRangeEnd = apparentSlagTempRangeEnd;
        IsMeltMasterCalculation = isMeltMasterCalculation;
        IsPeakPickerForSteelSmoothing = isPeakPickerForSteelSmoothing;
        IsValleyPickerForSlagSmoothing = isValleyPickerForSlagSmoothing;
    }

    public bool IsAutoTap { get; set; }
    public int AutoTapPixelCount { get; set; }
    public double AutoTapStartDelay { get; set; }
    public bool IsTapDetectionOff { get; set; }
    public TapEndConditions TapEndCondition { get; set; }
    public double EndTapDelayTime { get; set; }
    public string TriggerName { get; set; }
    public int EndTapTime { get; set; }
    public bool IsSlagAlarm { get; set; }
    public int AlarmThresholdForSteel { get; set; }
    public int AlarmThresholdForSlag { get; set; }
    public double AlarmDelayTime { get; set; }
    public int TapTemperatureInput { get; set; }
    public bool IsCustomEmissivity { get; set; }
    public double SteelEmissivity { get; set; }
    public int ApparentSteelTempRangeStart { get; set; }
    public int ApparentSlagTempRangeStart { get; set; }
    public double SlagEmissivity { get; set; }
    public int ApparentSlagTempRangeEnd { get; set; }
    public bool IsMeltMasterCalculation { get; set; }
    public bool IsPeakPickerForSteelSmoothing { get; set; }
    public bool IsValleyPickerForSlagSmoothing { get; set; }

    /// <summary>
    /// Only the two range starts have a deci-Kelvin form. Each is recomputed from the Celsius
    /// property on every read, so setting the Celsius value is enough.
    /// </summary>
    public int ApparentSteelTempRangeStartInDeciK => TemperatureConverter.ConvertCelsiusToDeciKelvin(ApparentSteelTempRangeStart);
    public int ApparentSlagTempRangeStartInDeciK => TemperatureConverter.ConvertCelsiusToDeciKelvin(ApparentSlagTempRangeStart);

    /// <summary>
    /// The entered emissivities when custom ones are chosen, otherwise 0.35 for steel and 0.85
    /// for slag.
    /// </summary>
    public double CalculatedSteelEmissivity => IsCustomEmissivity ? SteelEmissivity : DefaultSteelEmissivity;
    /// <summary>
    /// While IsCustomEmissivity is false, an entered SlagEmissivity or SteelEmissivity is kept but
    /// ignored.
    /// </summary>
    public double CalculatedSlagEmissivity => IsCustomEmissivity ? SlagEmissivity : DefaultSlagEmissivity;

    /// <summary>
    /// Scale factors applied with the emissivities: 0.80 for steel; 0.65 for slag when alarming
    /// on slag, 0.50 when alarming on steel.
    /// </summary>
    public double CalculatedSteelFactor => 0.80;
    /// <summary>
    /// With the defaults, steel brightness is scaled by 0.35 × 0.80 = 0.28. Slag is scaled by 0.85
    /// × 0.50 = 0.425, or by 0.85 × 0.65 = 0.5525 once IsSlagAlarm is set.
    /// </summary>
    public double CalculatedSlagFactor => IsSlagAlarm ? 0.65 : 0.50;
}

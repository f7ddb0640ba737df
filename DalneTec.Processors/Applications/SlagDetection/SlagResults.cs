/*
 * Holds one frame's slag detection outputs. PerformThreshold fills the internal pixel counts and
 * the T1/T2 thresholds, which CalcTapTemperature, UpdateOverspillAlarm and TrackStream then read.
 * TrackStream sets RoiChanged, RoiLeft and RoiWidth, and SlagStreamReadHelper.Read fills the
 * public status fields from a binary block. DetectionFrame has no real default and must be set
 * before processing.
 */
#nullable enable
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;

namespace DalneTec.Processors.Applications.SlagDetection;

public class SlagResults
{
    public float SteelPercentage { get; set; }
    public float SlagPercentage { get; set; }

    public float TotalSteelPercentage { get; set; }
    public float TotalSlagPercentage { get; set; }
    public bool AlarmStatus { get; set; }
    public bool WarningStatus { get; set; }
    public int TapRunTime { get; set; }
    public int TapRemainingTime { get; set; }
    public bool IsTapInProgress { get; set; }
    public long TickTime { get; set; }
    public bool RoiChanged { get; set; }
    public int RoiLeft { get; set; }
    public int RoiWidth { get; set; }

    public RegionOfInterest? DetectionRegion { get; set; }

    public TemperatureCorrection? TemperatureCorrection { get; set; }

    internal int SteelPxCount { get; set; }
    internal int SlagPxCount { get; set; }
    /// <summary>
    /// Counts only pixels above T1, split into steel and slag. This is the denominator of the steel
    /// and slag percentages.
    /// </summary>
    internal int TotalValidPixels => SteelPxCount + SlagPxCount;
    internal ushort T1 { get; set; }
    internal ushort T2 { get; set; }

    internal double SteelTempC { get; set; }

    public ImageFrame DetectionFrame { get; set; } = null!;
}

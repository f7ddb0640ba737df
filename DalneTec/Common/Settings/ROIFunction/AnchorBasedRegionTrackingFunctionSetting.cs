namespace DalneTec.Common.Settings.ROIFunction;

/// <summary>
/// Moves regions with an anchor found at ThresholdValue, at most MaximumMovements times per
/// UpdateTimeInterval.
/// </summary>
public class AnchorBasedRegionTrackingFunctionSetting : TrackingFunctionSetting
{
    public int MaximumMovements { get; set; }
    public TimeSpan UpdateTimeInterval { get; set; }
}

namespace DalneTec.Common.Settings.ASPS;

/// <summary>
/// How the wedge is found: detection lines within the frame margin, and the threshold
/// (offset plus multiplier times the mean, at least ThresholdMin).
/// </summary>
public class WedgeDetectionSettings
{
    public int NumberOfDetectionLines { get; set; }
    public int FrameMargin { get; set; }
    public int ThresholdMin { get; set; }
    public float ThresholdMultiplier { get; set; }
    public int ThresholdOffset { get; set; }
    public int NumberOfZones { get; set; }
}

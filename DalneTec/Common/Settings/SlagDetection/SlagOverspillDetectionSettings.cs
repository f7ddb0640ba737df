namespace DalneTec.Common.Settings.SlagDetection;

/// <summary>
/// Overspill alarm: the share of hot pixels (percent) in the overspill ROI, which can follow the
/// evaluation ROI at an angle and offset; delays and duration in seconds.
/// </summary>
public class SlagOverspillDetectionSettings
{
    public bool IsOverspillEnabled { get; set; }
    public string EvaluationRoi { get; set; }
    public string OverspillRoi { get; set; }
    public bool IsAutoTrackEvaluation { get; set; }
    public int Angle { get; set; }
    public int PositionX { get; set; }
    public int PositionY { get; set; }
    public int AlarmThreshold { get; set; }
    public int AlarmStartDelay { get; set; }
    public int AlarmDuration { get; set; }
    public bool DeactivateOnTapEnd { get; set; }
}

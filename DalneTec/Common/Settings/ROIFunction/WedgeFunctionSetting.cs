using System.Windows.Media;

namespace DalneTec.Common.Settings.ROIFunction;

/// <summary>
/// Finds a wedge between a leading and a trailing edge at ThresholdValue and follows it with a
/// dynamic ROI.
/// </summary>
public class WedgeFunctionSetting : FunctionSetting
{
    public int DeltaThreshold { get; set; }
    public int LeadingEdgeOffset { get; set; }
    public int TrailingEdgeOffset { get; set; }
    public bool IsReversed { get; set; }
    public Color RoiDisplayColor { get; set; } = Colors.White;
    public double RoiEmissivity { get; set; } = 1.0;
}

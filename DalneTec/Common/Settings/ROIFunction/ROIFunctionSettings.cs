namespace DalneTec.Common.Settings.ROIFunction;

/// <summary>
/// The ROI functions the user has set up.
/// </summary>
public class ROIFunctionSettings
{
    public List<ROIFunctionBlockSettings> Functions { get; set; } = new List<ROIFunctionBlockSettings>();
}

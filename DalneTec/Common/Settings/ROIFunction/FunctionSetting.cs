using System.Runtime.Serialization;

namespace DalneTec.Common.Settings.ROIFunction;

/// <summary>
/// The settings particular to one kind of ROI function.
/// </summary>
[KnownType(typeof(WedgeFunctionSetting))]
[KnownType(typeof(AnchorBasedRegionTrackingFunctionSetting))]
public abstract class FunctionSetting
{
    /// <summary>
    /// Name of the region the function works on.
    /// </summary>
    public string InputROI { get; set; }

    public int ThresholdValue { get; set; }
}

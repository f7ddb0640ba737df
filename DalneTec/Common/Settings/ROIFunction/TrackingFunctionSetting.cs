namespace DalneTec.Common.Settings.ROIFunction;

/// <summary>
/// The settings of an ROI function that tracks a region.
/// </summary>
public abstract class TrackingFunctionSetting : FunctionSetting
{
}

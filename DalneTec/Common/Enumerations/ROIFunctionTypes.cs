/*
 * ROI function types: Wedge as 0 and AnchorBasedRegionTracking as 1.
 */
namespace DalneTec.Common.Enumerations;

public enum ROIFunctionTypes
{
    Wedge,
    AnchorBasedRegionTracking
}

/*
 * Maps the anchor-based region tracking function type to its block: each Create call returns a new
 * AnchorDetectionFunction built from the given settings.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings.ROIFunction;

namespace DalneTec.Processors.ROIFunctions
{
    /// <summary>
    /// Anchor Detection Function Factory
    /// </summary>
    public sealed class AnchorFunctionFactory : IRoiFunctionFactory
    {
        public ROIFunctionTypes FunctionType => ROIFunctionTypes.AnchorBasedRegionTracking;

        public RoiFunctionBlock Create(ROIFunctionBlockSettings settings)
        {
            return new AnchorDetectionFunction(settings);
        }
    }
}

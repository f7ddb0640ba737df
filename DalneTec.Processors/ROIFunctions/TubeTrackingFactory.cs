/*
 * Declares a tube-tracking factory that implements the ROI function factory contract, and a block
 * whose constructor passes its settings to the base.
 */
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.ROIFunction;

namespace DalneTec.Processors.ROIFunctions;

public sealed partial class TubeTrackingFactory : IRoiFunctionFactory
{
}

internal partial class TubeTrackingFunction : RoiFunctionBlock
{
    public TubeTrackingFunction(ROIFunctionBlockSettings settings) : base(settings)
    {
    }
}

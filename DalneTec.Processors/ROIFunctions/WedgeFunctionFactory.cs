/*
 * Factory registered under the Wedge function type. Each Create call builds a new WedgeFunction
 * from the given block settings.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.ROIFunction;

namespace DalneTec.Processors.ROIFunctions;

public sealed class WedgeFunctionFactory : IRoiFunctionFactory
{
    public ROIFunctionTypes FunctionType => ROIFunctionTypes.Wedge;

    public RoiFunctionBlock Create(ROIFunctionBlockSettings settings)
    {
        return new WedgeFunction(settings);
    }
}

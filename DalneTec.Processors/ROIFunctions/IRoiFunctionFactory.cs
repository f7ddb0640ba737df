/*
 * Factory contract: each factory reports the ROI function type it handles and creates a block from
 * settings.
 */
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings.ROIFunction;

namespace DalneTec.Processors.ROIFunctions
{
    public interface IRoiFunctionFactory
	{
		ROIFunctionTypes FunctionType { get; }

        RoiFunctionBlock Create(ROIFunctionBlockSettings settings);
	}
}

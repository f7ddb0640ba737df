/*
 * Wraps a WedgeProcess as a Wedge-type ROI function block, building the process from the block
 * settings and releasing it when the block is disposed.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

using CommonServiceLocator;

using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings.ROIFunction;
using DalneTec.Processors.Applications.WedgeProcessor;
using DalneTec.Tags;

namespace DalneTec.Processors.ROIFunctions;

public sealed class WedgeFunction : RoiFunctionBlock
{
    private readonly WedgeProcess _wedgeProcess;

    public override ROIFunctionTypes RoiFunctionType => ROIFunctionTypes.Wedge;
    public WedgeFunction(ROIFunctionBlockSettings settings) : base(settings)
    {
        // Null settings, or a WedgeProcess constructor that throws, leaves _wedgeProcess null. The
        // error is logged and construction still completes, which is why Dispose uses a
        // null-conditional call.
        try
        {
            if (settings is not null)
            {
                _wedgeProcess = new WedgeProcess(settings);
            }
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "WedgeFunction is required", ex);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _wedgeProcess?.Dispose();
        }
        base.Dispose(disposing);
    }
}

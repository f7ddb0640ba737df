using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings.ROIFunction;

namespace DalneTec.Processors.ROIFunctions;

/// <summary>
/// Runtime block of one saved ROI function entry; derived blocks own the process they run.
/// </summary>
public abstract class RoiFunctionBlock : IDisposable
{
    protected RoiFunctionBlock(ROIFunctionBlockSettings settings)
    {
        Settings = settings;
    }

    public ROIFunctionBlockSettings Settings { get; }

    public abstract ROIFunctionTypes RoiFunctionType { get; }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
}

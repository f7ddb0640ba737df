/*
 * Process functions from Averaging as 0 up to NoFunction as 8.
 */
namespace DalneTec.Processors.ProcessControl;

public enum ProcessFunctionTypes
{
    Averaging = 0,
    PeakPicking,
    PeakSampling,
    PeakDwell,
    Compare,
    Gate,
    MeltMaster,
    Connect,
    NoFunction
}

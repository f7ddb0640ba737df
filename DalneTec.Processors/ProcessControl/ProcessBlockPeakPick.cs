/*
 * Declares the peak-picking block type. Both handlers here are empty, so it adds no processing
 * beyond what the base ProcessBlock does.
 */
using DalneTec.Common.Settings.ProcessControl;

namespace DalneTec.Processors.ProcessControl
{
    internal sealed class ProcessBlockPeakPick : ProcessBlock
    {
        public ProcessBlockPeakPick(ProcessControlBlockSettings settings) : base(settings)
        {
        }

        internal override ProcessFunctionTypes BlockFunction => ProcessFunctionTypes.PeakPicking;

        internal override void ProcessNewInputValue(double input)
        {
        }

        internal override void ProcessTimeInterval(double msInterval)
        {
        }
    }
}

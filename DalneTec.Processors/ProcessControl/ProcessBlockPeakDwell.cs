/*
 * Holds the highest input seen and publishes it on every tick. Once the dwell time passes without
 * a new peak, the peak resets while the output is kept. If a further dwell passes with no input at
 * all, the output becomes NaN.
 */
using DalneTec.Common.Settings.ProcessControl;

namespace DalneTec.Processors.ProcessControl
{
    internal sealed class ProcessBlockPeakDwell : ProcessBlock
    {
        private double _dwellTime;
        private double _outputValue = double.NaN;
        private double _peakValue = double.NaN;

        public ProcessBlockPeakDwell(ProcessControlBlockSettings settings) : base(settings)
        {
        }

        internal override ProcessFunctionTypes BlockFunction => ProcessFunctionTypes.PeakDwell;

        internal override void ProcessNewInputValue(double input)
        {
            // Only a strictly higher value restarts the dwell timer, and an equal value leaves it
            // running.
            if (input > _peakValue || double.IsNaN(_peakValue))
            {
                _outputValue = _peakValue = input;
                _dwellTime = 0;
            }
        }

        internal override void ProcessTimeInterval(double msInterval)
        {
            // The output is published before the dwell check, so a change to NaN shows on the next
            // tick.
            UpdateOutput(_outputValue);

            _dwellTime += msInterval;
            if (_dwellTime > _settings.TimeFunctionSettings.PeakPickDwellTimeMs)
            {
                if (double.IsNaN(_peakValue))
                {
                    _outputValue = double.NaN;
                }
                _dwellTime = 0;
                _peakValue = double.NaN;
            }
        }
    }
}

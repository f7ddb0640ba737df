/*
 * Tracks the highest input in each window of PeakPickSampleTimeMs. When a window closes, that peak
 * is latched as the output, which is published on every tick.
 */
using DalneTec.Common.Settings.ProcessControl;

namespace DalneTec.Processors.ProcessControl
{
    internal sealed class ProcessBlockPeakSample : ProcessBlock
    {
        private double _sampleInterval;
        private double _peakValue = double.NaN;
        private double _outputValue = double.NaN;

        public ProcessBlockPeakSample(ProcessControlBlockSettings settings) : base(settings)
        {
        }

        internal override ProcessFunctionTypes BlockFunction => ProcessFunctionTypes.PeakSampling;

        internal override void ProcessNewInputValue(double input)
        {
            if (input > _peakValue || double.IsNaN(_peakValue))
            {
                _peakValue = input;
            }
        }

        internal override void ProcessTimeInterval(double msInterval)
        {
            _sampleInterval += msInterval;
            // Each window the tick spans is closed and the remainder carried: with 250 ms windows,
            // a 600 ms tick closes two and leaves 100. A window with no input keeps the previous
            // output.
            while (_sampleInterval > _settings.TimeFunctionSettings.PeakPickSampleTimeMs)
            {
                if (!double.IsNaN(_peakValue))
                {
                    _outputValue = _peakValue;
                }
                _peakValue = double.NaN;
                _sampleInterval -= _settings.TimeFunctionSettings.PeakPickSampleTimeMs;
            }
            UpdateOutput(_outputValue);
        }
    }
}

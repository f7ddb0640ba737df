using DalneTec.Common.Settings.ProcessControl;

namespace DalneTec.Processors.ProcessControl;

/// <summary>
/// This class is a process block used for averaging. The new values are accumulated between time intervals, and
/// their mean is smoothed by a filter governed by the averager time constant before being output.
/// </summary>
internal sealed class ProcessBlockAverage : ProcessBlock
{
    private int _newValueCount;
    private double _newValueAcc;
    private double _lastValue;
    private double _workingValue = double.NaN;

    public ProcessBlockAverage(ProcessControlBlockSettings settings) : base(settings)
    {
    }

    #region Overrides

    internal override ProcessFunctionTypes BlockFunction => ProcessFunctionTypes.Averaging;

    internal override void ProcessNewInputValue(double input)
    {
        // The latest input is kept even when NaN, so the next interval can tell that the input has
        // gone invalid.
        _lastValue = input;

        if (double.IsNaN(input))
        {
            UpdateOutput(double.NaN);
            return;
        }

        _newValueAcc += input;
        _newValueCount++;
    }

    internal override void ProcessTimeInterval(double msInterval)
    {
        
        // A time constant of zero skips averaging and passes through the latest raw input, NaN
        // included; the accumulator is not cleared on this path.
        if (_settings.TimeFunctionSettings.AveragerTimeConstant == 0)
        {
            UpdateOutput(_lastValue);
            return;
        }

        var newValue = _lastValue;

        // A NaN as the most recent input resets the accumulator, so values from before the gap are
        // not averaged into the next interval.
        if (double.IsNaN(_lastValue))
        {
            UpdateOutput(double.NaN);
            _newValueAcc = 0;
            _newValueCount = 0;
            _workingValue = double.NaN;
            return;
        }

        if (_newValueCount > 0)
        {
            newValue = _newValueAcc / _newValueCount;
            _newValueAcc = 0;
            _newValueCount = 0;

            // Prevent the input from spiking when the output is NaN
            if (double.IsNaN(_workingValue))
            {
                _workingValue = newValue;
            }
        }

        // n is clamped to at least 1 so the step never overshoots the new value. A time constant
        // no greater than twice the interval therefore outputs the interval mean directly.
        var n = 0.5 * _settings.TimeFunctionSettings.AveragerTimeConstant / msInterval;
        if (n < 1.0)
        {
            n = 1.0;
        }

        // Exponential smoothing step. Example: time constant 1000 ms and a 100 ms interval give n
        // = 5, so the output moves one fifth of the way toward the interval mean.
        _workingValue += (newValue - _workingValue) / n;
        UpdateOutput(_workingValue);
    }

    #endregion
}

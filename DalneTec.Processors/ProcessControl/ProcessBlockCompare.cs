/*
 * Keeps only the most recent input value and, on each time interval, compares it with the
 * configured threshold and writes the boolean result to the output tag. A NaN input skips the
 * update, so the output keeps its previous value. IsOutputBoolean makes the base class create a
 * boolean output tag.
 */
using DalneTec.Common.Settings.ProcessControl;

namespace DalneTec.Processors.ProcessControl;

/// <summary>
/// This class is a process block used for thresholding and comparison.
/// </summary>
internal sealed class ProcessBlockCompare : ProcessBlock
{
    private double _inputValue;

    public ProcessBlockCompare(ProcessControlBlockSettings settings) : base(settings)
    {
    }

    #region Overrides

    internal override ProcessFunctionTypes BlockFunction => ProcessFunctionTypes.Compare;

    internal override bool IsOutputBoolean => true;

    internal override void ProcessNewInputValue(double input)
    {
        _inputValue = input;
    }

    internal override void ProcessTimeInterval(double msInterval)
    {
        var result = false;

        // Returning leaves the earlier boolean on the output instead of reporting false.
        if (double.IsNaN(_inputValue))
        {
            return;
        }

        switch (_settings.ThresholdSettings.Mode)
        {
            case ThresholdModes.IsAbove:
                result = _inputValue > _settings.ThresholdSettings.Level;
                break;
            case ThresholdModes.IsBelow:
                result = _inputValue < _settings.ThresholdSettings.Level;
                break;
            // Both bounds are exclusive: with Lower 10 and Upper 20, an input of 10 gives false
            // and 15 gives true.
            case ThresholdModes.IsBetween:
                result = _inputValue > _settings.ThresholdSettings.LowerThreshold &&
                         _inputValue < _settings.ThresholdSettings.UpperThreshold;
                break;
        }

        // Any mode not matched above leaves result false.
        UpdateOutput(result);
    }

    #endregion
}

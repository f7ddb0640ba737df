namespace DalneTec.Processors.ProcessControl;

/// <summary>
/// Member order must follow the order of the filter chain entries.
/// </summary>
public enum ThresholdModes
{
    IsAbove = 0, IsBelow, IsBetween // In order add in order of filter chain entries
}

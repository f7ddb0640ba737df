namespace DalneTec.Processors.ProcessControl;

/// <summary>
/// Member order must follow the order of the filter chain entries.
/// </summary>
public enum PeakPickerModes
{
    Hold = 0, Reset, // In order add in order of filter chain entries
}

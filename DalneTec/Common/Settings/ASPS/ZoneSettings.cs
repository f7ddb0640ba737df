using System.Windows.Media;

namespace DalneTec.Common.Settings.ASPS;

/// <summary>
/// One measurement zone of the line, From and To in percent of its length, with its temperature
/// function and alarm band.
/// </summary>
public class ZoneSettings
{
    public bool Enabled { get; set; }
    public int From { get; set; }
    public int To { get; set; }
    public MeasurementType Function { get; set; }
    public bool AlarmEnabled { get; set; }
    public int TLower { get; set; }
    public int TUpper { get; set; }
    public Color Colour { get; set; }
}

using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Settings;

/// <summary>
/// One view printed in a report section, with a note, on a page of the given orientation.
/// </summary>
public class ReportItemSettings
{
    public string ViewId { get; set; }
    public string Note { get; set; }
    public Orientation Orientation { get; set; }
}

/*
 * Per-tag series state for the trend: an optional color, where null defers to the palette, and a
 * visibility flag that starts true.
 */
using System.Windows.Media;
using DalneTec.Common;

namespace DalneTec.UI.Wpf.DisplaySettings;

public class HistoricalTrendSeriesSettings
{
    public HistoricalTrendSeriesSettings(TagId tagId)
    {
        TagId = tagId;
        IsShowing = true;
    }

    public TagId TagId { get; set; }

    public Color? Color { get; set; }

    public bool IsShowing { get; set; }
}

/*
 * Per-tag series options. A new entry is shown and has no color, which leaves the color to the
 * palette.
 */
using DalneTec.Common;
using System.Windows.Media;

namespace DalneTec.UI.Wpf.DisplaySettings;

public class ProfileSeriesSettings
{
    public ProfileSeriesSettings(TagId tagId)
    {
        TagId = tagId;
        IsShowing = true;
    }

    public TagId TagId { get; set; }
    public Color? Color { get; set; }
    public bool IsShowing { get; set; }
}

using DalneTec.Common.Settings;

namespace DalneTec.Common;

/// <summary>
/// A view shown inside another view, the one with ParentViewId.
/// </summary>
public class NestedViewConfiguration : ViewConfiguration
{
    public string ParentViewId { get; set; }
}

namespace DalneTec.Common.Settings;

/// <summary>
/// A view shown inside another view, the one with ParentViewId.
/// </summary>
public class NestedViewConfiguration : ViewConfiguration
{
    public string ParentViewId { get; set; }
}

namespace DalneTec.Common.Settings;

/// <summary>
/// The nested views the user has opened.
/// </summary>
public class NestedViewSettings
{
    public List<NestedViewConfiguration> Views { get; set; } = new List<NestedViewConfiguration>();

    /// <summary>
    /// Returns false, adding nothing, when a view with the same id is already there.
    /// </summary>
    public bool AddView(NestedViewConfiguration view)
    {
        if (Views.Any(x => x.ViewId == view.ViewId))
        {
            return false;
        }
        Views.Add(view);
        return true;
    }

    public void RemoveView(NestedViewConfiguration view)
    {
        Views.Remove(view);
    }
}

namespace DalneTec.Common.Settings;

/// <summary>
/// The views the user has configured and the saved docking layout.
/// </summary>
public class ViewSettings
{
    public List<ViewConfiguration> Views { get; set; } = new List<ViewConfiguration>();
    public string LayoutConfiguration { get; set; }

    public void AddView(ViewConfiguration view)
    {
        Views.Add(view);
    }

    public void RemoveView(ViewConfiguration view)
    {
        Views.Remove(view);
    }
}

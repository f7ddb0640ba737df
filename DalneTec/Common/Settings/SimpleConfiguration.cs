namespace DalneTec.Common.Settings;

/// <summary>
/// A named setting held as text, such as a view's or an application's own settings string.
/// </summary>
public class SimpleConfiguration
{
    public SimpleConfiguration()
    {
    }

    public SimpleConfiguration(string name, string value)
    {
        Name = name;
        Value = value;
    }

    public string Name { get; set; }
    public string Value { get; set; }
}

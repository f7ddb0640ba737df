/*
 * Holds one device's fixed logging options and its tag list, which only grows, through AddTag.
 */
namespace DalneTec.Common.Settings;

/// <summary>
/// The logged tags of one device.
/// </summary>
public class DeviceLogConfiguration
{
    private readonly List<TagLogConfiguration> _tags = new List<TagLogConfiguration>();

    public DeviceLogConfiguration(string deviceName, bool isLogged, string description, TimeSpan logInterval)
    {
        DeviceName = deviceName;
        IsLogged = isLogged;
        Description = description;
        LogInterval = logInterval;
    }

    public string DeviceName { get; }
    public bool IsLogged { get; }
    public string Description { get; }
    public TimeSpan LogInterval { get; }
    public IEnumerable<TagLogConfiguration> Tags => _tags;

    /// <summary>
    /// Appends in call order; neither null nor a repeated tag is rejected.
    /// </summary>
    public void AddTag(TagLogConfiguration tag)
    {
        _tags.Add(tag);
    }
}

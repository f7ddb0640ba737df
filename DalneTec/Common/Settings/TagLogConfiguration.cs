namespace DalneTec.Common.Settings;

/// <summary>
/// One tag of a device log and how its values are captured.
/// </summary>
public class TagLogConfiguration
{
    public TagLogConfiguration(bool isLogged, string tagName, string captureStrategy, TimeSpan captureInterval, string unit, string description)
    {
        IsLogged = isLogged;
        TagName = tagName;
        CaptureStrategy = captureStrategy;
        CaptureInterval = captureInterval;
        Unit = unit;
        Description = description;
    }

    public bool IsLogged { get; }
    public string TagName { get; }
    public string CaptureStrategy { get; }
    public TimeSpan CaptureInterval { get; }
    public string Unit { get; }
    public string Description { get; }
}

using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Settings;

/// <summary>
/// One view the user can open. A system view's id is its DisplayView, followed by '_' and the
/// device name when it belongs to a device; a custom view gets a new unique id.
/// </summary>
public class ViewConfiguration
{
    private const char Separator = '_';

    public string ViewId { get; set; }
    public string ViewName { get; set; }
    public DisplayView ViewType { get; set; }
    public string DeviceName { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsSystemView { get; set; }

    public static string GetSystemViewID(DisplayView displayView, string deviceName = null)
    {
        return string.IsNullOrEmpty(deviceName) ? displayView.ToString() : displayView.ToString() + Separator + deviceName;
    }

    public static ViewConfiguration CreateSystem(DisplayView displayView, string deviceName)
    {
        return new ViewConfiguration
        {
            ViewId = GetSystemViewID(displayView, deviceName),
            ViewName = deviceName ?? displayView.ToString(),
            ViewType = displayView,
            DeviceName = deviceName,
            IsSystemView = true
        };
    }

    public static ViewConfiguration CreateSystemFromViewId(string viewId)
    {
        var parts = viewId.Split(Separator, 2);
        return CreateSystem(Enum.Parse<DisplayView>(parts[0]), parts.Length > 1 ? parts[1] : null);
    }

    public static ViewConfiguration CreateCustom(string viewName, DisplayView displayView, string deviceName)
    {
        return new ViewConfiguration
        {
            ViewId = Guid.NewGuid().ToString(),
            ViewName = viewName,
            ViewType = displayView,
            DeviceName = deviceName
        };
    }
}

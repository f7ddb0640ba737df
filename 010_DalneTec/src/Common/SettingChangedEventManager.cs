using System.Windows;

namespace DalneTec.Common;

/// <summary>
/// Weak subscription to SettingsBase.SettingChanged, so a listener is not kept alive by the
/// settings object.
/// </summary>
public static class SettingChangedEventManager
{
    public static void AddHandler(SettingsBase source, EventHandler<SettingChangedEventArgs> handler)
    {
        WeakEventManager<SettingsBase, SettingChangedEventArgs>.AddHandler(source, nameof(SettingsBase.SettingChanged), handler);
    }

    public static void RemoveHandler(SettingsBase source, EventHandler<SettingChangedEventArgs> handler)
    {
        WeakEventManager<SettingsBase, SettingChangedEventArgs>.RemoveHandler(source, nameof(SettingsBase.SettingChanged), handler);
    }
}

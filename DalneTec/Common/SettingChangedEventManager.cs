using System.Reflection;

namespace DalneTec.Common;

/// <summary>
/// Weak subscription to SettingsBase.SettingChanged, so a listener is not kept alive by the
/// settings object: the settings hold a forwarder that reaches the listener through a weak
/// reference and unsubscribes itself once the listener is gone.
/// </summary>
public static class SettingChangedEventManager
{
    private static readonly List<(WeakReference Target, MethodInfo Method, EventHandler<SettingChangedEventArgs> Forwarder)> Subscriptions = new();

    public static void AddHandler(SettingsBase source, EventHandler<SettingChangedEventArgs> handler)
    {
        var target = new WeakReference(handler.Target);
        var method = handler.Method;
        EventHandler<SettingChangedEventArgs> forwarder = null;
        forwarder = (sender, e) =>
        {
            var listener = target.Target;
            if (listener == null && !method.IsStatic)
            {
                source.SettingChanged -= forwarder;
                return;
            }
            method.Invoke(listener, [sender, e]);
        };
        lock (Subscriptions)
        {
            Subscriptions.RemoveAll(x => x.Target.Target == null && !x.Method.IsStatic);
            Subscriptions.Add((target, method, forwarder));
        }
        source.SettingChanged += forwarder;
    }

    public static void RemoveHandler(SettingsBase source, EventHandler<SettingChangedEventArgs> handler)
    {
        lock (Subscriptions)
        {
            var index = Subscriptions.FindIndex(x => x.Method == handler.Method && x.Target.Target == handler.Target);
            if (index < 0)
                return;
            source.SettingChanged -= Subscriptions[index].Forwarder;
            Subscriptions.RemoveAt(index);
        }
    }
}

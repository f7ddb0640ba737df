/*
 * Supplies shared test plumbing: settings kept in a dictionary rather than in storage, and a
 * service locator that answers from a fixed array of instances. TestLocator.Set replaces the
 * locator provider for the whole process, which is why test parallelization is turned off for the
 * assembly. WaitFor polls a condition for results that arrive on other threads.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Licensing;
using DalneTec.Common.Settings;

// The tests share the program's one service locator.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DalneTec.Processors.Tests;

/// <summary>Settings kept in memory.</summary>
internal class TestSettings : SettingsBase
{
    private readonly Dictionary<string, string> _store = new();
    public override ProductCode ProductCode => ProductCode.SpotPro_1;
    /// <summary>
    /// A setting that was never written reads as null.
    /// </summary>
    protected override string Read(string path) => _store.GetValueOrDefault(path);
    protected override void Write(string path, string value) => _store[path] = value;
    protected override DeviceSettings DefaultDeviceSettings() => new DeviceSettings();
    protected override DataLogSettings DefaultLogSettings() => null;
    protected override IEnumerable<string> DefaultSupportedDevices() => [];
    protected override int DefaultNumberOfDevicesOnTrialMode() => 1;
    protected override DataManagementSettings DefaultDataManagementSettings() => new DataManagementSettings();
    public string Saved(string name) => _store.GetValueOrDefault(name);
}

/// <summary>The program's service locator, holding the given instances.</summary>
internal class TestLocator : ServiceLocatorImplBase
{
    private readonly object[] _services;
    private TestLocator(object[] services) => _services = services;
    /// <summary>
    /// The first instance that can be assigned to the requested type wins, so of two registered
    /// objects of one type only the earlier is returned. The key is ignored.
    /// </summary>
    protected override object DoGetInstance(Type serviceType, string key) => _services.FirstOrDefault(serviceType.IsInstanceOfType);
    protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => _services.Where(serviceType.IsInstanceOfType);

    public static void Set(params object[] services)
    {
        var locator = new TestLocator(services);
        ServiceLocator.SetLocatorProvider(() => locator);
    }

    public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
    {
        // Returns false only when the condition is still false and the deadline, milliseconds
        // after the call, has passed; otherwise it sleeps 20 ms and checks again.
        var end = DateTime.Now.AddMilliseconds(milliseconds);
        while (!condition())
        {
            if (DateTime.Now > end) return false;
            Thread.Sleep(20);
        }
        return true;
    }
}

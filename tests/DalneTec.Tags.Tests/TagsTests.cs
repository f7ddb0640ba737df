/*
 * Covers the tag store and tag creator: creating a tag, writing a value with its time and
 * validity, notifying subscribers, and keeping delivery going when one observer throws. Then it
 * runs the time-based and conditional logging strategies against one tag. StartLogging configures
 * a group with file storage, starts the strategy, and reads back its private queue of samples
 * waiting to be stored. The last test checks which saved groups the DataLoggingService starts. The
 * service locator is global, so each logging test points it at its own settings and store first.
 */
using System.Collections.Concurrent;
using System.Reflection;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Licensing;
using DalneTec.Common.Settings;
using DalneTec.DALTATO.Common;
using DalneTec.DALTATO.Common.EntityDataModel;
using DalneTec.Tags.DataLogging;
using Xunit;
using LogStorageType = DalneTec.Common.Enumerations.LogStorageType;
using TriggerCondition = DalneTec.Common.Enumerations.TriggerCondition;

namespace DalneTec.Tags.Tests;

public class TagsTests
{
    /// <summary>
    /// One tag id shared by every test; each test builds its own TagStore, so values do not carry
    /// over between tests.
    /// </summary>
    private static readonly TagId Temperature = TagId.TagIdFromString("Camera", "Temperature");

    /// <summary>
    /// Forwards each tag notification to the given action and ignores errors and completion.
    /// </summary>
    private sealed class Observer(Action<Tag> onNext) : IObserver<Tag>
    {
        public void OnNext(Tag value) => onNext(value);
        public void OnError(Exception error) { }
        public void OnCompleted() { }
    }

    /// <summary>
    /// A stub whose Read always returns null and whose Write discards the value.
    /// </summary>
    private sealed class Settings : SettingsBase
    {
        public override ProductCode ProductCode => default;
        protected override string Read(string path) => null;
        protected override void Write(string path, string value) { }
        protected override DeviceSettings DefaultDeviceSettings() => null;
        protected override DataLogSettings DefaultLogSettings() => null;
        protected override IEnumerable<string> DefaultSupportedDevices() => [];
        protected override int DefaultNumberOfDevicesOnTrialMode() => 0;
        protected override DataManagementSettings DefaultDataManagementSettings() => new();
    }

    /// <summary>
    /// First throws if no given service fits the requested type, so a missing registration fails
    /// loudly instead of returning null.
    /// </summary>
    private sealed class Locator(params object[] services) : ServiceLocatorImplBase
    {
        protected override object DoGetInstance(Type serviceType, string key) => services.First(serviceType.IsInstanceOfType);
        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => services.Where(serviceType.IsInstanceOfType);
    }

    [Fact]
    public void TagCreatorCreatesTagsInTheStore()
    {
        var store = new TagStore();
        // The initial value 20.5 can be read straight back from the store without any update.
        var tag = new TagCreator(store).AddTag(Temperature, "Spot", 20.5, 0.0, 100.0, TagAccess.ReadWrite, null, TagStatus.DataTag, false, true);
        Assert.Same(tag, store.GetTag(Temperature));
        Assert.Equal(20.5, store.ReadTagValue<double>(Temperature));
    }

    [Fact]
    public void AWrittenValueIsReadBackWithItsTimeAndStatusAndRaisesTheChange()
    {
        var store = new TagStore();
        var creator = new TagCreator(store);
        var written = new List<double>();
        // This overload takes TimedDouble values and a write delegate; written.Add records every
        // value passed to it.
        creator.AddTag(Temperature, "Spot", new TimedDouble(0), new TimedDouble(0), new TimedDouble(100), TagAccess.ReadWrite,
            TagStatus.DataTag, false, writeDelegate: written.Add);
        // TrySetResult keeps any later notification from throwing. Delivery may come on another
        // thread, so the test waits up to 5 s below.
        var changed = new TaskCompletionSource<double>();
        using var subscription = store.Subscribe(new Observer(t => changed.TrySetResult(t.GetValue<double>())));
        var time = new DateTime(2026, 5, 1, 14, 0, 0);

        // The timestamp and the false validity flag must both come back unchanged when the value
        // is read.
        creator.UpdateTag(Temperature, new TimedDouble(42.5, time, false));

        var read = store.ReadTagValue<TimedDouble>(Temperature);
        // The tuple checks value, timestamp, validity and status in a single assertion.
        Assert.Equal((42.5, time, false, TagStatus.DataTag), (read.Value, read.TimeStamp, read.IsValid, store.GetTag(Temperature).Status));
        Assert.True(changed.Task.Wait(5000));
        Assert.Equal(42.5, changed.Task.Result);
        // One update leads to exactly one call of the write delegate, carrying 42.5.
        Assert.Equal([42.5], written);
    }

    [Fact]
    public void AnObserverThatThrowsDoesNotStopDeliveryToTheOthers()
    {
        var store = new TagStore();
        var creator = new TagCreator(store);
        creator.AddTag(Temperature, "Spot", 0.0, 0.0, 100.0, TagAccess.Read, null, TagStatus.DataTag, false, true);
        var received = new List<double>();
        // The throwing observer is subscribed first, ahead of the collecting one.
        using var failing = store.Subscribe(new Observer(_ => throw new InvalidOperationException()));
        using var subscription = store.Subscribe(new Observer(t => { lock (received) received.Add(t.GetValue<double>()); }));

        creator.UpdateTag(Temperature, 21.5);
        // The test waits for the first value before sending the second, so receiving 22.5 shows
        // that delivery went on after the first throw.
        Assert.True(SpinWait.SpinUntil(() => { lock (received) return received.Contains(21.5); }, 5000));
        creator.UpdateTag(Temperature, 22.5);

        Assert.True(SpinWait.SpinUntil(() => { lock (received) return received.Contains(22.5); }, 5000));
    }

    // Starts a strategy for one tag as the data logging service does, with file storage, and
    // returns the samples it has queued for storage (flushed every 5 s).
    private static ConcurrentQueue<DataTag> StartLogging(IDataLoggingStrategy strategy, TagStore store, SettingsBase settings,
        Action<LoggingStrategyConfiguration> configure)
    {
        ServiceLocator.SetLocatorProvider(() => new Locator(settings, store));
        var group = new LoggingGroupConfiguration
        {
            TagIDs = [Temperature],
            StorageConfiguration = new LogStorageConfiguration(LogStorageType.FileStorage, Path.GetTempPath(), "CSV")
        };
        // The configuration is filled in before DataLoggingStrategy receives the group, so the
        // strategy gets the final values.
        configure(group.StrategyConfiguration);
        strategy.DataLoggingStrategy(group);
        strategy.StartLogging();
        // Reads the private _loggedDataTags queue through reflection and returns the live queue,
        // so later samples show up in it. If the field is renamed, GetField returns null and
        // GetValue throws.
        return (ConcurrentQueue<DataTag>)strategy.GetType().GetField("_loggedDataTags", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(strategy);
    }

    [Fact]
    public void TimeBasedLoggingSamplesAtItsIntervalUntilStopped()
    {
        var store = new TagStore();
        new TagCreator(store).AddTag(Temperature, "Spot", 0.0, 0.0, 100.0, TagAccess.Read, null, TagStatus.DataTag, false, true);
        var strategy = new TimeBasedDataLoggingStrategy();
        var queued = StartLogging(strategy, store, new Settings(), c =>
        {
            c.StrategyType = DataLoggingStrategyEnum.TimeBased;
            c.TimeInterval = TimeSpan.FromMilliseconds(300);
        });
        store.UpdateTag(Temperature, 21.5);
        // An update queues nothing at once; a time-based strategy only samples on its timer.
        Assert.Empty(queued);

        // At a 300 ms interval, three samples are expected well within 4 s.
        Assert.True(SpinWait.SpinUntil(() => queued.Count >= 3, 4000));
        strategy.StopLogging();
        // The short pause lets a tick already in progress finish before the snapshot. The 700 ms
        // that follow span more than two intervals, so any further sampling would change the
        // count.
        Thread.Sleep(100);
        var samples = queued.ToArray();
        Thread.Sleep(700);

        Assert.Equal(samples.Length, queued.Count);
        // Each gap between neighbouring samples must lie between 250 and 2000 ms around the 300 ms
        // interval.
        Assert.All(samples.Zip(samples.Skip(1)), p => Assert.InRange((p.Second.DateTime - p.First.DateTime).TotalMilliseconds, 250, 2000));
        // The latest sample carries the value written after logging started.
        Assert.Equal(21.5, samples.Last().Value);
        // Removing the strategy stops its timer after the test.
        strategy.RemoveLogging();
    }

    [Fact]
    public void ConditionalLoggingLogsTheSourceOnlyWhileItsConditionHolds()
    {
        var store = new TagStore();
        new TagCreator(store).AddTag(Temperature, "Spot", 0.0, 0.0, 100.0, TagAccess.Read, null, TagStatus.DataTag, false, true);
        var settings = new Settings();
        // The trigger fires only while Temperature is above 50.
        var trigger = new TriggerSettings { Source = Temperature, Condition = TriggerCondition.HighThreshold, HighThreshold = 50 };
        settings.TriggerConfiguration = new TriggerConfiguration { Triggers = [trigger] };
        var strategy = new ConditionalDataLoggingStrategy();
        var queued = StartLogging(strategy, store, settings, c =>
        {
            c.StrategyType = DataLoggingStrategyEnum.Conditional;
            c.ConditionID = trigger.Id;
        });
        var seen = new BlockingCollection<double>();
        // Each update is waited for through this observer before the next one, so the values
        // arrive one at a time and in order.
        using var subscription = store.Subscribe(new Observer(t => seen.Add(t.GetValue<double>())));

        foreach (var value in new[] { 40.0, 60.0, 45.0 })
        {
            store.UpdateTag(Temperature, value);
            Assert.True(seen.TryTake(out var delivered, 5000) && delivered == value);
        }

        // Of 40, 60 and 45, only 60 is above 50, so it is the only value queued.
        Assert.Equal([60.0], queued.Select(t => t.Value));
        strategy.RemoveLogging();
    }

    [Fact]
    public void ConditionalLoggingLogsTheGroupsTagsOnlyWhileTheSourceMeetsTheCondition()
    {
        var store = new TagStore();
        var creator = new TagCreator(store);
        var source = TagId.TagIdFromString("Camera", "Switch");
        creator.AddTag(Temperature, "Spot", 0.0, 0.0, 100.0, TagAccess.Read, null, TagStatus.DataTag, false, true);
        creator.AddTag(source, "Spot", 0.0, 0.0, 100.0, TagAccess.Read, null, TagStatus.DataTag, false, true);
        var settings = new Settings();
        var trigger = new TriggerSettings { Source = source, Condition = TriggerCondition.HighThreshold, HighThreshold = 50 };
        settings.TriggerConfiguration = new TriggerConfiguration { Triggers = [trigger] };
        var strategy = new ConditionalDataLoggingStrategy();
        var queued = StartLogging(strategy, store, settings, c =>
        {
            c.StrategyType = DataLoggingStrategyEnum.Conditional;
            c.ConditionID = trigger.Id;
        });
        var seen = new BlockingCollection<double>();
        using var subscription = store.Subscribe(new Observer(t => seen.Add(t.GetValue<double>())));

        // Switch is at 10, so the Temperature update to 40 is not logged. Switch then goes to 60,
        // meeting the condition, so 45 is logged. Switch itself is not in the group's TagIDs and
        // is never queued.
        foreach (var (id, value) in new[] { (source, 10.0), (Temperature, 40.0), (source, 60.0), (Temperature, 45.0) })
        {
            store.UpdateTag(id, value);
            Assert.True(seen.TryTake(out var delivered, 5000) && delivered == value);
        }

        Assert.Equal([45.0], queued.Select(t => t.Value));
        strategy.RemoveLogging();
    }

    [Fact]
    public void OnlySavedGroupsMarkedLoggingStartLoggingWithTheService()
    {
        var settings = new Settings();
        ServiceLocator.SetLocatorProvider(() => new Locator(settings, new TagStore()));
        var storage = new LogStorageConfiguration(LogStorageType.FileStorage, Path.GetTempPath(), "CSV");
        LoggingGroupConfiguration Group(DataLoggingStrategyEnum type, bool isLogging) => new()
        {
            IsLogging = isLogging, TagIDs = [Temperature], StorageConfiguration = storage,
            StrategyConfiguration = { StrategyType = type, TimeInterval = TimeSpan.FromSeconds(1) }
        };
        // Three groups: a time-based and an all-data group not marked as logging, and a time-based
        // group that is.
        settings.DataLoggingSettingsConfiguration = new DataLoggingSettings
        {
            LoggingGroups = [Group(DataLoggingStrategyEnum.TimeBased, false), Group(DataLoggingStrategyEnum.AllData, false),
                Group(DataLoggingStrategyEnum.TimeBased, true)]
        };

        var service = new DataLoggingService(settings);

        // The service has a strategy for every saved group, but only the group marked IsLogging
        // has one that is logging.
        var strategies = service.LoggingGroups.Select(service.GetDataLoggingStrategy).ToList();
        Assert.Equal([false, false, true], strategies.Select(s => s.IsLogging));
        // Removing every strategy stops them, including the one that was started.
        strategies.ForEach(s => s.RemoveLogging());
    }
}

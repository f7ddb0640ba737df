using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Processors.Triggers;
using DalneTec.Tags;
using Xunit;

namespace DalneTec.Processors.Tests;

public class TriggerTests
{
    [Fact]
    public void TriggersFollowTheirConditionsAndAMissingTagStaysIdle()
    {
        var tagStore = new TagStore();
        var door = new TagId("Plant", "Door");
        var temperature = new TagId("Plant", "Temperature");
        tagStore.AddTag(door, "Door", false, false, true, TagAccess.ReadWrite, TagStatus.DataTag);
        tagStore.AddTag(temperature, "Temperature", 20.0, 0.0, 1000.0, TagAccess.ReadWrite, TagStatus.DataTag);
        var settings = new TestSettings();
        settings.TriggerConfiguration.Triggers.AddRange([
            new TriggerSettings(TriggerType.Conditional) { Name = "DoorOpen", Source = door, Condition = TriggerCondition.EqualsTo, BoolValue = true },
            new TriggerSettings(TriggerType.Conditional) { Name = "Hot", Source = temperature, Condition = TriggerCondition.HighThreshold, HighThreshold = 100 },
            new TriggerSettings(TriggerType.Conditional) { Name = "Gone", Source = new TagId("Plant", "Gone"), Condition = TriggerCondition.HighThreshold }]);

        using var service = new TriggerService(settings, tagStore, new VideoService());
        bool Status(string name) => tagStore.ReadTagValue<bool>(new TagId("Triggers", name));

        tagStore.UpdateTag(door, true);
        tagStore.UpdateTag(temperature, 150.0);
        Assert.True(TestLocator.WaitFor(() => Status("DoorOpen") && Status("Hot")));
        tagStore.UpdateTag(door, false);
        tagStore.UpdateTag(temperature, 50.0);
        Assert.True(TestLocator.WaitFor(() => !Status("DoorOpen") && !Status("Hot")));
        Assert.False(Status("Gone"));
    }
}

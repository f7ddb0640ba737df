/*
 * Exercises the trigger service and the trigger configuration view model. The first test checks
 * that conditional triggers write their status to boolean tags in the Triggers group as their
 * source tags change, and that a trigger whose source tag does not exist keeps a false status. The
 * second drives the view model through a scripted dialog to add, edit and delete a trigger. After
 * each step it checks the service's trigger list, the saved TriggerConfiguration text and the
 * trigger's live status.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Processors.Triggers;
using DalneTec.Tags;
using DalneTec.UI.Wpf.ViewModels;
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
        // The triggers are put in the configuration before the service is built, and the third
        // names a tag that is never added to the store.
        settings.TriggerConfiguration.Triggers.AddRange([
            new TriggerSettings(TriggerType.Conditional) { Name = "DoorOpen", Source = door, Condition = TriggerCondition.EqualsTo, BoolValue = true },
            new TriggerSettings(TriggerType.Conditional) { Name = "Hot", Source = temperature, Condition = TriggerCondition.HighThreshold, HighThreshold = 100 },
            new TriggerSettings(TriggerType.Conditional) { Name = "Gone", Source = new TagId("Plant", "Gone"), Condition = TriggerCondition.HighThreshold }]);

        using var service = new TriggerService(settings, tagStore, new VideoService());
        // Each trigger's status is read from the Triggers group tag that carries the trigger's
        // name.
        bool Status(string name) => tagStore.ReadTagValue<bool>(new TagId("Triggers", name));

        tagStore.UpdateTag(door, true);
        tagStore.UpdateTag(temperature, 150.0);
        Assert.True(TestLocator.WaitFor(() => Status("DoorOpen") && Status("Hot")));
        tagStore.UpdateTag(door, false);
        tagStore.UpdateTag(temperature, 50.0);
        Assert.True(TestLocator.WaitFor(() => !Status("DoorOpen") && !Status("Hot")));
        // Read at once with no wait, since the missing source is expected to leave Gone false
        // throughout.
        Assert.False(Status("Gone"));
    }

    [Fact]
    public void TheTriggerWindowAddsEditsAndDeletesAConditionalTrigger()
    {
        var tagStore = new TagStore();
        var temperature = new TagId("Plant", "Temperature");
        tagStore.AddTag(temperature, "Temperature", 20.0, 0.0, 1000.0, TagAccess.ReadWrite, TagStatus.DataTag);
        var settings = new TestSettings();
        using var service = new TriggerService(settings, tagStore, new VideoService());
        // The view model is given only the dialogs, so the settings, tag store and trigger service
        // it works on come from this locator.
        TestLocator.Set(settings, tagStore, service);
        bool Hot() => tagStore.ReadTagValue<bool>(new TagId("Triggers", "Hot"));

        var name = "";
        var threshold = 100.0;
        var user = new UserDialog(window =>
        {
            // The name, tag and condition are filled in only while the window reports no
            // modification, but Value1 is set on every showing, so the edit changes only the
            // threshold.
            if (!window.IsModified)
            {
                window.Name = name;
                window.TagSelectionVM.SetSelectedTag(temperature);
                window.SelectedCondition = TriggerCondition.HighThreshold;
            }
            window.Value1 = threshold;
        });
        var viewModel = new TriggerConfigurationViewModel(user, user);

        // The name is still empty, so the window fails validation, the dialog returns false, and
        // neither the list nor the service gains a trigger.
        viewModel.AddConditionalTriggerCommand.Execute(null);
        Assert.Empty(viewModel.TriggerListItems);
        Assert.Empty(service.TriggerProcesses);

        name = "Hot";
        viewModel.AddConditionalTriggerCommand.Execute(null);
        var item = Assert.Single(viewModel.TriggerListItems);
        Assert.Same(item.Process, Assert.Single(service.TriggerProcesses));
        Assert.Contains("Hot", settings.Saved(nameof(SettingsBase.TriggerConfiguration)));
        tagStore.UpdateTag(temperature, 150.0);
        // 150 is above the threshold of 100, so the Hot status tag should turn on.
        Assert.True(TestLocator.WaitFor(Hot));

        threshold = 250;
        item.EditCommand.Execute(null);
        Assert.Contains("250", item.Description);
        Assert.Contains("250", settings.Saved(nameof(SettingsBase.TriggerConfiguration)));
        // 160 is below the new threshold of 250, so Hot should turn off.
        tagStore.UpdateTag(temperature, 160.0);
        Assert.True(TestLocator.WaitFor(() => !Hot()));

        item.DeleteCommand.Execute(null);
        Assert.Empty(viewModel.TriggerListItems);
        Assert.Empty(service.TriggerProcesses);
        Assert.DoesNotContain("Hot", settings.Saved(nameof(SettingsBase.TriggerConfiguration)));
    }

    /// <summary>The user in a conditional trigger window: fills it in and presses OK, which closes it only once it validates.</summary>
    private class UserDialog(Action<TriggerConditionalSettingsViewModel> fillIn) : IDialogService
    {
        public bool? ShowNewDialog(object viewModel)
        {
            var window = (TriggerConditionalSettingsViewModel)viewModel;
            fillIn(window);
            // The dialog result is the validation result, so a window that fails validation
            // returns false, as a cancelled dialog would.
            return window.ValidateSettings();
        }

        /// <summary>
        /// Each overload that receives a view model goes through ShowNewDialog, so the script runs
        /// whichever one the view model calls.
        /// </summary>
        public bool? ShowDialog(object viewModel, params object[] args) => ShowNewDialog(viewModel);
        public bool? ShowNewDialog() => null;
        public bool? ShowDialog() => null;
        public void Show(object viewModel) => ShowNewDialog(viewModel);
        public void Dispose() { }
    }
}

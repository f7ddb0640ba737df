/*
 * Checks settings persistence through a SettingsBase subclass that writes each setting to an XML
 * file named after it in a temporary folder. Changed trigger and user-data settings are saved,
 * announce SettingChanged in order, and read back the same through a new instance over the same
 * folder. A stored file that does not parse gives the default. A user password can be changed only
 * when the current one is given.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Licensing;
using DalneTec.Common.Settings;
using Xunit;

namespace DalneTec.Tests;

public class SettingsTests
{
    /// <summary>
    /// Keeps each setting as an XML file in a folder, as SpotPro's Settings does.
    /// </summary>
    private class FolderSettings(string folder) : SettingsBase
    {
        public override ProductCode ProductCode => ProductCode.SpotPro_1;

        protected override string Read(string path)
        {
            var file = Path.Combine(folder, path + ".xml");
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        /// <summary>
        /// Each setting name maps to one file, so a second instance over the same folder reads what
        /// the first one wrote.
        /// </summary>
        protected override void Write(string path, string value) => File.WriteAllText(Path.Combine(folder, path + ".xml"), value);

        protected override DeviceSettings DefaultDeviceSettings() => new DeviceSettings();

        protected override DataLogSettings DefaultLogSettings() => null;

        protected override IEnumerable<string> DefaultSupportedDevices() => [];

        protected override int DefaultNumberOfDevicesOnTrialMode() => 0;

        protected override DataManagementSettings DefaultDataManagementSettings() => new DataManagementSettings();
    }

    [Fact]
    public void ChangedSettingsAreSavedLoadedBackAndAnnounced()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var settings = new FolderSettings(folder);
        var changed = new List<string>();
        settings.SettingChanged += (_, e) => changed.Add(e.SettingName);

        var triggers = settings.TriggerConfiguration;
        triggers.Triggers.Add(new TriggerSettings(TriggerType.Conditional)
        {
            Name = "Hot",
            Source = new TagId("Camera1", "Max"),
            HighThreshold = 812.5,
            TriggerWait = TimeSpan.FromSeconds(3)
        });
        // Assigning the changed object back is what saves and announces it: the expected change
        // list holds one entry per assignment and none for the Add above.
        settings.TriggerConfiguration = triggers;
        settings.CurrentUser = UserRole.Supervisor;

        Assert.Equal(["TriggerConfiguration", "CurrentUser"], changed);
        // A new instance over the same folder, so the values must come from the file rather than
        // from the first instance's objects.
        var loaded = new FolderSettings(folder).TriggerConfiguration.Triggers.Single();
        Assert.Equal("Hot", loaded.Name);
        Assert.Equal(TriggerType.Conditional, loaded.SelectedType);
        Assert.Equal(new TagId("Camera1", "Max"), loaded.Source);
        Assert.Equal(812.5, loaded.HighThreshold);
        Assert.Equal(TimeSpan.FromSeconds(3), loaded.TriggerWait);
        // The Id is compared too, so it has to be saved rather than created anew on load.
        Assert.Equal(triggers.Triggers[0].Id, loaded.Id);
    }

    [Fact]
    public void ExpressionTagIsSavedAndLoadedBack()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var settings = new FolderSettings(folder);
        var item = new UserDataItem { Name = "Sum", TagType = TypeOfTag.Expression, QueryExpressionString = "Plant_A + Plant_B", TemperatureTag = true };
        item.QueryExpressions.Add(new QueryExpression(0) { SelectedTag = "Plant_A", BraceOperator = "(", ConditionalOperator = "+" });
        item.QueryExpressions.Add(new QueryExpression(1) { SelectedTag = "Plant_B", BraceOperator = ")" });
        settings.UserDataConfiguration.AddUserDataItem(item);
        // This self-assignment works like the one above: it saves the configuration that was
        // changed in place.
        settings.UserDataConfiguration = settings.UserDataConfiguration;

        var loaded = new FolderSettings(folder).UserDataConfiguration.UserDataItems.Single();
        Assert.Equal(("Sum", TypeOfTag.Expression, "Plant_A + Plant_B", true), (loaded.Name, loaded.TagType, loaded.QueryExpressionString, loaded.TemperatureTag));
        // The second expression's ConditionalOperator was never set and is expected back as null.
        Assert.Equal([(0, "Plant_A", "(", "+"), (1, "Plant_B", ")", null)],
            loaded.QueryExpressions.Select(q => (q.Index, q.SelectedTag, q.BraceOperator, q.ConditionalOperator)));
    }

    [Fact]
    public void UnreadableStoredSettingGivesTheDefault()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        // The file stops after two opening tags, so it cannot parse as XML; the getter is expected
        // to return the default with no triggers rather than throw.
        File.WriteAllText(Path.Combine(folder, "TriggerConfiguration.xml"), "<TriggerConfiguration><Triggers>");

        Assert.Empty(new FolderSettings(folder).TriggerConfiguration.Triggers);
    }

    [Fact]
    public void PasswordChangeNeedsTheCurrentPassword()
    {
        var users = new UserSettings();
        // A wrong current password is refused with InvalidPasswordException.
        Assert.Throws<InvalidPasswordException>(() => users.SetPassword(UserRole.Administrator, "wrong", "secret"));

        users.SetPassword(UserRole.Administrator, "", "secret");

        // ValidatePassword reports failure by throwing, so this call completing is the check.
        users.ValidatePassword(UserRole.Administrator, "secret", false);
        // After the change the password no longer counts as the default, and the old one is
        // refused.
        Assert.False(users.IsDefaultPassword(UserRole.Administrator));
        Assert.Throws<InvalidPasswordException>(() => users.ValidatePassword(UserRole.Administrator, "", false));
    }
}

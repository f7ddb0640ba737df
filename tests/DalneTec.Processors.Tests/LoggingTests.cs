/*
 * Runs the data-logging service against an in-memory tag store and settings registered in the test
 * locator. It checks that a continuous log group writes its tag's value into a CSV file, and that
 * a triggered group logs only while its trigger tag meets its condition. Each test builds the tag
 * store and settings, registers them with TestLocator.Set, adds the log settings and then starts
 * the services. Progress is followed through the TagLogged events of the service's single log
 * process.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Processors.Logging;
using DalneTec.Processors.Triggers;
using DalneTec.Tags;
using Xunit;

namespace DalneTec.Processors.Tests;

public class LoggingTests
{
    [Fact]
    public void ContinuousLoggingWritesItsTagsToTheCsvFile()
    {
        // A fresh temporary folder, so the one CSV found after the service stops can only come
        // from this run.
        var folder = Directory.CreateTempSubdirectory().FullName;
        var tagStore = new TagStore();
        var temperature = new TagId("Plant", "Temperature");
        tagStore.AddTag(temperature, "Temperature", 42.5, 0.0, 1000.0, TagAccess.ReadWrite, TagStatus.DataTag);
        var settings = new TestSettings();
        var dataBaseService = new DataBaseService();
        TestLocator.Set(settings, tagStore, dataBaseService);
        settings.LogGroupConfiguration.AddLogSetting(new LogSettings(LogType.Continuous, "Plant", TimeSpan.FromMilliseconds(100),
            [temperature], new LogStorageConfiguration(LogStorageType.FileStorage, folder, "CSV")));

        // The using block disposes the service before the folder is searched, so the file checks
        // run only after logging has ended.
        using (var service = new DataLogService(settings, dataBaseService))
        {
            var logged = new List<Tag>();
            // Single also asserts that the one log setting produced exactly one log process.
            service.LogProcesses.Single().TagLogged += (_, e) => logged.Add(e.Tag);
            // At least three events at the 100 ms interval; WaitFor returns false after its
            // default 5000 ms, which fails the assert.
            Assert.True(TestLocator.WaitFor(() => logged.Count >= 3));
            Assert.Equal(temperature, logged[0].Id);
        }

        var file = Assert.Single(Directory.GetFiles(folder, "*.csv"));
        Assert.Contains("42.5", File.ReadAllText(file));
    }

    [Fact]
    public void TriggerLoggingLogsOnlyWhileItsTriggerIsOn()
    {
        var tagStore = new TagStore();
        var door = new TagId("Plant", "Door");
        var temperature = new TagId("Plant", "Temperature");
        tagStore.AddTag(door, "Door", false, false, true, TagAccess.ReadWrite, TagStatus.DataTag);
        tagStore.AddTag(temperature, "Temperature", 42.5, 0.0, 1000.0, TagAccess.ReadWrite, TagStatus.DataTag);
        var settings = new TestSettings();
        var dataBaseService = new DataBaseService();
        TestLocator.Set(settings, tagStore, dataBaseService);
        settings.TriggerConfiguration.AddTrigger(new TriggerSettings(TriggerType.Conditional) { Name = "DoorOpen", Source = door, Condition = TriggerCondition.EqualsTo, BoolValue = true });
        settings.LogGroupConfiguration.AddLogSetting(new LogSettings(LogType.Triggered, "Plant", TimeSpan.FromMilliseconds(50),
            [temperature], new LogStorageConfiguration(LogStorageType.FileStorage, Directory.CreateTempSubdirectory().FullName, "CSV")) { TriggerName = "DoorOpen" });

        using var triggers = new TriggerService(settings, tagStore, new VideoService());
        using var logging = new DataLogService(settings, dataBaseService);
        var logged = 0;
        logging.LogProcesses.Single().TagLogged += (_, _) => logged++;
        // The door stays false for 300 ms, about six 50 ms intervals, and no event may arrive in
        // that time.
        Thread.Sleep(300);
        Assert.Equal(0, logged);
        tagStore.UpdateTag(door, true);
        Assert.True(TestLocator.WaitFor(() => logged >= 2));
        tagStore.UpdateTag(door, false);
        // IsLogging is polled through WaitFor rather than read once, because the change of the
        // door tag is not expected to stop logging at once.
        Assert.True(TestLocator.WaitFor(() => !logging.LogProcesses.Single().IsLogging));
    }
}

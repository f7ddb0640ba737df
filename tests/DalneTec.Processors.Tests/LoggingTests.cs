using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Processors.Logging;
using DalneTec.Tags;
using Xunit;

namespace DalneTec.Processors.Tests;

public class LoggingTests
{
    [Fact]
    public void ContinuousLoggingWritesItsTagsToTheCsvFile()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var tagStore = new TagStore();
        var temperature = new TagId("Plant", "Temperature");
        tagStore.AddTag(temperature, "Temperature", 42.5, 0.0, 1000.0, TagAccess.ReadWrite, TagStatus.DataTag);
        var settings = new TestSettings();
        var dataBaseService = new DataBaseService();
        TestLocator.Set(settings, tagStore, dataBaseService);
        settings.LogGroupConfiguration.AddLogSetting(new LogSettings(LogType.Continuous, "Plant", TimeSpan.FromMilliseconds(100),
            [temperature], new LogStorageConfiguration(LogStorageType.FileStorage, folder, "CSV")));

        using (var service = new DataLogService(settings, dataBaseService))
        {
            var logged = new List<Tag>();
            service.LogProcesses.Single().TagLogged += (_, e) => logged.Add(e.Tag);
            Assert.True(TestLocator.WaitFor(() => logged.Count >= 3));
            Assert.Equal(temperature, logged[0].Id);
        }

        var file = Assert.Single(Directory.GetFiles(folder, "*.csv"));
        Assert.Contains("42.5", File.ReadAllText(file));
    }
}

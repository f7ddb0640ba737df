/*
 * Runs the data exporter and the data log service's filtered query against LoggedData, an
 * in-memory database swapped into the service's private _dataLogger field. The export tests write
 * CSV files into a temporary folder and check their rows. The query test makes the database fail
 * once and checks that the service still answers the next query.
 */
using System.Globalization;
using System.Reflection;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Logging;
using DalneTec.Common.Model;
using DalneTec.Processors.Logging;
using Xunit;

namespace DalneTec.Processors.Tests;

public class ExporterTests
{
    // The data log service queries only the SQL Server database; this stands in for it.
    private sealed class LoggedData(params DataTag[] tags) : IDatabase
    {
        public void Log(Queue<DataTag> logged) { }
        /// <summary>
        /// Both unfiltered queries ignore their times and return every tag.
        /// </summary>
        public IEnumerable<DataTag> Query(DateTime from, DateTime to) => tags;
        public IEnumerable<DataTag> Query(DateTime from) => tags;
        public int Failures { get; set; }
        public IEnumerable<DataTag> QueryWithFilter(DateTime from, DateTime to, IEnumerable<TagId> ids) =>
            Failures-- > 0 ? throw new InvalidOperationException("Database offline")
                : tags.Where(t => ids.Any(i => i.DeviceName == t.DeviceName && i.TagName == t.TagName));
        public IEnumerable<TagId> QueryTagsAvailable(DateTime from, DateTime to) => [];
        public void DeleteLoggedData(DateTime from, DateTime to) { }
        public void DeleteLoggedData(DateTime from) { }
    }

    private static DataLogService Service(TestSettings settings, LoggedData database)
    {
        var service = new DataLogService(settings, new DataBaseService());
        typeof(DataLogService).GetField("_dataLogger", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(service, database);
        return service;
    }

    [Fact]
    public void TheDefaultFileExporterWritesTheLoggedValuesOfItsTagsOneRowPerTime()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var first = new DateTime(2026, 5, 1, 14, 0, 0);
        var second = first.AddSeconds(1);
        var settings = new TestSettings();
        var service = Service(settings, new LoggedData(
            new DataTag { DateTime = first, DeviceName = "Plant", TagName = "Inlet", Value = 10.5 },
            new DataTag { DateTime = first, DeviceName = "Plant", TagName = "Outlet", Value = 20.25 },
            new DataTag { DateTime = first, DeviceName = "Plant", TagName = "Other", Value = 1 },
            new DataTag { DateTime = second, DeviceName = "Plant", TagName = "Inlet", Value = 11 }));
        TestLocator.Set(settings, service);
        var config = new DataExportConfiguration
        {
            StartDate = first.AddHours(-1), EndDate = first.AddHours(1), ExportPath = folder, FileFormat = DataExportFileFormat.CSV,
            Delimiter = ',', OutputStructure = DataExportOutputStructure.Single, Tags = [new TagId("Plant", "Inlet"), new TagId("Plant", "Outlet")]
        };

        new DefaultFileExporter(config, new ProgressReporter(), TemperatureUnits.C).RunExport().Wait();

        // The date uses the invariant short date pattern and the time uses the display format with
        // milliseconds, as the exporter is expected to write them.
        string Row(DateTime time, string values) =>
            $"{time.ToString(CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern)},{time.ToString(Formats.DisplayTimeMillisecond)},Plant,{values}";
        var lines = File.ReadAllLines(Path.Combine(folder, "ExportFile.csv"));
        // One header plus one row for each distinct time gives three lines.
        Assert.Equal(3, lines.Length);
        Assert.Matches(@"^\[Date\],\[Time\],\[Device\],\[Inlet .*\],\[Outlet .*\]$", lines[0]);
        // The second time has no Outlet value, which shows as -.
        Assert.Equal([Row(first, "10.5,20.25"), Row(second, "11,-")], lines[1..]);
    }

    [Fact]
    public async Task AFailedQueryDoesNotStopTheNextOne()
    {
        var time = new DateTime(2026, 5, 1, 14, 0, 0);
        var settings = new TestSettings();
        // With Failures 1, the first filtered query throws and the second succeeds.
        var service = Service(settings, new LoggedData(new DataTag { DateTime = time, DeviceName = "Plant", TagName = "Inlet", Value = 10.5 }) { Failures = 1 });
        List<TagId> ids = [new TagId("Plant", "Inlet")];

        await Assert.ThrowsAsync<InvalidOperationException>(() => service.QueryFilter(time.AddHours(-1), time.AddHours(1), ids));
        Assert.True(service.CanQuery());
        Assert.Single(await service.QueryFilter(time.AddHours(-1), time.AddHours(1), ids));
    }

    [Fact]
    public void ACsvExportUsesCommasInItsHeaderAndLastRowWhateverDelimiterIsSet()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var day = new DateTime(2026, 5, 1, 23, 59, 59);
        var settings = new TestSettings();
        var service = Service(settings, new LoggedData(
            new DataTag { DateTime = day, DeviceName = "Plant", TagName = "Inlet", Value = 10 },
            new DataTag { DateTime = day.AddSeconds(1), DeviceName = "Plant", TagName = "Inlet", Value = 11 }));
        TestLocator.Set(settings, service);
        var config = new DataExportConfiguration
        {
            StartDate = day.AddHours(-1), EndDate = day.AddHours(1), ExportPath = folder, FileFormat = DataExportFileFormat.CSV,
            Delimiter = ';', OutputStructure = DataExportOutputStructure.Multiple, Tags = [new TagId("Plant", "Inlet")]
        };

        new DefaultFileExporter(config, new ProgressReporter(), TemperatureUnits.C).RunExport().Wait();

        var files = Directory.GetFiles(folder, "*.csv").Order().ToArray();
        Assert.Equal(2, files.Length);
        foreach (var file in files)
        {
            Assert.All(File.ReadAllLines(file), line => Assert.DoesNotContain(";", line));
        }
    }
}

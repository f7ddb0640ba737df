/*
 * Exercises the CSV, TSV, XML and alarm CSV file loggers, the file and SQLite logger plug-ins
 * reached through DatabasePluginHost, and the SQL Server model. Each test that logs calls Start
 * first, which makes a temporary folder, switches the current culture and installs a service
 * locator that hands the same Settings object back for every lookup. Each test then logs queues
 * built by Logged or PluginLogged and checks the files, database tables or query results that come
 * back.
 */
using System.Data.SQLite;
using System.Globalization;
using System.Xml.Linq;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Licensing;
using DalneTec.Common.Logging;
using DalneTec.Common.Settings;
using DalneTec.DataLoggers.SqlServer.Entities;
using DalneTec.Tags;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;
using FileTag = DalneTec.Common.Model.DataTag;
using PluginTag = DalneTec.DALTATO.Common.EntityDataModel.DataTag;

namespace DalneTec.DataLoggers.Tests;

public class DataLoggersTests
{
    /// <summary>
    /// Three tags on two devices. Their order fixes the column order in the delimited files and the
    /// order of the logged values.
    /// </summary>
    private static readonly List<TagId> Tags = [new("Camera1", "Max"), new("Camera1", "Min"), new("Io", "Input")];
    /// <summary>
    /// The 250 ms part makes every expected time end in .250, and the UTC kind gives the trailing Z
    /// in the XML output.
    /// </summary>
    private static readonly DateTime Time = new(2026, 5, 1, 14, 0, 0, 250, DateTimeKind.Utc);

    private sealed class Settings : SettingsBase
    {
        private readonly string _folder;
        /// <summary>
        /// _solutionName is a base-class field. The SQLite test expects its database file to be
        /// named after it, as Test.db.
        /// </summary>
        public Settings(string folder) { _folder = folder; _solutionName = "Test"; }
        public override ProductCode ProductCode => default;
        protected override string Read(string path) => null;
        protected override void Write(string path, string value) { }
        protected override DeviceSettings DefaultDeviceSettings() => null;
        protected override DataLogSettings DefaultLogSettings() => null;
        protected override IEnumerable<string> DefaultSupportedDevices() => [];
        protected override int DefaultNumberOfDevicesOnTrialMode() => 0;
        /// <summary>
        /// Only the data management settings carry a value, and all the other defaults are null,
        /// empty or zero.
        /// </summary>
        protected override DataManagementSettings DefaultDataManagementSettings() => new() { SQLitePath = Path.Combine(_folder, "db") };
    }

    /// <summary>
    /// Returns the one object it was given for any service type and key, so every ServiceLocator
    /// lookup yields the test Settings.
    /// </summary>
    private sealed class Locator(object service) : ServiceLocatorImplBase
    {
        protected override object DoGetInstance(Type serviceType, string key) => service;
        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => [service];
    }

    // A fresh folder with the settings the loggers look up; values written as the invariant culture writes them.
    private static string Start()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var folder = Directory.CreateTempSubdirectory().FullName;
        var settings = new Settings(folder);
        // The provider is global, so each call to Start replaces the settings that every later
        // lookup sees.
        ServiceLocator.SetLocatorProvider(() => new Locator(settings));
        return folder;
    }

    private static LogSettings LogSettings(string folder, string type) =>
        new() { TagIDs = Tags, LogStorageConfiguration = new LogStorageConfiguration(LogStorageType.FileStorage, folder, type) };

    // One logging of the three tags, valued value, value + 1 and value + 2.
    private static Queue<FileTag> Logged(DateTime time, double value) =>
        new(Tags.Select((t, i) => new FileTag { DateTime = time, DeviceName = t.DeviceName, TagName = t.TagName, Value = value + i }));

    private static Queue<PluginTag> PluginLogged(DateTime time, double value) =>
        new(Tags.Select((t, i) => new PluginTag { DateTime = time, DeviceName = t.DeviceName, TagName = t.TagName, Value = value + i }));

    /// <summary>
    /// factoryType picks the logger class and fileType is the storage type given to it; the alarm
    /// CSV test passes different values for the two.
    /// </summary>
    private static IFileSystem FileLogger(string folder, string factoryType, string fileType)
    {
        var logger = DataLoggerDBFactory.GetLoggingFileInstance(factoryType);
        logger.Initialize(LogSettings(folder, fileType));
        return logger;
    }

    [Theory]
    [InlineData("CSV", ",")]
    [InlineData("TSV", "\t")]
    public void DelimitedLoggersWriteAHeaderAndOneRowPerLogging(string type, string separator)
    {
        var folder = Start();
        var logger = FileLogger(folder, type, type);

        // Two loggings one second apart give two data rows under a single header.
        logger.Log(Logged(Time, 20.5));
        logger.Log(Logged(Time.AddSeconds(1), 30.5));

        string[] expected =
        [
            "[Date],[Time],[Device],[Max],[Min],[Device],[Input],[Temperature Unit in(C)]",
            "2026-05-01,14:00:00.250,Camera1,20.5,21.5,Io,22.5,C",
            "2026-05-01,14:00:01.250,Camera1,30.5,31.5,Io,32.5,C"
        ];
        // The expected lines are written with commas and converted to the tested separator. Single
        // also asserts that the folder holds exactly one file.
        Assert.Equal(expected.Select(l => l.Replace(",", separator)), File.ReadAllLines(Directory.GetFiles(folder).Single()));
        // Expects all six values in logging order, in tag order within each logging.
        Assert.Equal([20.5, 21.5, 22.5, 30.5, 31.5, 32.5], logger.QueryWithFilter(Time, Time.AddMinutes(1), Tags).Select(t => t.Value));
    }

    [Fact]
    public void XmlLoggerWritesOneTagElementPerLoggedTag()
    {
        var folder = Start();
        var logger = FileLogger(folder, "XML", "XML");

        logger.Log(Logged(Time, 20.5));
        logger.Log(Logged(Time.AddSeconds(1), 30.5));

        // Each logged tag becomes its own Tag element under the root, in logging order.
        var tags = XDocument.Load(Directory.GetFiles(folder).Single()).Root!.Elements("Tag").ToList();
        Assert.Equal(["20.5", "21.5", "22.5", "30.5", "31.5", "32.5"], tags.Select(t => t.Attribute("Value")!.Value));
        // The third element is the Io Input tag of the first logging. Its Time is the round-trip
        // UTC form with seven fraction digits.
        Assert.Equal(("2026-05-01T14:00:00.2500000Z", "Io", "Input"),
            (tags[2].Attribute("Time")!.Value, tags[2].Attribute("Device")!.Value, tags[2].Attribute("TagID")!.Value));
        Assert.Equal(6, logger.Query(Time, Time.AddMinutes(1)).Count());
    }

    [Fact]
    public void AlarmCsvLoggerWritesOneRowPerAlarmedTag()
    {
        var folder = Start();
        var logger = FileLogger(folder, "AlarmCSV", "CSV");

        // One logging of three tags gives three rows, each naming its source as the device and tag
        // joined by an underscore.
        logger.Log(Logged(Time, 20.5));

        Assert.Equal(
        [
            "[Date],[Time],[Data Source],[Temperature (C)]",
            "2026-05-01,14:00:00.250,Camera1_Max,20.5",
            "2026-05-01,14:00:00.250,Camera1_Min,21.5",
            "2026-05-01,14:00:00.250,Io_Input,22.5"
        ], File.ReadAllLines(Directory.GetFiles(folder).Single()));
    }

    [Fact]
    public void AFileADayOldOrOverTheSizeLimitIsRolledAndANewOneStarted()
    {
        var folder = Start();
        var logger = FileLogger(folder, "CSV", "CSV");
        logger.Log(Logged(Time, 1));
        var current = Directory.GetFiles(folder).Single();
        var header = File.ReadLines(current).First();
        // Setting the creation time two days back makes the file count as older than a day on the
        // next Log.
        var dayBefore = DateTime.Now.AddDays(-2);
        File.SetCreationTime(current, dayBefore);

        logger.Log(Logged(Time.AddSeconds(1), 2));

        // The rolled file name carries the creation time set above, formatted to the second,
        // followed by a double underscore and any suffix.
        var rolled = Directory.GetFiles(folder, "LandData-" + dayBefore.ToString("yyyy-MM-dd_HH-mm-ss") + "__*.csv").Single();
        Assert.Equal([header, "2026-05-01,14:00:00.250,Camera1,1,2,Io,3,C"], File.ReadAllLines(rolled));
        // The row logged after rolling goes into a fresh file at the original path, which begins
        // with the same header.
        Assert.Equal([header, "2026-05-01,14:00:01.250,Camera1,2,3,Io,4,C"], File.ReadAllLines(current));

        using (var stream = File.OpenWrite(current))
        {
            // One byte over 100 MiB pushes the file past the size limit, so the next Log rolls it
            // again.
            stream.SetLength(100 * 1024 * 1024 + 1);
        }
        logger.Log(Logged(Time.AddSeconds(2), 3));

        // Three files remain: the one rolled by age, the one rolled by size and the new current
        // file.
        Assert.Equal(3, Directory.GetFiles(folder).Length);
        Assert.Equal([header, "2026-05-01,14:00:02.250,Camera1,3,4,Io,5,C"], File.ReadAllLines(current));
        Directory.Delete(folder, true);
    }

    [Theory]
    [InlineData("CSV")]
    [InlineData("XML")]
    public void TheFileDataLoggerPlugInWritesItsLogAndReadsItBack(string type)
    {
        var folder = Start();
        var host = new DatabasePluginHost();
        host.Run();
        // The locator returns the Settings from Start, so this sets the storage type that the
        // plug-in reads.
        ServiceLocator.Current.GetInstance<SettingsBase>().DataManagementSettings.StorageType = type;
        var settings = new DataLogSettings(true, 100, 100, folder, 90, "Archive", false, 200, "", false);
        // Grouping by device gives one configuration for Camera1 with two tags and one for Io with
        // one tag.
        foreach (var device in Tags.GroupBy(t => t.DeviceName))
        {
            var configuration = new DeviceLogConfiguration(device.Key, true, "", TimeSpan.Zero);
            foreach (var tag in device) configuration.AddTag(new TagLogConfiguration(true, tag.ToString(), "Continuous", TimeSpan.MinValue, "", ""));
            settings.AddDevice(configuration);
        }
        var logger = host.GetLoggingInstance(type, settings);

        logger.Log(PluginLogged(Time, 20.5));
        logger.Log(PluginLogged(Time.AddSeconds(1), 30.5));

        var read = logger.Query(Time, Time.AddMinutes(1)).ToList();
        Assert.Equal([20.5, 21.5, 22.5, 30.5, 31.5, 32.5], read.Select(t => t.Value));
        // The plug-in reports each tag as the device and tag name joined by an underscore.
        Assert.Equal(["Camera1_Max", "Camera1_Min", "Io_Input"], read.Take(3).Select(t => t.TagId));
    }

    [Fact]
    public void ArchivingTheFileDataLoggerPlugInMovesOutTheEarlierLogFiles()
    {
        var folder = Start();
        var host = new DatabasePluginHost();
        host.Run();
        ServiceLocator.Current.GetInstance<SettingsBase>().DataManagementSettings.StorageType = "CSV";
        var logger = host.GetLoggingInstance("CSV", new DataLogSettings(true, 100, 100, folder, 90, "Archive", false, 200, "", false));
        // An existing log file in the logger's folder, which archiving is expected to remove from
        // there.
        var earlier = Path.Combine(folder, "LandData 2026-04-30-14-00-00.csv");
        File.WriteAllText(earlier, "");

        logger.Archive();

        // Only the file's absence from the folder is checked, not where it went.
        Assert.False(File.Exists(earlier));
    }

    [Fact]
    public void TheSqliteLoggerPlugInCreatesItsDatabaseAndStoresRowsAQueryReadsBack()
    {
        var folder = Start();
        var host = new DatabasePluginHost();
        host.Run();
        var logger = host.GetLoggingInstance("SQLLite");

        logger.Log(PluginLogged(Time, 20.5));

        // The path follows from Settings: SQLitePath is the db folder under the test folder, and
        // the file takes the solution name Test.
        using var connection = new SQLiteConnection($"data source={Path.Combine(folder, "db", "Test.db")}");
        connection.Open();
        // Lists the user tables by name and leaves out the tables whose names start with sqlite.
        using var reader = new SQLiteCommand("select name from sqlite_master where type = 'table' and name not like 'sqlite%' order by name", connection).ExecuteReader();
        var tables = new List<string>();
        while (reader.Read()) tables.Add(reader.GetString(0));
        Assert.Equal(["DataTag", "Recording", "Settings"], tables);
        var read = logger.Query(Time, Time.AddMinutes(1)).ToList();
        Assert.Equal([20.5, 21.5, 22.5], read.Select(t => t.Value));
        Assert.Equal((Time, "Io_Input"), (read[2].DateTime, read[2].TagId));
    }

    [Fact]
    public void TheSqlServerMigrationCreatesTheTableOfTheModel()
    {
        using var db = new SQLServerDBContext("Data Source=127.0.0.1;Initial Catalog=Test");

        // Checks that the model has no changes beyond its migrations and that the generated script
        // creates the DataTag table.
        Assert.False(db.Database.HasPendingModelChanges());
        Assert.Contains("CREATE TABLE [DataTag]", db.GetService<IMigrator>().GenerateScript());
    }

    [Fact]
    public void ALoggerGivenAFolderItCannotCreateReportsTheError()
    {
        var file = Path.Combine(Start(), "file.txt");
        File.WriteAllText(file, "");
        // A memory target that keeps only each message's text captures everything logged at any
        // level.
        var memory = new MemoryTarget { Layout = "${message}" };
        var config = new LoggingConfiguration();
        config.AddRuleForAllLevels(memory);
        LogManager.Configuration = config;
        // The folder path lies under a regular file, so creating it fails. The logger has to
        // report the error, because an exception here would fail the test.
        var logger = FileLogger(Path.Combine(file, "sub"), "CSV", "CSV");

        logger.Log(Logged(Time, 1));

        // The message begins with the logger type and method, separated by vertical bars, and
        // includes the exception type name.
        Assert.Contains(memory.Logs, l => l.StartsWith("DalneTec.DataLoggers.Csv.CsvLogger|InitLogFile|Data Logger initialize file Error") && l.Contains("DirectoryNotFoundException"));
    }
}

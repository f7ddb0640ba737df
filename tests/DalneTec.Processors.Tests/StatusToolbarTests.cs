/*
 * Drives the status toolbar service with a real device service, a data-log service running one
 * continuous log group and a minimal OPC UA server. It checks that the toolbar's logging flag, OPC
 * status event and recording-drive figures follow them. The recording path is the system temp
 * folder, so the drive the toolbar reports is that folder's root.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.OPC;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Processors.Logging;
using DalneTec.Tags;
using Xunit;

namespace DalneTec.Processors.Tests;

public class StatusToolbarTests
{
    /// <summary>
    /// A minimal OPC UA server that reports running until Stop, which clears IsRunning and raises
    /// OpcUAStatusChanged with false.
    /// </summary>
    private class OpcServer : IOpcUAServer
    {
        public event Action<bool> OpcUAStatusChanged;
        public bool IsRunning { get; private set; } = true;
        public int ActivePort => 0;
        public List<OpcUAClientInformation> ListOpcUAClientInformation => [];
        /// <summary>
        /// The assignment runs first, so the event carries the new value false.
        /// </summary>
        public void Stop() => OpcUAStatusChanged?.Invoke(IsRunning = false);
        public void Dispose() { }
    }

    [Fact]
    public void TheToolbarTracksLoggingTheOpcServerAndTheRecordingDrive()
    {
        var tagStore = new TagStore();
        var tagCreator = new TagCreator(tagStore);
        var temperature = new TagId("Plant", "Temperature");
        tagStore.AddTag(temperature, "Temperature", 42.5, 0.0, 1000.0, TagAccess.ReadWrite, TagStatus.DataTag);
        var settings = new TestSettings();
        settings.DataManagementSettings = new DataManagementSettings { RecordingPath = Path.GetTempPath() };
        var dataBaseService = new DataBaseService();
        TestLocator.Set(settings, tagStore, tagCreator, dataBaseService);
        settings.LogGroupConfiguration.AddLogSetting(new LogSettings(LogType.Continuous, "Plant", TimeSpan.FromMilliseconds(100),
            [temperature], new LogStorageConfiguration(LogStorageType.FileStorage, Directory.CreateTempSubdirectory().FullName, "CSV")));

        using var deviceService = new DeviceService(settings, tagCreator);
        using var logging = new DataLogService(settings, dataBaseService);
        var opc = new OpcServer();
        using var toolbar = new StatusToolbarService(settings, deviceService, tagStore, logging, null, null, opc);
        bool? opcRunning = null;
        toolbar.OpcUAStatusChanged += running => opcRunning = running;

        Assert.True(TestLocator.WaitFor(() => toolbar.IsLogging));
        logging.LogProcesses.Single().PauseLogging();
        // Read straight after pausing with no wait, so the toolbar is expected to see the pause
        // synchronously.
        Assert.False(toolbar.IsLogging);
        opc.Stop();
        Assert.False(opcRunning);
        Assert.Equal(Path.GetPathRoot(Path.GetTempPath()), toolbar.DriveName);
        // The lower bound of 0.01 means the drive holding the temp folder is expected to report
        // some usage.
        Assert.InRange(toolbar.TotalPercentageOfDiskUsed, 0.01, 100);
    }
}

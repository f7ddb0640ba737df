/*
 * Runs the archive and delete service against temporary folders. One test ages two files and
 * checks that only the old recording is removed, while the old non-recording file and the new
 * recording stay. The other test wires the service through a Unity-backed ServiceLocator, as the
 * program's start does. It then checks that the service uses the registered recording service.
 */
using System.Reflection;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.DALTATO.Common;
using DalneTec.Processors.Recording;
using DalneTec.UI.Wpf;
using Unity;
using Xunit;

namespace DalneTec.Processors.Tests;

public class DataArchiveDeleteTests
{
    [Fact]
    public void RecordingsOlderThanTheDeleteIntervalAreDeletedAndTheRestKept()
    {
        var recordings = Directory.CreateTempSubdirectory().FullName;
        var oldRecording = Path.Combine(recordings, "old.erfx");
        var newRecording = Path.Combine(recordings, "new.erfx");
        var oldOther = Path.Combine(recordings, "old.txt");
        foreach (var file in new[] { oldRecording, newRecording, oldOther })
        {
            File.WriteAllText(file, "frames");
        }
        // A creation time three days back marks these two files as old; old.txt is the control for
        // the file-type check.
        File.SetCreationTimeUtc(oldRecording, DateTime.UtcNow.AddDays(-3));
        File.SetCreationTimeUtc(oldOther, DateTime.UtcNow.AddDays(-3));
        var settings = new TestSettings();
        var management = settings.DataManagementSettings;
        management.RecordingPath = recordings;
        management.ArchiveVideoDataPath = Directory.CreateTempSubdirectory().FullName;
        management.IsDeleteVideoDataEnabled = true;
        management.DeleteVideoDataInterval = "0:1:0:0";
        settings.DataManagementSettings = management;
        using var recordingService = new VideoRecordingService(settings);
        // The recording service is created and registered before the delete service starts.
        TestLocator.Set(settings, recordingService);

        using var service = new DataArchiveDeleteService(settings, new DataBaseService());
        // Deletion runs on the service's own thread, hence the wait.
        Assert.True(TestLocator.WaitFor(() => !File.Exists(oldRecording)));
        Assert.True(File.Exists(newRecording));
        Assert.True(File.Exists(oldOther));
    }

    [Fact]
    public void OnSpotProsDefaultsTheStartGivesTheCleanupServiceTheRegisteredRecordingService()
    {
        var settings = new TestSettings();
        settings.DataManagementSettings = new DataManagementSettings(DBType.SQLLite.ToString(), true, "SpotPro", "C:\\Land\\SpotPro\\Data", "", "", false, false);
        var container = new UnityContainer();
        ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(container));
        // Registered so that code resolving SettingsBase through the locator gets this instance.
        container.RegisterInstance<SettingsBase>(settings);

        using var recordingService = new VideoRecordingService(settings);
        // Registered as its concrete type; the assert below shows the service resolves this same
        // instance.
        container.RegisterInstance(recordingService);
        using var service = new DataArchiveDeleteService(settings, new DataBaseService());

        // Reads private fields, since the service exposes neither of them.
        object Field(string name) => typeof(DataArchiveDeleteService).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(service);
        Assert.Same(recordingService, Field("_videoRecordingService"));
        // The first cleanup cycle, archive included, has run once the thread waits for the next one.
        var thread = (Thread)Field("_archiveThread");
        Assert.True(TestLocator.WaitFor(() => thread.ThreadState.HasFlag(ThreadState.WaitSleepJoin)));
        Assert.Single(recordingService.RecordingDriveInfoList.Select(x => x.DriveName).Distinct());
    }
}

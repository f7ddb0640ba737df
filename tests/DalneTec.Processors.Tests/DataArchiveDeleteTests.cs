using DalneTec.Processors.Recording;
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
        TestLocator.Set(settings, recordingService);

        using var service = new DataArchiveDeleteService(settings, new DataBaseService());
        Assert.True(TestLocator.WaitFor(() => !File.Exists(oldRecording)));
        Assert.True(File.Exists(newRecording));
        Assert.True(File.Exists(oldOther));
    }
}

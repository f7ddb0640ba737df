using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Processors.Logging;
using DalneTec.Tags;
using Xunit;

namespace DalneTec.Processors.Tests;

/// <summary>
/// The alarm log process's worker reads each camera's RoiConfiguration (a WPF colour), so in this host
/// it stops at 'PresentationCore' before it looks at an alarm (SDS logging too: SlagSettings holds WPF colours);
/// the rule the alarm log decides with is tested here.
/// </summary>
public class AlarmLoggingTests
{
    [Fact]
    public void AnAlarmLogLogsClearedAlarmsAlwaysAndOtherAlarmsUnlessAlarmLoggingOnly()
    {
        var settings = new TestSettings();
        var dataBaseService = new DataBaseService();
        TestLocator.Set(settings, new TagStore(), dataBaseService, new VideoService());
        settings.LogGroupConfiguration.AddLogSetting(new LogSettings(LogType.Alarmed, "Plant", TimeSpan.FromMilliseconds(100),
            [], new LogStorageConfiguration(LogStorageType.FileStorage, Directory.CreateTempSubdirectory().FullName, "CSV")));

        using var service = new DataLogService(settings, dataBaseService);
        var process = Assert.IsType<AlarmLogProcess>(service.LogProcesses.Single());
        Assert.True(process.ShouldLogAlarm(AlarmStatus.HighAlarm));
        Assert.False(process.ShouldLogAlarm(AlarmStatus.Normal));
        process.LogSettings.IsAlarmLoggingOnly = true;
        Assert.False(process.ShouldLogAlarm(AlarmStatus.HighAlarm));
        Assert.True(process.ShouldLogAlarm(AlarmStatus.WarningCleared));
    }
}

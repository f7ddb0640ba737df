/*
 * Checks shared helpers: the alphanumeric name comparer, the circular history buffer,
 * resource-backed enum descriptions, which alarm states start the beep, and an uninitialize notice
 * that arrives before anyone waits for it. Private fields are read or set through reflection where
 * the code has no public access to them.
 */
using System.Reflection;
using DalneTec.Common;
using DalneTec.Common.AoiAlarms;
using DalneTec.Common.Enumerations;
using Xunit;

namespace DalneTec.Tests;

public class CommonRulesTests
{
    [Fact]
    public void NumbersInNamesSortByValue()
    {
        var names = new List<string> { "Camera10", "Camera2", "Bel", "Camera1" };

        // Runs of digits are compared by their value, so Camera2 sorts before Camera10, and Bel
        // comes before Camera on its letters.
        names.Sort(new AlphaNumericComparer());

        Assert.Equal(["Bel", "Camera1", "Camera2", "Camera10"], names);
    }

    [Fact]
    public void LongNumbersInNamesSortByValueToo()
    {
        var names = new List<string> { "Frame20260513140000", "Frame9", "Frame020260513135959" };

        names.Sort(new AlphaNumericComparer());

        // The numbers are compared by value: 9 comes first, the leading zero does not matter, and
        // values too large for an int still sort correctly.
        Assert.Equal(["Frame9", "Frame020260513135959", "Frame20260513140000"], names);
    }

    [Fact]
    public void TheHistoryBufferKeepsTheNewestValuesWhenItWraps()
    {
        // With a capacity of 3, adding five values leaves only 5, 4 and 3, and index 0 is the
        // newest.
        var buffer = new CircularHistoryBuffer<int>(3);
        foreach (var value in new[] { 1, 2, 3, 4, 5 })
            buffer.Add(value);

        Assert.Equal(3, buffer.Count);
        Assert.Equal([5, 4, 3], new[] { buffer[0], buffer[1], buffer[2] });
    }

    [Fact]
    public void EnumDescriptionsComeFromTheStringResources()
    {
        var attribute = typeof(BackgroundRecordingMode).GetField(nameof(BackgroundRecordingMode.TimedAcquisition))!
            .GetCustomAttribute<DalneTec.Common.Localization.LocalizableDescriptionAttribute>()!;

        Assert.Equal("Timed Acquisition", attribute.Description);
    }

    [Theory]
    [InlineData(AlarmStatus.HighAlarm, true)]
    [InlineData(AlarmStatus.LowAlarm, true)]
    [InlineData(AlarmStatus.HighWarning, false)]
    [InlineData(AlarmStatus.Normal, false)]
    public void OnlyAlarmsStartTheBeep(AlarmStatus status, bool beeps)
    {
        // The singleton's private event is reset first, so a signal left over from an earlier case
        // cannot count for this one.
        var alarmSync = (ManualResetEvent)typeof(AlarmBeepManager)
            .GetField("_alarmSync", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(AlarmBeepManager.Instance)!;
        alarmSync.Reset();

        AlarmBeepManager.Instance.TriggerBeep(status);

        // WaitOne(0) checks the signal without blocking: it is set for high and low alarms only.
        Assert.Equal(beeps, alarmSync.WaitOne(0));
    }

    [Fact]
    public void AnUninitializeNoticeThatCameBeforeTheWaitReleasesIt()
    {
        var broker = new DALTATO.Common.SystemStateServerCallbackBroker();
        var callback = new DALTATO.Common.SystemStateServerCallback();
        // Puts the callback into the broker's private field so the two share the same notice.
        typeof(DALTATO.Common.SystemStateServerCallbackBroker).GetField("_systemStateServerCallback", BindingFlags.NonPublic | BindingFlags.Instance)!
            .SetValue(broker, callback);

        callback.Uninitialize(); // the server's notice, before the client waits for it

        // The 5 s limit keeps the test from hanging if the early notice were lost and the wait
        // never returned.
        Assert.True(Task.Run(broker.WaitOnClientUninitializationStartEvent).Wait(5000));
    }
}

/*
 * Drives the asset-monitor alarms, the extrusion processor and the wedge profile calculation with
 * hand-made tags and arrays, then checks what they publish or return. Alarm tests build settings
 * in code and install them with a tag creator through TestLocator.Set. They then feed an
 * AlarmManager either directly or through an AcquisitionMonitor receiving timed FrameMax tags. An
 * in-memory archive keeps each archived alarm, so status changes can be checked in order. The
 * wedge test builds its raw image from temperatures through the same lookup table it passes in, so
 * the expected results follow from the chosen pixel values.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;
using DalneTec.Common.Settings.AssetMonitor;
using DalneTec.Database.AssetMonitor;
using DalneTec.Database.AssetMonitor.Model;
using DalneTec.Processors.Applications;
using DalneTec.Processors.Applications.AssetMonitor;
using DalneTec.Processors.Applications.AssetMonitor.Alarms;
using DalneTec.Processors.Applications.WedgeProcessor;
using DalneTec.Tags;
using Xunit;

namespace DalneTec.Processors.Tests;

public class ApplicationTests
{
    private class Archive : IDatabaseManager
    {
        /// <summary>
        /// Alarms keep the order they were archived in, and images are discarded.
        /// </summary>
        public readonly List<AlarmArchive> Alarms = [];
        public void AddAlarm(AlarmArchive alarm) => Alarms.Add(alarm);
        public void AddImage(ImageArchive image) { }
    }

    [Fact]
    public void RisingMaximumRaisesTheRateOfChangeAlarmAndASteadyOneClearsIt()
    {
        var settings = new TestSettings();
        var assetSettings = new AssetManagerSettings { General = { RateOfChangedPeriod = 10 } };
        var camera = new AssetManagerCameraAlarmConfiguration { CameraName = "Cam1" };
        // The rise tested below gives 3.0, above this level of 1, while the steady samples give
        // none.
        camera.CameraAlarms.ImageAlarms.RateOfChangeAlarms.HighAlarm = new AssetManagerLevelAlarmSettings { IsEnabled = true, Level = 1 };
        assetSettings.CameraAlarms.Add(camera);
        settings.AssetManagerSettings = assetSettings;
        var store = new TagStore();
        TestLocator.Set(settings, new TagCreator(store));
        var archive = new Archive();
        var manager = new AlarmManager(store, archive);
        var monitor = new AcquisitionMonitor(store, archive, manager);
        var start = new DateTime(2026, 1, 1);
        // Each sample is a Cam1 FrameMax tag stamped at the given second after start, so the rate
        // follows from the tags' own times.
        void Max(int second, double value) =>
            monitor.OnNext(new Tag(new TagId("Cam1", "FrameMax"), "", typeof(TimedDouble), new TimedDouble(value, start.AddSeconds(second)), null, null));

        Max(0, 20);
        Max(2, 26);
        var alarm = Assert.Single(manager.Alarms, a => a.Name == "Cam1 RoC High Alarm");
        // A rise of 6 over the 2 seconds between samples gives the 3.0 asserted, rounded to six
        // places to absorb floating-point noise.
        Assert.Equal((true, 3.0), (alarm.Active, Math.Round(alarm.Temperature, 6)));
        // These samples are 18 s after the last one, longer than the 10 s RateOfChangedPeriod, and
        // they hold steady at 26, so the alarm must clear.
        Max(20, 26);
        Max(22, 26);
        Assert.False(alarm.Active);
        // Only rate-of-change entries are checked, as the archive can receive alarms of other
        // temperature types. Activation and clearing must each be archived once, in that order.
        Assert.Equal([AlarmStatusId.Alarmed, AlarmStatusId.Deactivated],
            archive.Alarms.Where(a => a.TemperatureType == AlarmTemperatureTypeId.RateOfChange).Select(a => a.Status));
    }

    [Fact]
    public void AWarningOfACameraInAGroupRaisesTheGroupWarningAtWarningLevel()
    {
        var settings = new TestSettings();
        settings.AssetManagerSettings = new AssetManagerSettings { Groups = [new GroupSettings { Name = "Line", Cameras = ["Cam1"] }] };
        var store = new TagStore();
        TestLocator.Set(settings, new TagCreator(store));
        var manager = new AlarmManager(store, new Archive());

        // The connection alarm on Cam1 alone must raise the warning of group "Line", since Cam1 is
        // that group's only camera.
        manager.UpdateConnectionAlarm("Cam1 Connection", "Cam1", false);

        Assert.Equal(AlarmLevelId.Warning, Assert.Single(manager.Alarms, a => a.Name == "Line Group Warning").Level);
    }

    [Fact]
    public void AlarmsTakenBeforeANewAlarmCanStillBeEnumerated()
    {
        var settings = new TestSettings();
        settings.AssetManagerSettings = new AssetManagerSettings();
        var store = new TagStore();
        TestLocator.Set(settings, new TagCreator(store));
        var manager = new AlarmManager(store, new Archive());
        manager.UpdateConnectionAlarm("Cam1 Connection", "Cam1", false);

        // An enumerator over a plain List<T> would throw InvalidOperationException on the next
        // MoveNext after the list changes. This test passes only if adding an alarm
        // mid-enumeration does not throw.
        using var alarms = manager.Alarms.GetEnumerator();
        Assert.True(alarms.MoveNext());
        manager.UpdateConnectionAlarm("Cam2 Connection", "Cam2", false);

        while (alarms.MoveNext()) { }
    }

    [Fact]
    public void ExtrusionPublishesTheQuenchRateOverTheSetDistance()
    {
        var settings = new TestSettings();
        settings.ApplicationSettings.UpdateSetting(new SimpleConfiguration(ExtrusionSettings.SettingsName, new ExtrusionSettings(13).AsString()));
        var store = new TagStore();
        using var extrusion = new ExtrusionProcessor(settings, store, new TagCreator(store));
        var rate = new TagId("Extrusion", "QuenchRate");

        extrusion.OnNext(new Tag(new TagId("Exit", "Temperature"), "", typeof(TimedDouble), new TimedDouble(500), null, null));
        extrusion.OnNext(new Tag(new TagId("Quench", "Temperature"), "", typeof(TimedDouble), new TimedDouble(300), null, null));
        // The rate is awaited rather than read once, because it may be published after OnNext
        // returns. A drop of 500 - 300 = 200 C is 360 F (times 1.8), 13 m at 2.6 m/s takes 5 s,
        // and 360 / 5 = 72.
        extrusion.OnNext(new Tag(new TagId("Extrusion", "Speed"), "", typeof(TimedDouble), new TimedDouble(2.6), null, null));

        // 360 F apart over 13 m at the received 2.6 m/s
        Assert.True(TestLocator.WaitFor(() => store.ReadTagValue<TimedDouble>(rate).Value == 72.0));
    }

    [Fact]
    public void WedgeProfileFindsTheHotProductOnTheLineAndAlarmsOnItsEdgeDelta()
    {
        var lut = new TemperatureLUT(TemperatureCorrectionFactory.GetTemperatureCorrectionInstance(Cameras.ARCBorescope, null, null, 0, 0), 1, 20, BackgroundMode.Off, 20);
        // Pixels 5 to 14 carry the high value in the first array and form the product. In the raw
        // image, every pixel maps to 800 through the table except pixel 9, which maps to 900.
        var deciK = new ushort[20];
        var raw = new ushort[20];
        for (var i = 0; i < 20; i++)
        {
            deciK[i] = (ushort)(i is >= 5 and <= 14 ? 10730 : 3000);
            raw[i] = lut.GetRawFromTemperature(i == 9 ? 900 : 800);
        }

        var wedge = WedgeProfileResult.ComputeWedgeProfile(deciK, Enumerable.Range(0, 20).ToArray(), 500, 10, 10, 50, lut, raw);

        // Start and finish are the first and last high pixels, giving width 14 - 5 + 1 = 10.
        // Leading and trailing sit one pixel in from each edge, and center 9 is the midpoint of 5
        // and 14 rounded down. With the edge pixels at 800 and the center at 900, the edge-delta
        // alarm is set.
        Assert.Equal((5, 14, 10, 6, 13, 9, true), (wedge.StartIndex, wedge.FinishIndex, wedge.ProductWidth,
            wedge.LeadingIndex, wedge.TrailingIndex, wedge.CenterIndex, wedge.EdgeDeltaAlarm));
        // Pixel 9's raw value was made from 900 through the same table, so converting it back is
        // expected to land within 0.5.
        Assert.Equal(900, wedge.CenterTempC, 0.5);
    }
}

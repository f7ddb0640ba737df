using System.Collections.Concurrent;
using System.Reflection;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Licensing;
using DalneTec.Common.Recording;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api.Level2;
using Xunit;

namespace DalneTec.Devices.Api.Tests;

/// <summary>
/// The device a playback view registers, made by the plug-in host and given a recording of 4 x 2
/// frames at 25 frames per second, whose frame i holds the raw values 1000 (i + 1) + pixel.
/// </summary>
public class PlaybackDeviceTests : IDisposable
{
    private readonly string _path = Path.Combine(Path.GetTempPath(), $"playback-{Guid.NewGuid():N}.erfx");

    public void Dispose() => File.Delete(_path);

    private static ushort[] RawValues(int frameIndex) =>
        Enumerable.Range(0, 8).Select(p => (ushort)(1000 * (frameIndex + 1) + p)).ToArray();

    private IPlaybackDevice LoadRecording(int frameCount)
    {
        var header = new ImageFileHeader(ProductCode.SpotPro_1, Cameras.ARCBorescope, FrameDataType.Brightness, 4, 2,
            950, 25, "cal 1", "cal 2", 0, 1.0, BackgroundMode.Off, 0, "+00:00");
        using (var writer = ImageFileFactory.OpenWrite(_path, header))
        {
            // The device configuration and palette parts of the file metadata are WPF types.
            writer.MetaData = new ImageFileMetaData(null, null, new ApplicationMetaData());
            for (var i = 0; i < frameCount; i++)
            {
                var frame = new ImageFrame(8) { AmbientC = 20 + i };
                frame.MetaData.Emissivity = 0.9;
                RawValues(i).CopyTo(frame.FrameData.RawValues, 0);
                writer.WriteFrame(frame);
            }
        }

        var host = new DevicePluginsHost();
        host.Run();
        var device = (IPlaybackDevice)host.GetDeviceInstance("PlaybackDevice");
        Assert.True(device.LoadFile(_path));
        return device;
    }

    // CameraBase's live stream calls ReadFrame for every frame it processes and shows. The stream
    // reads the device configuration's ROI configuration, whose display colour is a WPF Color, so
    // it cannot run here and the test calls ReadFrame as the stream does.
    private static bool HandOn(IPlaybackDevice device, ImageFrame frame) =>
        (bool)typeof(PlaybackDevice).GetMethod("ReadFrame", BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(device, [frame])!;

    [Fact]
    public void ALoadedRecordingHandsTheFrameAtEachPositionOnceToTheStream()
    {
        var device = LoadRecording(3);
        var positions = new List<int>();
        device.FramePositionChanged += (_, e) => positions.Add(e.FrameIndex);
        var frame = new ImageFrame(8);

        Assert.Equal((3, 4, 2, 25.0), (device.TotalFrameCount, device.ImageWidth, device.ImageHeight, device.FileFrameRate));
        Assert.True(HandOn(device, frame));
        Assert.Equal(RawValues(0), frame.FrameData.RawValues);
        Assert.False(HandOn(device, frame));

        device.SeekToFrame(2);
        device.StepForward();

        Assert.True(HandOn(device, frame));
        Assert.Equal(RawValues(2), frame.FrameData.RawValues);
        Assert.Equal(22, ((CameraBase)device).GetCameraTemperature());
        Assert.Equal([2], positions);
    }

    [Fact]
    public void ASettingMadeWhilePausedHandsTheFrameShownAgain()
    {
        var device = LoadRecording(1);
        var frame = new ImageFrame(8);
        Assert.True(HandOn(device, frame));

        // A playback view applies its playback settings after the load has shown the first frame.
        device.SetBackgroundTemperatureMode(BackgroundMode.Disabled);

        Assert.True(HandOn(device, frame));
        Assert.False(HandOn(device, frame));
    }

    [Fact]
    public void PlayMovesThroughTheFramesAndStopsAtTheLast()
    {
        var device = LoadRecording(4);
        var positions = new ConcurrentQueue<int>();
        var states = new BlockingCollection<bool>();
        device.FramePositionChanged += (_, e) => positions.Enqueue(e.FrameIndex);
        device.PlaybackStateChanged += (_, e) => states.Add(e.IsPlaying);
        device.PlaybackSpeed = 2;

        device.Play();

        Assert.True(states.TryTake(out var playing, 5000) && playing);
        Assert.True(states.TryTake(out playing, 5000) && !playing);
        Assert.Equal([1, 2, 3], positions);
        Assert.True(device.IsPaused);
    }

    [Fact]
    public void LoopingPlaybackGoesOnFromTheFirstFrameUntilPaused()
    {
        var device = LoadRecording(3);
        var positions = new BlockingCollection<int>();
        device.FramePositionChanged += (_, e) => positions.Add(e.FrameIndex);
        device.IsLooping = true;
        device.PlaybackSpeed = 4;

        device.Play();
        var played = Enumerable.Range(0, 4).Select(_ => positions.TryTake(out var p, 5000) ? p : -1).ToList();
        device.Pause();
        var afterPause = positions.Count;
        Thread.Sleep(200);

        Assert.Equal([1, 2, 0, 1], played);
        Assert.Equal(afterPause, positions.Count);
        Assert.True(device.IsPaused);
    }
}

using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using CommonServiceLocator;
using DalneTec.Common.DeviceInformation;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api.Level2;
using DalneTec.Tags;
using Xunit;

namespace DalneTec.Devices.Api.Tests;

public class DevicesApiTests
{
    [Fact]
    public void PluginsHostComposesThePluginsBesideItsAssembly()
    {
        var host = new DevicePluginsHost();
        host.Run();

        // Exactly one composed device may report the simulator type, and its identity is the enum
        // member's name. An unknown type name yields null instead of throwing.
        var simulator = Assert.Single(host.AvailableDevices, d => d.DeviceType == "CameraSimulator");
        Assert.Equal(Cameras.CameraSimulator.ToString(), simulator.DeviceIdentity);
        Assert.Equal("CameraSimulator", host.GetDeviceInstance("CameraSimulator").GetDeviceType());
        Assert.Null(host.GetDeviceInstance("NoSuchDevice"));
    }

    [Fact]
    public void ScanBrokerHandsScannerLinesToItsSubscribers()
    {
        // The pipe server exists before the broker service is built and allows one instance, so
        // the broker's pipe client has a single server to reach. The connection is awaited only
        // later, before the first read.
        using var scanner = new NamedPipeServerStream("HMIPROC_", PipeDirection.InOut, 1);
        var connected = scanner.WaitForConnectionAsync();
        var settings = new TestSettings(new BrokerConfiguration { ScanSource = ScanDataSource.RealTimeProduct });
        // The single broker configuration can only reach ScanBrokerService through this locator,
        // since its constructor is given just the stream factory and null. xUnit runs the tests of
        // one class one at a time, so the tests that replace this global provider do not overlap.
        ServiceLocator.SetLocatorProvider(() => new TestLocator(settings));

        var broker = Assert.Single(new ScanBrokerService(new N1StreamFactory(), null).ScanBrokers);
        Assert.Equal("RealTimeProduct", broker.BrokerName);
        // A BlockingCollection lets the test thread wait up to 5 s for a line delivered from
        // whichever thread reads the pipe.
        var lines = new BlockingCollection<(int, short, bool)>();
        using var subscription = broker.Subscribe(new Observer(sd => lines.Add((sd.LineNumber, sd.LineData[999], sd.IsWholeProductDetected))));

        Assert.True(connected.Wait(5000));
        // The broker's first byte is its command, the scan source cast to a byte. Writing 0 back
        // gives ReadCmdResp its answer before any record is sent.
        Assert.Equal((int)ScanDataSource.RealTimeProduct, scanner.ReadByte());
        scanner.WriteByte(0);
        var record = new byte[N1StreamFactory.RecordSize];
        record[58] = 1; // n1IsAProduct
        record[60] = 7; // lineNumber
        // lineData begins at byte 238, so element 999 lies at 238 + 999 * 2 = 2236, the final two
        // bytes of the 2238-byte record.
        BitConverter.TryWriteBytes(record.AsSpan(238 + 999 * 2), (short)1234);
        scanner.Write(record);
        Assert.True(lines.TryTake(out var line, 5000));
        Assert.Equal((7, (short)1234, true), line);
        // This last byte is the acknowledgement N1Stream.WriteData sends once a record has been
        // read.
        Assert.Equal(1, scanner.ReadByte());
    }

    [Fact]
    public void N2TrailerReadsTheProductNameAndCountsAtTheirOffsets()
    {
        // A zeroed buffer leaves every field not written below at zero, and both decoders must
        // read the same five values from it.
        var record = new byte[20000];
        // The six characters fill 12 bytes, and the other 88 bytes of the 100-byte field stay
        // zero. The decoder must drop them to give back exactly "BAR 12".
        Encoding.Unicode.GetBytes("BAR 12").CopyTo(record, 12); // ProductName, 50 two-byte characters
        // 70000 exceeds 65535, so a field decoded as 16 bits would come back as 4464 and fail the
        // check.
        BitConverter.TryWriteBytes(record.AsSpan(144), 70000u); // NoOfTrigValues
        BitConverter.TryWriteBytes(record.AsSpan(148), (ushort)5); // NoOfNotTriggered
        BitConverter.TryWriteBytes(record.AsSpan(14932), 2.5); // m_HSPrcntBadSize, the last hot-spot double
        BitConverter.TryWriteBytes(record.AsSpan(14940), 3u); // m_HSNumHotSpots

        // Two decoder classes of the same name in different namespaces are held to the same
        // offsets, so a layout change must be made in both.
        var a = new WCA.Trailer.N2Trailer().GetDataFromBuffer(record, record.Length, 0);
        var b = new WCA.N2Trailer().GetDataFromBuffer(record, record.Length, 0);

        Assert.Equal(("BAR 12", 70000u, (ushort)5, 2.5, 3u), (a.ProductName, a.NoOfTrigValues, a.NoOfNotTriggered, a.m_HSPrcntBadSize, a.m_HSNumHotSpots));
        Assert.Equal(("BAR 12", 70000u, (ushort)5, 2.5, 3u), (b.ProductName, b.NoOfTrigValues, b.NoOfNotTriggered, b.m_HSPrcntBadSize, b.m_HSNumHotSpots));
    }

    [Fact]
    public void N3HeaderLaysOutTheN2HeaderInlineAtOffset12()
    {
        // The nested N2 header must sit inline right after 12 bytes of N3 fields. Because the N3
        // size is 12 plus the N2 size, nothing follows it and no padding is added.
        Assert.Equal(12, (int)Marshal.OffsetOf<WCA.Header.N3HeaderStruct>(nameof(WCA.Header.N3HeaderStruct.n2Header)));
        Assert.Equal(12 + Marshal.SizeOf<WCA.Header.N2HeaderStruct>(), Marshal.SizeOf<WCA.Header.N3HeaderStruct>());
    }

    [Fact]
    public void N2HeaderLaysOutItsFieldsAtTheOffsetsTheDecoderReads()
    {
        // TimeSampled takes 4 bytes, and the PDI fields sit past the padding the decoder skips.
        Assert.Equal(748, (int)Marshal.OffsetOf<WCA.Header.N2HeaderStruct>(nameof(WCA.Header.N2HeaderStruct.StorageOn)));
        // Both offsets come from Marshal's layout, so changing the type, marshaling attribute or
        // order of any earlier field moves them and fails this test.
        Assert.Equal(1166, (int)Marshal.OffsetOf<WCA.Header.N2HeaderStruct>(nameof(WCA.Header.N2HeaderStruct.LenPDI)));
    }

    // CameraBase streams into a VideoServer registered with the VideoService; the camera itself
    // cannot run here (its DeviceConfiguration holds a WPF Color), so a host stands in for it.
    [Fact]
    public void VideoServiceHandsEachNewFrameToTheSubscribedObservers()
    {
        // Nothing here runs on another thread and each assertion follows its call directly, so
        // frames must reach observers before NewFrameDataAvailable returns.
        var videoService = new VideoService();
        var changes = new List<string>();
        videoService.VideoServerChanged += (_, e) => changes.Add(e.Name);
        var camera = new Camera();
        var server = videoService.RegisterVideoServer(camera);
        // Registering the same host again returns the server already registered rather than adding
        // a second one.
        Assert.Same(server, videoService.RegisterVideoServer(camera));
        var frames = new List<(string, ImageFrame)>();
        var subscription = videoService.GetVideoReceiver("Cam").SubscribeObserver(new VideoObserver(frames));

        camera.Frame = new ImageFrame(4);
        // The server takes its frame from the host through GetImageFrame, so the observer receives
        // the very instance stored in Frame. The call after Dispose must reach no observer.
        server.NewFrameDataAvailable();
        subscription.Dispose();
        server.NewFrameDataAvailable();
        videoService.UnRegisterVideoServer("Cam");

        Assert.Equal([("Cam", camera.Frame)], frames);
        // The two registrations and the unregistration raise VideoServerChanged twice in all, each
        // time with the server name. After unregistration the name no longer resolves.
        Assert.Equal(["Cam", "Cam"], changes);
        Assert.Null(videoService.GetVideoServer("Cam"));
    }

    [Fact]
    public void ADeviceWhoseTagRegistrationFailsIsTriedAgainAndCanBeRemoved()
    {
        var store = new TagStore();
        var settings = new TestSettings();
        ServiceLocator.SetLocatorProvider(() => new TestLocator(settings, store));
        using var service = new DeviceService(settings, new TagCreator(store));
        // A configured device needs a DeviceConfiguration, which holds a WPF Color: the device
        // is put in the connected list as ConnectDevice leaves it.
        var list = (DeviceInformationList)typeof(DeviceService).GetField("_connectedDeviceInfoList", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null);
        // Both fields are static and shared by every DeviceService. The list is only touched under
        // this lock, and whatever is added must be cleared before the test ends or it stays for
        // later tests.
        var gate = (ReaderWriterLockSlim)typeof(DeviceService).GetField("_listReadWriteLockSlim", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null);
        // With FailingRegistrations = 1, the first RegisterAllTags throws TimeoutException and the
        // second returns, so a count of 2 shows the service tried again after the failure.
        var device = new DeviceStandIn { FailingRegistrations = 1 };
        gate.EnterWriteLock();
        list.Add(new DeviceInformation { Name = "Spot1", DeviceInstance = device, FirstConnect = true });
        gate.ExitWriteLock();

        Assert.True(SpinWait.SpinUntil(() => device.Registrations == 2, 5000));
        Assert.True(gate.TryEnterWriteLock(5000));
        list.Clear();
        gate.ExitWriteLock();
    }

    /// <summary>
    /// Hands out whatever frame the test last stored, and has no ROI configuration.
    /// </summary>
    private class Camera : IVideoHost
    {
        public ImageFrame Frame;
        public string Name => "Cam";
        public bool UsesLockedBuffers => true;
        public bool PubliclyVisible => true;
        public RoiConfiguration RoiConfiguration => null;
        public ImageFrame GetImageFrame() => Frame;
    }

    private class VideoObserver(List<(string, ImageFrame)> frames) : IVideoObserver
    {
        public void OnVideoUpdate(string serverName, ImageFrame imageFrame) => frames.Add((serverName, imageFrame));
    }

    /// <summary>
    /// Only OnNext is forwarded and errors and completion are dropped, so a broker failure shows up
    /// as the 5 s TryTake running out.
    /// </summary>
    private class Observer(Action<IScanStreamData> onNext) : IObserver<IScanStreamData>
    {
        public void OnNext(IScanStreamData value) => onNext(value);
        public void OnError(Exception error) { }
        public void OnCompleted() { }
    }
}

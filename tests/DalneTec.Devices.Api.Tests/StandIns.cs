/*
 * Supplies in-memory replacements for the program's settings, service locator, scan stream and
 * device, so the device API runs with no settings store, scanner or hardware. Tests wire the
 * settings into the locator, and code that resolves settings through ServiceLocator then gets
 * them. The stream and the device are driven by the broker and device services, which call their
 * methods in their own order. The device records how often tag registration was tried, so tests
 * can see the retries.
 */
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Licensing;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Api.WCA.Line;

namespace DalneTec.Devices.Api.Tests;

/// <summary>Settings kept in memory: no devices, the given scan brokers.</summary>
internal class TestSettings : SettingsBase
{
    /// <summary>
    /// Paths map to serialized values, and a path never written reads as null.
    /// </summary>
    private readonly Dictionary<string, string> _store = new();

    public TestSettings(params BrokerConfiguration[] brokers)
    {
        var xml = new XDocument();
        using (var writer = xml.CreateWriter())
        {
            // The Name of List<BrokerConfiguration> is "List`1", which EncodeLocalName escapes
            // into a valid XML root name. The empty string puts that root in no namespace.
            new DataContractSerializer(typeof(List<BrokerConfiguration>), XmlConvert.EncodeLocalName(typeof(List<BrokerConfiguration>).Name), string.Empty).WriteObject(writer, brokers.ToList());
        }
        // An empty brokers array still stores a serialized empty list under this path.
        _store["BrokerConfigurations"] = xml.ToString();
    }

    public override ProductCode ProductCode => ProductCode.SpotPro_1;
    protected override string Read(string path) => _store.GetValueOrDefault(path);
    protected override void Write(string path, string value) => _store[path] = value;
    protected override DeviceSettings DefaultDeviceSettings() => new DeviceSettings();
    protected override DataLogSettings DefaultLogSettings() => null;
    protected override IEnumerable<string> DefaultSupportedDevices() => [];
    protected override int DefaultNumberOfDevicesOnTrialMode() => 1;
    protected override DataManagementSettings DefaultDataManagementSettings() => null;
}

/// <summary>The service locator of the program, holding the given instances.</summary>
internal class TestLocator(params object[] services) : ServiceLocatorImplBase
{
    /// <summary>
    /// First throws InvalidOperationException when no instance fits. When several fit, the earliest
    /// constructor argument wins.
    /// </summary>
    protected override object DoGetInstance(Type serviceType, string key) => services.First(serviceType.IsInstanceOfType);
    protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => services.Where(serviceType.IsInstanceOfType);
}

/// <summary>
/// The scan stream the broker is given: on the pipe its command is the scan source byte, the
/// scanner answers one byte, then sends WCA N1 line records that are acknowledged with one byte.
/// </summary>
internal class N1StreamFactory : IScanStreamFactory
{
    /// <summary>
    /// ReadData takes exactly this many bytes from the pipe per record before decoding.
    /// </summary>
    public const int RecordSize = 2238;

    /// <summary>
    /// The broker configuration is ignored, and each call wraps the given pipe in a fresh N1Stream.
    /// </summary>
    public IScanStreamData Create(Stream pipeClient, BrokerConfiguration brokerConfiguration) => new N1Stream(pipeClient);

    private class N1Stream(Stream pipe) : IScanStreamData
    {
        public int LineNumber { get; set; }
        public int MMStartOfProduct { get; set; }
        public short[] LineData { get; set; }
        public bool IsWholeProductDetected { get; set; }

        public int WriteCommand(BrokerConfiguration brokerConfiguration)
        {
            pipe.WriteByte((byte)brokerConfiguration.ScanSource);
            return 1;
        }

        /// <summary>
        /// Returns the scanner's answer byte, or -1 once the pipe has closed.
        /// </summary>
        public int ReadCmdResp() => pipe.ReadByte();

        public int ReadData()
        {
            var record = new byte[RecordSize];
            // ReadExactly blocks until the whole record has arrived and throws
            // EndOfStreamException if the pipe closes midway, so a half-filled record is never
            // decoded.
            pipe.ReadExactly(record);
            var line = new N1LineData().GetDataFromBuffer(record, record.Length, 0);
            LineNumber = line.lineNumber;
            LineData = line.lineData;
            // Any nonzero product flag counts as a whole product.
            IsWholeProductDetected = line.n1IsAProduct != 0;
            return record.Length;
        }

        public int WriteData()
        {
            pipe.WriteByte(1);
            return 1;
        }
    }
}

/// <summary>
/// A device that connects at once and counts its tag registrations, the first
/// FailingRegistrations of which time out.
/// </summary>
internal class DeviceStandIn : Device
{
    public DeviceStandIn() => _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Disconnected;

    public int FailingRegistrations { get; set; }
    public int Registrations { get; private set; }
    public override IEnumerable<SupportedDevice> SupportedDevices => [];
    public override string TagIdPrefix => "Spot1";
    public override void Connect() => _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Connected;
    public override void Disconnect() => _connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Disconnected;
    public override DeviceLevel1Enumerations.DeviceCategory GetDeviceCategory() => DeviceLevel1Enumerations.DeviceCategory.Pyrometer;
    public override string GetDeviceType() => "Spot";
    public override string GetFirmwareVersion() => "1";
    public override Type GetCommsType() => typeof(TCPCommsSettings);
    public override void SetCommsSettings(CommsSettings commsSettings) { }
    public override string Tunnel(string password, string command) => "";
    public override void DeregisterAllTags() { }
    protected override IEnumerable<CommsSettings> Discovery() => [];
    protected override void UpdateConfigurationTags() { }
    protected override void UpdateTagsAfterReConnection() { }

    public override void RegisterAllTags()
    {
        // Registrations counts every call, failed ones included. With FailingRegistrations = 1,
        // call 1 makes it 1 and throws, and call 2 makes it 2 and returns; the default of 0 never
        // throws.
        if (++Registrations <= FailingRegistrations)
        {
            throw new TimeoutException("The device did not answer");
        }
    }
}

using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Xml;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Licensing;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.AssetMonitor;
using DalneTec.Common.Settings.ProcessControl;
using DalneTec.Common.Settings.ROIFunction;
using DalneTec.Common.Settings.SlagDetection;
using Microsoft.Win32;

namespace DalneTec.Common;

/// <summary>
/// Application settings. Each property is one XML document that the product's subclass stores
/// through Read and Write under the property's name; it is read on first use and kept. Setting a
/// property saves it and raises SettingChanged with the property's name.
/// </summary>
public abstract class SettingsBase
{
    private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
    private const string RegistryPath = @"Software\DalneTec\";
    protected string _solutionName;

    public event EventHandler<SettingChangedEventArgs> SettingChanged;

    public abstract ProductCode ProductCode { get; }

    protected abstract string Read(string path);

    protected abstract void Write(string path, string value);

    protected abstract DeviceSettings DefaultDeviceSettings();

    protected abstract DataLogSettings DefaultLogSettings();

    protected abstract IEnumerable<string> DefaultSupportedDevices();

    protected abstract int DefaultNumberOfDevicesOnTrialMode();

    protected abstract DataManagementSettings DefaultDataManagementSettings();

    public DisplaySettings DisplaySettings
    {
        get => Get(() => new DisplaySettings());
        set => Set(value);
    }

    public DeviceSettings DeviceSettings
    {
        get => Get(DefaultDeviceSettings, DeviceSettings.FromXml);
        set => Set(value, v => v.AsXml());
    }

    public DataManagementSettings DataManagementSettings
    {
        get => Get(DefaultDataManagementSettings);
        set => Set(value);
    }

    public TriggerConfiguration TriggerConfiguration
    {
        get => Get(() => new TriggerConfiguration());
        set => Set(value);
    }

    public DataLoggingSettings DataLoggingSettingsConfiguration
    {
        get => Get(() => new DataLoggingSettings());
        set => Set(value);
    }

    public IOManagerSettings IOManagerSettings
    {
        get => Get(() => new IOManagerSettings());
        set => Set(value);
    }

    public ProcessControlSettings ProcessControlSettings
    {
        get => Get(() => new ProcessControlSettings(), ProcessControlSettings.FromXml);
        set => Set(value, v => v.ToXml());
    }

    public ROIFunctionSettings ROIFunctionSettings
    {
        get => Get(() => new ROIFunctionSettings());
        set => Set(value);
    }

    public AssetManagerSettings AssetManagerSettings
    {
        get => Get(() => new AssetManagerSettings());
        set => Set(value);
    }

    public SlagUserDefinedConfiguration SlagUserDefinedConfiguration
    {
        get => Get(() => new SlagUserDefinedConfiguration());
        set => Set(value);
    }

    public ReportConfiguration ReportConfiguration
    {
        get => Get(() => new ReportConfiguration());
        set => Set(value);
    }

    public ApplicationSettings ApplicationSettings
    {
        get => Get(() => new ApplicationSettings());
        set => Set(value);
    }

    public CommunicationSettings CommunicationSettings
    {
        get => Get(() => new CommunicationSettings());
        set => Set(value);
    }

    public LogGroupConfiguration LogGroupConfiguration
    {
        get => Get(() => new LogGroupConfiguration());
        set => Set(value);
    }

    public VideoRecordingConfiguration VideoRecordingConfiguration
    {
        get => Get(() => new VideoRecordingConfiguration());
        set => Set(value);
    }

    public UserDataConfiguration UserDataConfiguration
    {
        get => Get(() => new UserDataConfiguration());
        set => Set(value);
    }

    public UserSettings UserSettings
    {
        get => Get(() => new UserSettings());
        set => Set(value);
    }

    public ViewSettings ViewSettings
    {
        get => Get(() => new ViewSettings());
        set => Set(value);
    }

    public NestedViewSettings NestedViewSettings
    {
        get => Get(() => new NestedViewSettings());
        set => Set(value);
    }

    public MediaStreamSettings MediaStreamSettings
    {
        get => Get(() => new MediaStreamSettings());
        set => Set(value);
    }

    public OpcUASettings OpcUASettings
    {
        get => Get(() => new OpcUASettings());
        set => Set(value);
    }

    public SpotActuatorSettings SpotActuatorSettings
    {
        get => Get(() => new SpotActuatorSettings());
        set => Set(value);
    }

    /// <summary>
    /// The emissivity table of the System 5 user interface, in its own text form.
    /// </summary>
    public string EmissivitySettings
    {
        get => Get(() => (string)null);
        set => Set(value);
    }

    public ClientInformation ClientInformation
    {
        get => Get(() => default(ClientInformation));
        set => Set(value);
    }

    /// <summary>
    /// The role of the user signed in now; not saved, but a change raises SettingChanged, which the
    /// main window and the views follow.
    /// </summary>
    public UserRole CurrentUser
    {
        get => _currentUser;
        set
        {
            _currentUser = value;
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(nameof(CurrentUser)));
        }
    }

    private UserRole _currentUser;

    public List<BrokerConfiguration> GetBrokerConfigurations()
    {
        return Get(() => new List<BrokerConfiguration>(), name: "BrokerConfigurations");
    }

    public string SQLiteDatabaseName => _solutionName + ".db";

    public string SQLServerDatabaseName => _solutionName;

    /// <summary>
    /// The SQLite tables of logged tags, recordings and stored settings.
    /// </summary>
    public IEnumerable<string> CreateTableCommands =>
    [
        "create table if not exists DataTag (DataTagId integer primary key autoincrement, DateTime integer, DeviceName text, TagName text, IsTriggered integer, Label text, Value real, TriggerInformation text, DataContext integer)",
        "create table if not exists Recording (RecordingId integer primary key autoincrement, " + InsertColumns + ")",
        "create table if not exists Settings (SettingId integer primary key autoincrement, SettingName text, Settings text)"
    ];

    public string RecordingColumns => "RecordingId," + InsertColumns;

    public string InsertColumns => "DateTime,Path,DeviceName,IsTriggered,PreviewImage,MinTemp,MaxTemp,Duration,FrameRate,CameraType,Label";

    public string InsertValues => "@dateTime,@path,@deviceName,@isTriggered,@previewImage,@minTemp,@maxTemp,@duration,@frameRate,@cameraType,@label";

    public string SettingColumns => "SettingId," + InsertSettingColumns;

    public string InsertSettingColumns => "SettingName,Settings";

    public string InsertSettingValues => "@settingName,@settings";

    public LicenseSettings LicenseSettings
    {
        get => Get(() => new LicenseSettings());
        set => Set(value);
    }

    /// <summary>
    /// The machine key pair is kept by the operating system under the product's name and made on
    /// first use; the licence server's public key is the stored "PublicServerKey" blob, if any.
    /// Both are null where there is no Windows key store.
    /// </summary>
    public MachineSettings MachineSettings
    {
        get
        {
            if (!OperatingSystem.IsWindows())
            {
                return new MachineSettings(null, null);
            }
            var keyName = "DalneTec" + ProductCode;
            var machineKey = CngKey.Exists(keyName, CngProvider.MicrosoftSoftwareKeyStorageProvider, CngKeyOpenOptions.MachineKey)
                ? CngKey.Open(keyName, CngProvider.MicrosoftSoftwareKeyStorageProvider, CngKeyOpenOptions.MachineKey)
                : CngKey.Create(CngAlgorithm.ECDiffieHellmanP256, keyName,
                    new CngKeyCreationParameters { KeyCreationOptions = CngKeyCreationOptions.MachineKey, ExportPolicy = CngExportPolicies.AllowPlaintextExport });
            var serverKey = Read("PublicServerKey");
            return new MachineSettings(machineKey,
                serverKey == null ? null : CngKey.Import(Convert.FromBase64String(serverKey.Trim()), CngKeyBlobFormat.EccPublicBlob));
        }
    }

    /// <summary>
    /// The number of devices allowed when no valid licence says otherwise.
    /// </summary>
    public int NumberOfDevices => DefaultNumberOfDevicesOnTrialMode();

    /// <summary>
    /// English, and each culture whose translated resources are installed beside the program:
    /// culture name and native name.
    /// </summary>
    public IEnumerable<Tuple<string, string>> SupportedLanguages =>
        new[] { CultureInfo.GetCultureInfo("en-GB") }
            .Concat(CultureInfo.GetCultures(CultureTypes.AllCultures).Where(x => x.Name.Length > 0
                && File.Exists(Path.Combine(AppContext.BaseDirectory, x.Name, "DalneTec.UI.Wpf.resources.dll"))))
            .Select(x => Tuple.Create(x.Name, x.NativeName));

    public IEnumerable<string> SupportedDevices => DefaultSupportedDevices();

    /// <summary>
    /// The folder that device plug-ins keep their own files in.
    /// </summary>
    public string SettingsFolder => Path.Combine(Constant.Constants.SolutionRootPath, _solutionName);

    /// <summary>
    /// Takes the database settings kept in the registry (by WriteDatabaseSettingsToRegistry)
    /// over the stored ones.
    /// </summary>
    protected void LoadRegistrySettings()
    {
        if (!OperatingSystem.IsWindows())
        {
            return;
        }
        using var key = Registry.CurrentUser.OpenSubKey(RegistryPath + _solutionName);
        if (key?.GetValue(nameof(DataManagementSettings)) is string text)
        {
            lock (_values)
            {
                _values[nameof(DataManagementSettings)] = FromXml<DataManagementSettings>(XElement.Parse(text));
            }
        }
    }

    /// <summary>
    /// Keeps the database settings in the registry, for other programs on the machine.
    /// </summary>
    public void WriteDatabaseSettingsToRegistry()
    {
        if (!OperatingSystem.IsWindows())
        {
            return;
        }
        using var key = Registry.CurrentUser.CreateSubKey(RegistryPath + _solutionName);
        key.SetValue(nameof(DataManagementSettings), ToXml(DataManagementSettings).ToString());
    }

    /// <summary>
    /// Puts the display settings back to their defaults.
    /// </summary>
    public void ResetDisplaySettings()
    {
        DisplaySettings = new DisplaySettings();
    }

    /// <summary>
    /// Saves every setting read so far, as its property's setter does, so changes made inside a
    /// setting object are kept too.
    /// </summary>
    public void SaveNewSettingsConfiguration()
    {
        string[] names;
        lock (_values)
        {
            names = _values.Keys.ToArray();
        }
        foreach (var property in GetType().GetProperties().Where(p => p.CanWrite && names.Contains(p.Name)))
        {
            property.SetValue(this, property.GetValue(this));
        }
    }

    /// <summary>
    /// Returns the stored value of the calling property, or the default when nothing is stored or
    /// the stored text does not parse.
    /// </summary>
    protected T Get<T>(Func<T> defaultValue, Func<XElement, T> fromXml = null, [CallerMemberName] string name = null)
    {
        lock (_values)
        {
            if (_values.TryGetValue(name, out var cached))
            {
                return (T)cached;
            }
            T value = default;
            var text = Read(name);
            if (text != null)
            {
                try
                {
                    var element = XElement.Parse(text);
                    value = fromXml != null ? fromXml(element) : FromXml<T>(element);
                }
                catch (Exception ex) when (ex is SerializationException || ex is System.Xml.XmlException || ex is FormatException)
                {
                    ErrorLogService.Warn(GetType(), $"{name} could not be read: {ex.Message}", nameof(Get));
                }
            }
            value ??= defaultValue();
            _values[name] = value;
            return value;
        }
    }

    /// <summary>
    /// Stores the value under the calling property's name and raises SettingChanged.
    /// </summary>
    protected void Set<T>(T value, Func<T, XElement> toXml = null, [CallerMemberName] string name = null)
    {
        lock (_values)
        {
            _values[name] = value;
            Write(name, (toXml != null ? toXml(value) : ToXml(value)).ToString());
        }
        SettingChanged?.Invoke(this, new SettingChangedEventArgs(name));
    }

    /// <summary>
    /// The value as XML, its root named after its type unless a name is given.
    /// </summary>
    internal static XElement ToXml<T>(T value, string name = null)
    {
        var document = new XDocument();
        using (var writer = document.CreateWriter())
        {
            Serializer<T>(name).WriteObject(writer, value);
        }
        return document.Root;
    }

    internal static T FromXml<T>(XElement element, string name = null)
    {
        return (T)Serializer<T>(name).ReadObject(element.CreateReader());
    }

    private static DataContractSerializer Serializer<T>(string name)
    {
        var serializer = new DataContractSerializer(typeof(T), name ?? XmlConvert.EncodeLocalName(typeof(T).Name), string.Empty);
        serializer.SetSerializationSurrogateProvider(new TextSurrogates());
        return serializer;
    }

    /// <summary>
    /// Stores a TagId or an IPAddress as its text.
    /// </summary>
    private class TextSurrogates : ISerializationSurrogateProvider
    {
        public Type GetSurrogateType(Type type) => type == typeof(TagId) || type == typeof(IPAddress) ? typeof(Text) : type;

        public object GetObjectToSerialize(object obj, Type targetType) => obj is TagId || obj is IPAddress ? new Text { Value = obj.ToString() } : obj;

        public object GetDeserializedObject(object obj, Type targetType)
        {
            if (obj is Text text)
            {
                return targetType == typeof(TagId) ? TagId.TagIdFromString(text.Value) : IPAddress.Parse(text.Value);
            }
            return obj;
        }
    }

    [DataContract(Namespace = "")]
    private class Text
    {
        [DataMember]
        public string Value { get; set; }
    }
}

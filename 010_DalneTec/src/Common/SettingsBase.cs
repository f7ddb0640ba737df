using System.Net;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using System.Runtime.Serialization;
using DalneTec.Common.Licensing;
using DalneTec.Common.Settings;

namespace DalneTec.Common;

/// <summary>
/// Application settings. Each property is one XML document that the product's subclass stores
/// through Read and Write under the property's name; it is read on first use and kept. Setting a
/// property saves it and raises SettingChanged with the property's name.
/// </summary>
public abstract class SettingsBase
{
    private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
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

    public IEnumerable<string> SupportedDevices => DefaultSupportedDevices();

    /// <summary>
    /// The folder that device plug-ins keep their own files in.
    /// </summary>
    public string SettingsFolder => Path.Combine(Constant.Constants.SolutionRootPath, _solutionName);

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

    internal static XElement ToXml<T>(T value)
    {
        var document = new XDocument();
        using (var writer = document.CreateWriter())
        {
            Serializer<T>().WriteObject(writer, value);
        }
        return document.Root;
    }

    internal static T FromXml<T>(XElement element)
    {
        return (T)Serializer<T>().ReadObject(element.CreateReader());
    }

    private static DataContractSerializer Serializer<T>()
    {
        var serializer = new DataContractSerializer(typeof(T), typeof(T).Name, string.Empty);
        serializer.SetSerializationSurrogateProvider(new TextSurrogates());
        return serializer;
    }

    /// <summary>
    /// Stores a TagId or an IPAddress as its text.
    /// </summary>
    private class TextSurrogates : ISerializationSurrogateProvider
    {
        public Type GetSurrogateType(Type type) => type == typeof(TagId) || type == typeof(IPAddress) ? typeof(string) : type;

        public object GetObjectToSerialize(object obj, Type targetType) => obj is TagId || obj is IPAddress ? obj.ToString() : obj;

        public object GetDeserializedObject(object obj, Type targetType)
        {
            if (obj is string text && targetType == typeof(TagId))
            {
                return TagId.TagIdFromString(text);
            }
            return obj is string address && targetType == typeof(IPAddress) ? IPAddress.Parse(address) : obj;
        }
    }
}

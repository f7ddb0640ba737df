using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Tags;

namespace DalneTec.Devices.Api.Level1;

/// <summary>
/// Base of every device plug-in. A plug-in exports its device with [Export(typeof(Device))] and
/// [DeviceMetaData]; DevicePluginsHost creates it and DeviceService connects it, gives it its
/// settings and tag creator, and registers its tags.
/// </summary>
public abstract class Device
{
    /// <summary>
    /// Time between two attempts of the connection polling.
    /// </summary>
    private const int ConnectionPollingIntervalMs = 5000;

    private Timer _connectionPollingTimer;

    protected DeviceLevel1Enumerations.ConnectionStatus _connectionStatus;
    protected TCPCommsSettings _tcpCommsSettings;

    public abstract IEnumerable<SupportedDevice> SupportedDevices { get; }

    /// <summary>
    /// Device name part of the ids of the tags this device publishes.
    /// </summary>
    public abstract string TagIdPrefix { get; }

    public DeviceConfiguration DeviceConfiguration { get; set; }

    public TagCreator TagCreator { get; set; }

    /// <summary>
    /// Folder where the device keeps its own settings files.
    /// </summary>
    public string SettingsPath { get; set; }

    public virtual bool IsConnected => _connectionStatus == DeviceLevel1Enumerations.ConnectionStatus.Connected;

    public DeviceLevel1Enumerations.ConnectionStatus GetConnectionStatus() => _connectionStatus;

    public abstract void Connect();

    public abstract void Disconnect();

    public abstract DeviceLevel1Enumerations.DeviceCategory GetDeviceCategory();

    public abstract string GetDeviceType();

    public virtual string GetDeviceSubType() => GetDeviceType();

    public abstract string GetFirmwareVersion();

    public virtual string GetSDKVersion() => GetType().Assembly.GetName().Version?.ToString();

    /// <summary>
    /// The type of CommsSettings this device connects with.
    /// </summary>
    public abstract Type GetCommsType();

    public abstract void SetCommsSettings(CommsSettings commsSettings);

    /// <summary>
    /// Virtual devices build their own comms settings from the configuration; null lets the caller
    /// fall back to TCP settings.
    /// </summary>
    public virtual CommsSettings CreateCommsSettings(DeviceConfiguration deviceConfiguration) => null;

    /// <summary>
    /// Sends a device specific command straight to the device.
    /// </summary>
    public abstract string Tunnel(string password, string command);

    /// <summary>
    /// Minimum and maximum measurable temperature; a device without one gives zeros.
    /// </summary>
    public virtual double[] GetTemperatureRange() => new double[2];

    public virtual void LoadConfiguration(string filePath) { }

    public virtual void SaveConfiguration(string filePath) { }

    public abstract void RegisterAllTags();

    public abstract void DeregisterAllTags();

    /// <summary>
    /// Every device receives each command; the tag id's device name says whom it is for.
    /// </summary>
    public virtual void SetCommand(TagId tagId, object command) { }

    public virtual void StartConnectionProcess() => Connect();

    public virtual void StartDisconnectionProcess() => Disconnect();

    /// <summary>
    /// Searches the network for devices of this kind.
    /// </summary>
    protected abstract IEnumerable<CommsSettings> Discovery();

    /// <summary>
    /// Runs Discovery and hands its result to devicesFound, unless it takes longer than timeoutMs.
    /// </summary>
    public async Task BeginSearchDevices(Action<IEnumerable<CommsSettings>> devicesFound, int timeoutMs)
    {
        var search = Task.Run(Discovery);
        if (await Task.WhenAny(search, Task.Delay(timeoutMs)) != search)
        {
            ErrorLogService.Warn(GetType(), "Device search timed out", "BeginSearchDevices");
            return;
        }

        try
        {
            devicesFound(await search);
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Device search failed", ex, "BeginSearchDevices");
        }
    }

    protected abstract void UpdateConfigurationTags();

    protected abstract void UpdateTagsAfterReConnection();

    /// <summary>
    /// Publishes the connection tags of a device that is no longer connected.
    /// </summary>
    public virtual void UpdateTagsAfterDisconnection()
    {
        if (TagCreator != null && !string.IsNullOrWhiteSpace(TagIdPrefix))
        {
            TagCreator.UpdateTag(new TagId(TagIdPrefix, "IsConnected"), false);
            TagCreator.UpdateTag(new TagId(TagIdPrefix, "ConnectionStatus"), "Disconnected");
        }
    }

    /// <summary>
    /// Retries StartConnectionProcess after the polling interval; a failed attempt starts the
    /// polling again.
    /// </summary>
    protected void StartConnectionPolling()
    {
        var timer = new Timer(_ =>
        {
            StopConnectionPolling();
            StartConnectionProcess();
        });
        Interlocked.Exchange(ref _connectionPollingTimer, timer)?.Dispose();
        timer.Change(ConnectionPollingIntervalMs, Timeout.Infinite);
    }

    protected void StopConnectionPolling()
    {
        Interlocked.Exchange(ref _connectionPollingTimer, null)?.Dispose();
    }
}

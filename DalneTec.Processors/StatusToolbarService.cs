using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using DalneTec.Common;
using DalneTec.Common.DeviceInformation;
using DalneTec.Common.Enumerations;
using DalneTec.Common.OPC;
using DalneTec.Common.Settings;
using DalneTec.Common.Timer;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.IO;
using DalneTec.Devices.IOModules;
using DalneTec.Processors.Logging;
using DalneTec.Processors.Recording;
using DalneTec.Tags;
using CommonServiceLocator;
using SettingChangedEventArgs = DalneTec.Common.SettingChangedEventArgs;
using NLog.Common;

namespace DalneTec.Processors;

/// <summary>
/// Service representing status toolbar.
/// </summary>
public class StatusToolbarService : ISlowObserver<Tag>, IDisposable
{
    private readonly TagStore _tagStore;
    private readonly DeviceService _deviceService;
    private readonly SettingsBase _settings;
    private DeviceSettings _deviceSettings;
    private readonly VideoRecordingService _videoRecordingService;
    private IDisposable _unsubscriber;
    private readonly DataLogService _dataLogService;
    private readonly EventViewerService _eventViewerService;
    private readonly IOServer _ioServer;
    private bool _isLiveRecording;
    private bool _isTapRecording;
    private readonly IOpcUAServer _iOpcUAServer;
    private TagCreator _tagCreator;
    private const int CURRENTDATETIME_UPDATE_INTERVAL_MS = 1000;
    private const int DRIVE_SPACE_UPDATE_INTERVAL_MS = 60000;
    private const double REFRESH_LIMITER_SECONDS = 0.2;
    private const int BYTES_PER_KB = 1024;
    private const int TRIAL_EXPIRY_WARNING_DAYS = 7;
    private System.Timers.Timer _dataManagementDriveSpaceTimer;
    private readonly Stopwatch _refreshLimiter = Stopwatch.StartNew();
    /// <summary>
    /// The 0.2 s window is converted to Stopwatch ticks so OnNext can compare raw ElapsedTicks. At
    /// a frequency of 10,000,000 ticks per second, the limit is 2,000,000 ticks.
    /// </summary>
    private readonly long _refreshLimiterTickLimit = (long)(REFRESH_LIMITER_SECONDS * Stopwatch.Frequency);
    private readonly TagId _currentDateTimeTagId = TagId.TagIdFromString("Application", "CurrentDateTime");
    /// <summary>
    /// This holds the recording path last applied. UpdateAvailableDiskSpace compares the settings
    /// against it to detect a change.
    /// </summary>
    private string _recordingPath;
    private IDisposable _globalTimerEntry;
    private readonly object _spaceUpdateLock = new object();
    private bool _disposed;
    private readonly object _disposeLock = new object();

    /// <summary>
    /// Event raised when device connection configuration is changed.
    /// </summary>
    public event Action<List<DeviceInformation>> ConnectionConfigurationChanged;

    /// <summary>
    /// Event raised when logging status is changed.
    /// </summary>
    public event Action<bool> LoggingStatusChanged;

    /// <summary>
    /// Event raised when recording status is changed.
    /// </summary>
    public event Action<bool> RecordingStatusChanged;

    /// <summary>
    /// Event raised when IO status is changed.
    /// </summary>
    public event Action<List<IIOModule>> IOStatusChanged;

    /// <summary>
    /// Event raised when Modbus status is changed.
    /// </summary>
    public event Action<bool, string> ModbusStatusChanged;

    /// <summary>
    /// Event raised when OPC UA Server status is changed.
    /// </summary>
    public event Action<bool> OpcUAStatusChanged;

    /// <summary>
    /// Event raised when error count is changed.
    /// </summary>
    public event Action<long> ErrorCountChanged;
    /// <summary>
    /// Event raised when drive name and size are changed
    /// </summary>
    public event Action<string, string, string, double> SettingsChanged;

    /// <summary>
    /// Event raised when network drive is changed
    /// </summary>
    public event Action<bool> SettingsChangedToNetworkDrive;

    /// <summary>
    /// Event raised when network drive status get changed
    /// </summary>
    public event Action<string> NetworkDriveStatusChanged;

    /// <summary>
    /// Event raised when data log file error occures
    /// </summary>
    public event Action<string> FileErrorOccurred;

    /// <summary>
    /// Event raised when trigger screenshot event occurs.
    /// </summary>
    public event Action<string> TriggerScreenshotEvent;

    /// <summary>
    /// Initializes a new instance of the <see cref="StatusToolbarService"/> class.
    /// </summary>
    /// <param name="settings">Settings service.</param>
    /// <param name="deviceService">The device service.</param>
    /// <param name="tagStore">The tag store service.</param>
    /// <param name="dataLogService">The data log service.</param>
    /// <param name="videoRecordingService">The video recording service.</param>
    /// <param name="ioServer">The IO server.</param>
    /// <param name="iOpcUAServer">The OPC UA server service. </param>
    public StatusToolbarService(SettingsBase settings, DeviceService deviceService, TagStore tagStore, DataLogService dataLogService, VideoRecordingService videoRecordingService, IOServer ioServer, DalneTec.Common.OPC.IOpcUAServer iOpcUAServer)
    {
        _tagStore = tagStore;
        _deviceService = deviceService;
        _settings = settings;
        _dataLogService = dataLogService;
        _videoRecordingService = videoRecordingService;
        _ioServer = ioServer;
        _iOpcUAServer = iOpcUAServer;
        _eventViewerService = ServiceLocator.Current.GetInstance<EventViewerService>();
        _recordingPath = _settings.DataManagementSettings.RecordingPath;
        Initialize();
    }

    /// <summary>
    /// Status events raised during construction reach no handler, because no one can subscribe
    /// before the constructor returns. Initial state is only available through the properties.
    /// </summary>
    private void Initialize()
    {
        _deviceSettings = _settings.DeviceSettings;
        GetDevices();
        _deviceSettings.DeviceConfigurationChanged += DeviceSettings_ConnectionStatusChanged;

        GetLoggingStatus();
        if (_dataLogService is not null)
        {
            GetLogProcess(_dataLogService.LogProcesses);
            _dataLogService.LogProcessChanged += DatalogService_LogProcessChanged;
        }
        // Disk space is read before the first recording status check so IsNetworkDrive is already
        // set when GetRecordingStatus tests it.
        UpdateAvailableDiskSpace(isOnLoad: true);
        GetRecordingStatus(isUpdateRequired: false);

        if (_videoRecordingService is not null)
        {
            GetRecordingProcess(_videoRecordingService.RecordingProcesses);
            _videoRecordingService.LiveRecordingStatusChanged += RecordingService_LiveRecordingStatusChanged;
            _videoRecordingService.TapRecordingStatusChanged += RecordingService_TapRecordingStatusChanged;
            _videoRecordingService.RecordingProcessChanged += RecordingService_RecordingProcessChanged;
        }

        GetIOStatus();
        GetModbusStatus();
        GetOPCStatus();
        // AddTags must run before the global timer is registered, since GlobalTimerElapsed uses
        // _tagCreator and would fail if it were still null.
        AddTags();

        // Register this service as a global timer subscriber
        _globalTimerEntry?.Dispose();
        _globalTimerEntry = DalneTec.Common.Timer.GlobalEventTimer.Instance.RegisterInterval(
            CURRENTDATETIME_UPDATE_INTERVAL_MS, GlobalTimerElapsed);
        if (_ioServer is not null)
        {
            _ioServer.ModuleManagerChanged += IOService_ModuleManagerChanged;
            _ioServer.ModbusStatusChanged += IOService_ModbusStatusChanged;
        }
        if (_iOpcUAServer is not null)
        {
            _iOpcUAServer.OpcUAStatusChanged += OpcUAServer_OpcUAStatusChanged;
        }

        if (_eventViewerService is not null)
        {
            _eventViewerService.OnEventLogged += EventViewerService_Eventlog;
            _eventViewerService.OnEventClearLogs += EventViewerService_EventClearLogs;
        }

        _settings.SettingChanged += Settings_SettingChanged;
        // System.Timers.Timer repeats by default, so disk space is re-read every 60 s on a
        // thread-pool thread.
        _dataManagementDriveSpaceTimer = new(DRIVE_SPACE_UPDATE_INTERVAL_MS);
        _dataManagementDriveSpaceTimer.Elapsed += DataManagementDriveSpaceTimer_Elapsed;
        _dataManagementDriveSpaceTimer.Start();
    }

    /// <summary>
    /// Gets or sets a value indicating whether it is logging.
    /// </summary>
    public bool IsLogging { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether it is recording.
    /// </summary>
    public bool IsRecording { get; set; }

    /// <summary>
    /// Gets or sets the devices.
    /// </summary>
    public List<DeviceInformation> Devices { get; set; }

    /// <summary>
    /// Gets or sets the Modules.
    /// </summary>
    public List<IIOModule> Modules { get; set; }
    /// <summary>
    /// Gets or set the error count
    /// </summary>
    public long ErrorCount { get; set; }

    /// <summary>
    /// Gets or sets the drive name.
    /// </summary>
    public string DriveName { get; set; }

    /// <summary>
    /// Gets or sets the total drive size.
    /// </summary>
    public string TotalSize { get; set; }

    /// <summary>
    /// Gets or sets the available drive size.
    /// </summary>
    public string AvailableDiskSpace { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether it is Modbus connected.
    /// </summary>
    public bool IsModbusConnected { get; set; }

    /// <summary>
    /// Gets or sets the Modbus operation.
    /// </summary>
    public string ModbusOperation { get; set; }

    /// <summary>
    /// Gets or sets the percentage of disk space used
    /// </summary>
    public double TotalPercentageOfDiskUsed { get; set; }

    /// <summary>
    /// Gets or sets a value indicating network drives
    /// </summary>
    public bool IsNetworkDrive { get; set; }
    /// <summary>
    /// Method to invoke <see cref="ConnectionConfigurationChanged"/> event.
    /// </summary>
    /// <param name="devices">Raise the event with updated device list.</param>
    private void OnConnectionConfigurationChanged(List<DeviceInformation> devices)
    {
        ConnectionConfigurationChanged?.Invoke(devices);
    }

    private void DataManagementDriveSpaceTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
        // Failures are logged here so one bad read does not affect later ticks.
        try
        {
            UpdateDiskSpaceInformation();
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Error updating disk space information", ex, nameof(DataManagementDriveSpaceTimer_Elapsed));
        }
    }
    /// <summary>
    /// Method to invoke <see cref="LoggingStatusChanged"/> event.
    /// </summary>
    /// <param name="isLogging">Raise the event with updated logging status.</param>
    private void OnLoggingStatusChanged(bool isLogging)
    {
        LoggingStatusChanged?.Invoke(isLogging);
    }

    private void OnSettingsChanged(string driveName, string totalSize, string availableDiskSpace, double totalPercentageOfDiskUsed)
    {
        SettingsChanged?.Invoke(driveName, totalSize, availableDiskSpace, totalPercentageOfDiskUsed);
    }

    private void OnSettingChangedToNetworkDrive(bool isNetworkDrive)
    {
        SettingsChangedToNetworkDrive?.Invoke(isNetworkDrive);
    }

    private void OnNetworkDriveStatusChanged(string errorMessage)
    {
        NetworkDriveStatusChanged?.Invoke(errorMessage);
    }

    /// <summary>
    /// Method to invoke <see cref="RecordingStatusChanged"/> event.
    /// </summary>
    /// <param name="isRecording">Raise the event with updated recording status.</param>
    private void OnRecordingStatusChanged(bool isRecording)
    {
        RecordingStatusChanged?.Invoke(isRecording);
    }
    private void OnFileErrorOccurred(string message)
    {
        FileErrorOccurred?.Invoke(message);
    }

    private void OnTriggerScreenshotEvent(string fileName)
    {
        TriggerScreenshotEvent?.Invoke(fileName);
    }

    /// <summary>
    /// Method to invoke <see cref="IOStatusChanged"/> event.
    /// </summary>
    /// <param name="modules">Raise the event with updated IO modules.</param>
    private void OnIOStatusChanged(List<IIOModule> modules)
    {
        IOStatusChanged?.Invoke(modules);
    }

    /// <summary>
    /// Method to invoke <see cref="ModbusStatusChanged"/> event.
    /// </summary>
    /// <param name="isModbusConnected">Raise the event with updated modbus status.</param>
    /// <param name="modbusOperation">The modbus operation.</param>
    private void OnModbusStatusChanged(bool isModbusConnected, string modbusOperation)
    {
        ModbusStatusChanged?.Invoke(isModbusConnected, modbusOperation);
    }

    /// <summary>
    /// Gets the logging status.
    /// </summary>
    private void GetLoggingStatus()
    {
        // Paused processes do not count as logging. If there is no data log service, the status is
        // false.
        IsLogging = _dataLogService?.LogProcesses.Any(x => x.IsLogging && !x.IsPaused) ?? false;
        OnLoggingStatusChanged(IsLogging);
    }

    /// <summary>
    /// Update the recording property.
    /// </summary>
    private void UpdateRecordingStatus(VideoRecordingProcessBase videoRecordingProcessBase, RecordingProcessChangeType recordingProcessChangeType = RecordingProcessChangeType.Add)
    {
        // A refresh of the drive figures is requested only for a known process that has no
        // FileSaveLocation of its own. If the sender is not a VideoRecordingProcessBase, the value
        // is null and no refresh is requested.
        bool isUpdateRequired = videoRecordingProcessBase is not null && string.IsNullOrEmpty(videoRecordingProcessBase.VideoRecordingSettings.FileSaveLocation);
        GetRecordingStatus(isUpdateRequired, recordingProcessChangeType);
    }
    /// <summary>
    /// Gets the recording status.
    /// </summary>
    private void GetRecordingStatus(bool isUpdateRequired, RecordingProcessChangeType recordingProcessChangeType = RecordingProcessChangeType.Add)
    {
        // Recording counts as active when any process is recording and not paused, or when live or
        // tap recording is on.
        IsRecording = (_videoRecordingService?.RecordingProcesses.Any(x => x.IsRecording && !x.IsPaused) ?? false) || _isLiveRecording || _isTapRecording;
        OnRecordingStatusChanged(IsRecording);
        // Disk figures are refreshed only after recording has stopped, never for a removed
        // process, and never for a network drive.
        if (!IsRecording && recordingProcessChangeType != RecordingProcessChangeType.Remove && isUpdateRequired && !IsNetworkDrive)
        {
            UpdateDiskSpaceInformation();
        }
    }

    private void GetIOStatus()
    {
        if (_ioServer is not null)
        {
            // A new list is handed to subscribers, so they do not hold the module manager's own
            // collection.
            Modules = _ioServer.ModuleManager.Modules.ToList();
            OnIOStatusChanged(Modules);
        }
    }

    private void GetModbusStatus()
    {
        // Without a Modbus instance, no event is raised, and IsModbusConnected and ModbusOperation
        // keep their previous values.
        if (_ioServer is not null && _ioServer.Modbus is not null)
        {
            IsModbusConnected = _ioServer.Modbus.IsConnected;
            ModbusOperation = _ioServer.Modbus.Operation.ToString();
            OnModbusStatusChanged(IsModbusConnected, ModbusOperation);
        }
    }

    private void GetOPCStatus()
    {
        if (_iOpcUAServer is not null)
        {
            OpcUAStatusChanged?.Invoke(_iOpcUAServer.IsRunning);
        }
    }

    /// <summary>
    /// Gets the list of logging processes.
    /// </summary>
    /// <param name="listLogProcess">The list of logging processes.</param>
    private void GetLogProcess(IEnumerable<LogProcessBase> listLogProcess)
    {
        foreach (LogProcessBase logProcess in listLogProcess)
        {
            logProcess.StatusChanged += LogProcess_StatusChanged;
            logProcess.FileErrorOccurred += LogProcess_FileErrorOccurred;
        }
    }
    /// <summary>
    /// Gets the list of recording processes.
    /// </summary>
    /// <param name="listRecordingProcess">The list of recording processes.</param>
    private void GetRecordingProcess(IEnumerable<VideoRecordingProcessBase> listRecordingProcess)
    {
        foreach (VideoRecordingProcessBase recordingProcess in listRecordingProcess)
        {
            recordingProcess.StatusChanged += RecordingProcess_StatusChanged;
            recordingProcess.FileErrorOccurred += RecordingProcess_FileErrorOccurred;
            // The screenshot subscription depends on the recording format at the moment of
            // subscribing. A format change later does not add or remove it.
            if (recordingProcess.VideoRecordingSettings.RecordingFormat == RecordingFormat.CaptureFullScreen)
            {
                recordingProcess.TriggerScreenshotEvent += RecordingProcess_TriggerScreenshotEvent;
            }
        }
    }
    private void LogProcess_FileErrorOccurred(object sender,string e)
    {
        OnFileErrorOccurred(e);
    }
    private void RecordingProcess_FileErrorOccurred(object sender, string e)
    {
        OnFileErrorOccurred(e);
    }

    private void RecordingProcess_TriggerScreenshotEvent(object sender, string e)
    {
        OnTriggerScreenshotEvent(e);
    }

    private void OnErrorCountChanged(long errorCount)
    {
        ErrorCountChanged?.Invoke(errorCount);
    }

    /// <summary>
    /// Starts to subscribe the TagStore.
    /// </summary>
    public void Start()
    {
        // The TagStore subscription is kept so Dispose can end it. If Start is never called, it
        // stays null.
        _unsubscriber = _tagStore.Subscribe(this);
    }

    private void GetDevices()
    {
        Devices = _deviceService.GetDevicesInformation();
        OnConnectionConfigurationChanged(Devices);
    }

    private void UpdateAvailableDiskSpace(bool isOnLoad = false)
    {
        lock (_spaceUpdateLock)
        {
            // Outside the initial load, this acts only when the configured recording path differs
            // from the last one applied. Other DataManagementSettings changes leave the disk
            // figures as they are.
            if (isOnLoad || _recordingPath != _settings.DataManagementSettings.RecordingPath)
            {
                _recordingPath = _settings.DataManagementSettings.RecordingPath;

                // A network path sets the flag and stops here. Size, free space and percentage
                // keep their previous values, and later timer ticks skip the drive query.
                if (Helper.IsNetworkDrive(_recordingPath))
                {
                    IsNetworkDrive = true;
                    OnSettingChangedToNetworkDrive(IsNetworkDrive);
                    return;
                }

                IsNetworkDrive = false;
                // The nested lock in UpdateDiskSpaceInformation is taken again on the same thread.
                // C# locks are reentrant, so this does not block.
                UpdateDiskSpaceInformation();
            }
        }
    }

    private void UpdateDiskSpaceInformation()
    {
        // The drive-space timer calls this on a thread-pool thread, and settings and recording
        // events call it from their own threads. The lock keeps the path, the flag and the four
        // published values consistent.
        lock (_spaceUpdateLock)
        {
            if (IsNetworkDrive)
                return;

            try
            {
                string driveName = Helper.GetDriveName(_recordingPath);
                // An empty drive name or a missing root is reported through
                // NetworkDriveStatusChanged with the path itself, or "Unknown path" when the path
                // is null. No sizes are updated in that case.
                if (string.IsNullOrWhiteSpace(driveName) || !Directory.Exists(driveName))
                {
                    OnNetworkDriveStatusChanged(_recordingPath ?? "Unknown path");
                    return;
                }

                DriveInfo drive = new DriveInfo(driveName);
                // A drive can exist but not be ready, for example removable media with nothing
                // inserted. Reading its sizes would throw, so that is reported instead.
                if (!drive.IsReady)
                {
                    OnNetworkDriveStatusChanged($"Drive {driveName} is not ready");
                    return;
                }

                TotalSize = FormatByteSize(drive.TotalSize);
                AvailableDiskSpace = FormatByteSize(drive.AvailableFreeSpace);
                DriveName = drive.Name;
                // The percentage must be computed before the event below so subscribers receive
                // the new value, not the previous one.
                this.GetTotalPercentageOfDiskUsed(drive.TotalSize, drive.AvailableFreeSpace);
                OnSettingsChanged(DriveName, TotalSize, AvailableDiskSpace, TotalPercentageOfDiskUsed);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), $"Error accessing drive for path: {_recordingPath}", ex, nameof(UpdateDiskSpaceInformation));
                OnNetworkDriveStatusChanged($"Error accessing drive: {ex.Message}");
            }
        }
    }

    private void GetTotalPercentageOfDiskUsed(long totalSize, long availableSize)
    {
        // A zero or negative total would make the division below produce NaN or infinity, so the
        // result is pinned to 0.
        if (totalSize <= 0)
        {
            TotalPercentageOfDiskUsed = 0;
            return;
        }

        long usedSize = totalSize - availableSize;
        // The multiplication is done in long before the division. It overflows only when used
        // space exceeds about 92 PB. For example, a 500 GB total with 125 GB free gives 375 used
        // and a result of 75.
        TotalPercentageOfDiskUsed = Math.Round((100L * usedSize) / (double)totalSize, 2);
    }

    private static string FormatByteSize(double bytesValue)
    {
        string[] suffix = { "B", "KB", "MB", "GB", "TB" };
        int index = 0;

        // The value is divided by 1024 until it drops below 1024 or the TB suffix is reached. For
        // example, 1,610,612,736 bytes becomes 1.5 GB, while 2048 TB stays "2048 TB". Values under
        // 1024 keep "B".
        while (bytesValue >= BYTES_PER_KB && index < suffix.Length - 1)
        {
            bytesValue /= BYTES_PER_KB;
            index++;
        }

        double bytesRound = Math.Round(bytesValue, 2);
        // Interpolation uses the current culture, so the decimal separator may be a comma.
        return $"{bytesRound} {suffix[index]}";
    }

    private void DeviceSettings_ConnectionStatusChanged(object sender, DeviceConfigurationChangedEventArgs e)
    {
        // The settings object is re-read before the device list is rebuilt.
        _deviceSettings = _settings.DeviceSettings;
        GetDevices();
    }

    private void LogProcess_StatusChanged(object sender, EventArgs e)
    {
        GetLoggingStatus();
    }

    private void RecordingProcess_StatusChanged(object sender, EventArgs e)
    {
        UpdateRecordingStatus(sender as VideoRecordingProcessBase);
    }
    private void DatalogService_LogProcessChanged(object sender, ProcessConfigurationChangedEventArgs e)
    {
        switch (e.ProcessChangeType)
        {
            case ProcessChangeType.Add:
                e.LogProcess.StatusChanged += LogProcess_StatusChanged;
                e.LogProcess.FileErrorOccurred += LogProcess_FileErrorOccurred;
                break;
            case ProcessChangeType.Remove:
                e.LogProcess.StatusChanged -= LogProcess_StatusChanged;
                e.LogProcess.FileErrorOccurred -= LogProcess_FileErrorOccurred;
                break;
            default:
                break;
        }
        // Status is recomputed for every change type, including ones not handled above.
        GetLoggingStatus();
    }
    private void RecordingService_RecordingProcessChanged(object sender, RecordingProcessConfigurationChangedEventArgs e)
    {

        switch (e.RecordingProcessChangeType)
        {
            case RecordingProcessChangeType.Add:
                e.RecordingProcess.StatusChanged += RecordingProcess_StatusChanged;
                e.RecordingProcess.FileErrorOccurred += RecordingProcess_FileErrorOccurred;
                if (e.RecordingProcess.VideoRecordingSettings.RecordingFormat == RecordingFormat.CaptureFullScreen)
                {
                    e.RecordingProcess.TriggerScreenshotEvent += RecordingProcess_TriggerScreenshotEvent;
                }
                break;
            case RecordingProcessChangeType.Remove:
                e.RecordingProcess.StatusChanged -= RecordingProcess_StatusChanged;
                e.RecordingProcess.FileErrorOccurred -= RecordingProcess_FileErrorOccurred;
                // The screenshot handler is removed regardless of format. Removing a handler that
                // was never added has no effect on a C# event.
                e.RecordingProcess.TriggerScreenshotEvent -= RecordingProcess_TriggerScreenshotEvent;
                break;
            default:
                break;
        }
        // The change type is passed through so that a Remove never triggers a disk-space refresh.
        UpdateRecordingStatus(e.RecordingProcess, e.RecordingProcessChangeType);
    }
    private void RecordingService_LiveRecordingStatusChanged(bool isLiveRecording)
    {
        _isLiveRecording = isLiveRecording;
        // Live recording has no process object, so a refresh is always requested. It runs once
        // recording has fully stopped.
        GetRecordingStatus(isUpdateRequired: true);
    }
    private void RecordingService_TapRecordingStatusChanged(bool isTapRecording)
    {
        _isTapRecording = isTapRecording;
        GetRecordingStatus(isUpdateRequired: true);
    }
    private void OpcUAServer_OpcUAStatusChanged(bool opcUAStatus)
    {
        OpcUAStatusChanged?.Invoke(opcUAStatus);
    }

    private void IOService_ModuleManagerChanged()
    {
        GetIOStatus();
    }
    private void IOService_ModbusStatusChanged()
    {
        GetModbusStatus();
    }
    private void AddTags()
    {
        _tagCreator = ServiceLocator.Current.GetInstance<TagCreator>();
        _tagCreator.AddTag(_currentDateTimeTagId, "Current Date and Time", DateTime.Now, DateTime.Now, DateTime.Now, TagAccess.Read, TagStatus.DataTag, false, true, false, TagDataContext.Unknown, false);

    }
    /// <summary>
    /// 1 Second timer tick callback from <see cref="GlobalEventTimer"/>.
    /// </summary>
    private void GlobalTimerElapsed()
    {
        // Local time is written to the tag once per global timer tick.
        _tagCreator.UpdateTag(_currentDateTimeTagId, DateTime.Now);
    }
    private void EventViewerService_Eventlog(object sender, AsyncLogEventInfo e)
    {
        // Events without a level are ignored rather than counted.
        if (e.LogEvent?.Level is null)
            return;
        // Levels are matched by name, and only Error and Critical increase the count. All other
        // levels are ignored.
        if (e.LogEvent.Level.Name == LogLevel.Error.ToString() ||
               e.LogEvent.Level.Name == LogLevel.Fatal.ToString())
        {
            ErrorCount++;
            OnErrorCountChanged(ErrorCount);
        }
    }
    private void Settings_SettingChanged(object sender, SettingChangedEventArgs e)
    {
        // Only DataManagementSettings changes matter. UpdateAvailableDiskSpace then acts only if
        // the recording path itself changed.
        if (e?.SettingName == nameof(DataManagementSettings))
        {
            UpdateAvailableDiskSpace();
        }
    }
    private void EventViewerService_EventClearLogs(object sender, EventArgs e)
    {
        // Clearing the event log resets the count to 0 and notifies subscribers.
        ErrorCount = 0;
        OnErrorCountChanged(ErrorCount);
    }
    #region IDisposable Support
    /// <summary>
    /// Method to dispose
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Method to dispose
    /// </summary>
    /// <param name="disposing">Dispose the ressource.</param>
    protected virtual void Dispose(bool disposing)
    {
        // The unlocked check is a fast exit. It is repeated under the lock so that concurrent
        // callers clean up only once.
        if (_disposed)
            return;

        // Synchronize dispose operation to prevent race conditions
        lock (_disposeLock)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // Dispose timers first
                if (_dataManagementDriveSpaceTimer != null)
                {
                    // The timer is stopped and its handler removed before disposal so no new
                    // drive-space tick starts during teardown.
                    _dataManagementDriveSpaceTimer.Stop();
                    _dataManagementDriveSpaceTimer.Elapsed -= DataManagementDriveSpaceTimer_Elapsed;
                    _dataManagementDriveSpaceTimer.Dispose();
                    _dataManagementDriveSpaceTimer = null;
                }

                // Dispose timer subscription
                _globalTimerEntry?.Dispose();
                _globalTimerEntry = null;

                // Dispose subscriptions
                _unsubscriber?.Dispose();
                _unsubscriber = null;

                // Unsubscribe from all events to prevent memory leaks
                UnsubscribeAllEvents();
            }

            // The instance is marked disposed even when called with disposing false, where no
            // managed cleanup runs.
            _disposed = true;
        }
    }

    /// <summary>
    /// Unsubscribes from all events to prevent memory leaks
    /// </summary>
    private void UnsubscribeAllEvents()
    {
        // Unsubscribe from device settings events
        if (_deviceSettings != null)
        {
            // The handler is removed from the DeviceSettings instance currently held, which the
            // configuration handler re-reads on each change.
            _deviceSettings.DeviceConfigurationChanged -= DeviceSettings_ConnectionStatusChanged;
        }

        // Unsubscribe from settings events
        if (_settings != null)
        {
            _settings.SettingChanged -= Settings_SettingChanged;
        }

        // Unsubscribe from data log service events
        UnsubscribeDataLogServiceEvents();

        // Unsubscribe from video recording service events
        UnsubscribeVideoRecordingServiceEvents();

        // Unsubscribe from IO server events
        UnsubscribeIOServerEvents();

        // Unsubscribe from OPC UA server events
        if (_iOpcUAServer != null)
        {
            _iOpcUAServer.OpcUAStatusChanged -= OpcUAServer_OpcUAStatusChanged;
        }

        // Unsubscribe from event viewer service events
        if (_eventViewerService != null)
        {
            _eventViewerService.OnEventLogged -= EventViewerService_Eventlog;
            _eventViewerService.OnEventClearLogs -= EventViewerService_EventClearLogs;
        }
    }

    /// <summary>
    /// Unsubscribes from data log service events
    /// </summary>
    private void UnsubscribeDataLogServiceEvents()
    {
        if (_dataLogService == null) return;

        // Each group of unsubscriptions is wrapped separately, so a failure in one does not stop
        // the others in UnsubscribeAllEvents.
        try
        {
            // Unsubscribe from existing log processes
            foreach (var logProcess in _dataLogService.LogProcesses)
            {
                logProcess.StatusChanged -= LogProcess_StatusChanged;
                logProcess.FileErrorOccurred -= LogProcess_FileErrorOccurred;
            }

            // Unsubscribe from data log service events
            _dataLogService.LogProcessChanged -= DatalogService_LogProcessChanged;
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Error unsubscribing from DataLogService events", ex, nameof(UnsubscribeDataLogServiceEvents));
        }
    }

    /// <summary>
    /// Unsubscribes from video recording service events
    /// </summary>
    private void UnsubscribeVideoRecordingServiceEvents()
    {
        if (_videoRecordingService == null) return;

        try
        {
            // Unsubscribe from existing recording processes
            foreach (var recordingProcess in _videoRecordingService.RecordingProcesses)
            {
                recordingProcess.StatusChanged -= RecordingProcess_StatusChanged;
                recordingProcess.FileErrorOccurred -= RecordingProcess_FileErrorOccurred;
                // The screenshot handler is removed from every process. For processes that never
                // had it, the removal has no effect.
                recordingProcess.TriggerScreenshotEvent -= RecordingProcess_TriggerScreenshotEvent;
            }

            // Unsubscribe from service events
            _videoRecordingService.LiveRecordingStatusChanged -= RecordingService_LiveRecordingStatusChanged;
            _videoRecordingService.TapRecordingStatusChanged -= RecordingService_TapRecordingStatusChanged;
            _videoRecordingService.RecordingProcessChanged -= RecordingService_RecordingProcessChanged;
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Error unsubscribing from VideoRecordingService events", ex, nameof(UnsubscribeVideoRecordingServiceEvents));
        }
    }

    /// <summary>
    /// Unsubscribes from IO server events
    /// </summary>
    private void UnsubscribeIOServerEvents()
    {
        if (_ioServer == null) return;

        try
        {
            _ioServer.ModuleManagerChanged -= IOService_ModuleManagerChanged;
            _ioServer.ModbusStatusChanged -= IOService_ModbusStatusChanged;
        }
        catch (Exception ex)
        {
            ErrorLogService.Error(GetType(), "Error unsubscribing from IOServer events", ex, nameof(UnsubscribeIOServerEvents));
        }
    }

    #endregion

    #region Implementation of ISlowObserver<Tag>
    /// <summary>
    /// Provides a mechanism for receiving push-based notifications.
    /// </summary>
    public void OnCompleted()
    {
    }

    /// <summary>
    /// Provides a mechanism for receiving push-based notifications.
    /// </summary>
    /// <param name="error">Indicates that an error occurred.</param>
    public void OnError(Exception error)
    {
    }

    /// <summary>
    /// Gets the updated tag value.
    /// </summary>
    /// <param name="value">Contains the updated information of all required tag values.</param>
    public void OnNext(Tag value)
    {
        if (value?.Id is null)
            return;
        // The time check runs first, so "IsConnected" updates are acted on at most once per 0.2 s
        // window. One that arrives inside the window is dropped, and nothing changes until a later
        // "IsConnected" update arrives after the window ends.
        if (_refreshLimiter.ElapsedTicks > _refreshLimiterTickLimit
            && value!.Id!.TagName == "IsConnected")
        {
            _refreshLimiter.Restart();
            // The Devices property is replaced and ConnectionConfigurationChanged is raised, as in
            // GetDevices.
            Devices = DeviceService.RefreshConnectedDevices();
            OnConnectionConfigurationChanged(Devices);
        }
    }
    #endregion
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;

namespace DalneTec.Processors.Recording;

/// <summary>
/// Manages the background video recording processes and monitors the free space of the recording drives.
/// </summary>
public class VideoRecordingService : IDisposable
{
    private System.Timers.Timer _driveSpaceTimer;

    private const string _default = "DEFAULT";

    private const string _archive = "ARCHIVE";

    private SettingsBase _settings;

    private readonly List<VideoRecordingProcessBase> _videoRecordingProcesses;

    // Guards the process and drive lists, which the drive space timer reads from its own thread.
    private readonly object _syncObj = new object();

    private bool _disposed;

    public event EventHandler<RecordingProcessConfigurationChangedEventArgs> RecordingProcessChanged;

    public event Action<bool> LiveRecordingStatusChanged;

    public event Action<bool> TapRecordingStatusChanged;

    public event Action<string, double> ShowDiskSpaceAlert;

    public event Action<string> ShowDriveNotFoundAlert;

    public List<RecordingDriveInfo> RecordingDriveInfoList { get; } = new List<RecordingDriveInfo>();

    public VideoRecordingService(SettingsBase settings)
    {
        _settings = settings;
        if (_settings is null)
        {
            ErrorLogService.Error(typeof(VideoRecordingService), "No Settings Service available");
            return;
        }

        _settings.DeviceSettings.DeviceConfigurationChanged += DeviceSettings_DeviceConfigurationChanged;
        _settings.SettingChanged += OnSettingChanged;
        _videoRecordingProcesses = new List<VideoRecordingProcessBase>();

        var recordingPath = _settings.DataManagementSettings.RecordingPath;
        // Network drives are not monitored for free space. An empty recording path is skipped as
        // well.
        if (!string.IsNullOrWhiteSpace(recordingPath) && !Helper.IsNetworkDrive(recordingPath))
        {
            RecordingDriveInfoList.Add(RecordingDriveInfo(recordingPath, Default));
        }

        var archivePath = _settings.DataManagementSettings.ArchiveVideoDataPath;
        if (!string.IsNullOrWhiteSpace(archivePath) && !Helper.IsNetworkDrive(archivePath))
        {
            RecordingDriveInfoList.Add(RecordingDriveInfo(archivePath, Archive));
        }

        foreach (var recordingSettings in _settings.VideoRecordingConfiguration.RecordingSettings)
        {
            var mode = recordingSettings.RecordingMode;
            if (mode == BackgroundRecordingMode.Triggered || mode == BackgroundRecordingMode.Continuous ||
                mode == BackgroundRecordingMode.TimedAcquisition)
            {
                _videoRecordingProcesses.Add(CreateRecordingProcess(recordingSettings));
            }

            if (string.IsNullOrWhiteSpace(recordingSettings.FileSaveLocation) ||
                Helper.IsNetworkDrive(recordingSettings.FileSaveLocation))
            {
                continue;
            }

            if (mode == BackgroundRecordingMode.Triggered)
            {
                RecordingDriveInfoList.Add(RecordingDriveInfo(recordingSettings.FileSaveLocation,
                    recordingSettings.TriggerName, recordingSettings.ID));
            }
            else if (mode == BackgroundRecordingMode.TimedAcquisition)
            {
                RecordingDriveInfoList.Add(RecordingDriveInfo(recordingSettings.FileSaveLocation,
                    recordingSettings.RecordingName, recordingSettings.ID));
            }
        }

        LoadSignalRecording();

        _driveSpaceTimer = new System.Timers.Timer(60000);
        _driveSpaceTimer.Elapsed += DriveSpaceTimer_Elapsed;
        _driveSpaceTimer.Start();

        // Drives that are already at or above the reserve level, or cannot be read, are paused
        // straight away instead of waiting up to a minute for the first timer tick.
        foreach (var driveInfo in RecordingDriveInfoList.Distinct())
        {
            try
            {
                if (GetPercentageOfDiskSpaceUsed(driveInfo.DriveName) >= _settings.DataManagementSettings.ReserveLevel)
                {
                    StopAndPauseRecordingProcess(driveInfo.DriveName);
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Exception occured while checking disk space:", ex);
                StopAndPauseRecordingProcess(driveInfo.DriveName);
            }
        }
    }

    public IEnumerable<VideoRecordingProcessBase> RecordingProcesses => _videoRecordingProcesses;

    public string Default => _default;

    public string Archive => _archive;

    public VideoRecordingProcessBase AddProcess(VideoRecordingSettings settings)
    {
        _settings.VideoRecordingConfiguration.AddVideoRecordingSetting(settings);
        var process = CreateRecordingProcess(settings);
        lock (_syncObj)
        {
            _videoRecordingProcesses.Add(process);
        }
        _settings.VideoRecordingConfiguration = _settings.VideoRecordingConfiguration;
        RecordingProcessConfigurationChanged(process, RecordingProcessChangeType.Add);

        var path = settings.FileSaveLocation;
        // Only trigger recordings use their own save location. Every other mode records to the
        // shared recording path.
        if (settings.RecordingMode != BackgroundRecordingMode.Triggered)
        {
            path = _settings.DataManagementSettings.RecordingPath;
        }

        if (Directory.Exists(path) && !Helper.IsNetworkDrive(path))
        {
            var driveName = GetRecordingDriveName(path);
            if (GetPercentageOfDiskSpaceUsed(driveName) >= _settings.DataManagementSettings.ReserveLevel)
            {
                StopAndPauseRecording(process);
            }
        }

        return process;
    }

    public void LiveRecording(bool isLiveRecording)
    {
        OnLiveRecordingStatusChanged(isLiveRecording);
    }

    public void TapRecording(bool isTapRecording)
    {
        OnTapRecordingStatusChanged(isTapRecording);
    }

    public void SetImageExportService(IImageExportService service)
    {
        VideoRecordingProcessBase.SetImageExportService(service);
    }

    public void PlayAllRecordings()
    {
        foreach (var process in _videoRecordingProcesses)
        {
            process.PlayRecording();
        }
    }

    public void PauseAllRecordings()
    {
        foreach (var process in _videoRecordingProcesses)
        {
            process.PauseRecording();
        }
    }

    public void DeleteProcess(VideoRecordingProcessBase process)
    {
        if (process is null) return;

        lock (_syncObj)
        {
            _videoRecordingProcesses.Remove(process);
        }
        _settings.VideoRecordingConfiguration.RemoveVideoRecordingSetting(process.VideoRecordingSettings);
        _settings.VideoRecordingConfiguration = _settings.VideoRecordingConfiguration;
        RecordingProcessConfigurationChanged(process, RecordingProcessChangeType.Remove);
        process.Dispose();
    }

    public RecordingDriveInfo RecordingDriveInfo(string recordingPath, string recordingTypeName, Guid recordingID = default)
    {
        var drive = new DriveInfo(recordingPath);
        var percentageUsed = 0.0;
        if (Directory.Exists(drive.Name))
        {
            // Used percentage rounded to one decimal. Example: 500 GB used of 1000 GB total gives
            // 50.0.
            var usedSpace = drive.TotalSize - drive.AvailableFreeSpace;
            percentageUsed = Math.Round(100.0 * usedSpace / drive.TotalSize, 1);
        }

        return new RecordingDriveInfo
        {
            DriveName = drive.Name,
            PercentageOfDriveSpaceUsed = percentageUsed,
            RecordingTypeName = recordingTypeName,
            RecordingID = recordingID
        };
    }

    public string GetRecordingDriveName(string recordingPath)
    {
        var drive = new DriveInfo(recordingPath);
        return drive.Name;
    }

    public double GetPercentageOfDiskSpaceUsed(string driveName)
    {
        var drive = new DriveInfo(driveName);
        var usedSpace = drive.TotalSize - drive.AvailableFreeSpace;
        // Throws when the drive is missing or not ready. Callers treat that as the drive being
        // unavailable.
        return Math.Round(100.0 * usedSpace / drive.TotalSize, 2);
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        foreach (var process in _videoRecordingProcesses)
        {
            process.Dispose();
        }
        lock (_syncObj)
        {
            _videoRecordingProcesses.Clear();
        }

        if (_driveSpaceTimer != null)
        {
            _driveSpaceTimer.Stop();
            _driveSpaceTimer.Elapsed -= DriveSpaceTimer_Elapsed;
            _driveSpaceTimer.Dispose();
            _driveSpaceTimer = null;
        }

        if (_settings != null)
        {
            _settings.SettingChanged -= OnSettingChanged;
            _settings.DeviceSettings.DeviceConfigurationChanged -= DeviceSettings_DeviceConfigurationChanged;
            _settings = null;
        }
    }

    private void RecordingProcessConfigurationChanged(VideoRecordingProcessBase process, RecordingProcessChangeType recordingProcessChangeType)
    {
        // Drive tracking is updated only when someone subscribes to RecordingProcessChanged.
        if (RecordingProcessChanged is null) return;

        var recordingSettings = process.VideoRecordingSettings;
        if ((recordingSettings.RecordingMode == BackgroundRecordingMode.Triggered ||
             recordingSettings.RecordingMode == BackgroundRecordingMode.TimedAcquisition) &&
            !Helper.IsNetworkDrive(recordingSettings.FileSaveLocation))
        {
            HandleDriveInfoChanges(recordingSettings, recordingProcessChangeType);
        }

        RecordingProcessChanged.Invoke(this, new RecordingProcessConfigurationChangedEventArgs(process, recordingProcessChangeType));
    }

    private void HandleDriveInfoChanges(VideoRecordingSettings settings, RecordingProcessChangeType changeType)
    {
        var recordingTypeName = settings.RecordingMode == BackgroundRecordingMode.TimedAcquisition
            ? settings.RecordingName
            : settings.TriggerName;

        Helper.GetDriveName(settings.FileSaveLocation);
        var recordingID = settings.ID;

        if (changeType == RecordingProcessChangeType.Add)
        {
            lock (_syncObj)
            {
                RecordingDriveInfoList.Add(RecordingDriveInfo(settings.FileSaveLocation, recordingTypeName, recordingID));
            }
            return;
        }

        if (changeType == RecordingProcessChangeType.Remove)
        {
            var driveInfo = RecordingDriveInfoList.FirstOrDefault(x => x.RecordingID == recordingID);
            if (driveInfo != null)
            {
                lock (_syncObj)
                {
                    RecordingDriveInfoList.Remove(driveInfo);
                }
            }
        }
    }

    private void OnLiveRecordingStatusChanged(bool isLiveRecording)
    {
        LiveRecordingStatusChanged?.Invoke(isLiveRecording);
    }

    private void OnTapRecordingStatusChanged(bool isTapRecording)
    {
        TapRecordingStatusChanged?.Invoke(isTapRecording);
    }

    private static VideoRecordingProcessBase CreateRecordingProcess(VideoRecordingSettings settings)
    {
        switch (settings.RecordingMode)
        {
            case BackgroundRecordingMode.Continuous:
                return new ContinuousVideoRecordingProcess(settings);
            case BackgroundRecordingMode.Triggered:
                return new TriggerVideoRecordingProcess(settings);
            case BackgroundRecordingMode.Signal:
                return new SignalVideoRecordingProcess(settings);
            case BackgroundRecordingMode.TimedAcquisition:
                return new TimedAcquisitionRecordingProcess(settings);
            default:
                return new VideoRecordingProcessBase(settings);
        }
    }

    private void DriveSpaceTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        CheckForDiskSpace();
    }

    private async void CheckForDiskSpace()
    {
        await Task.Run(() =>
        {
            void UpdateDrive(string driveName, Action<RecordingDriveInfo> update)
            {
                Snapshot(RecordingDriveInfoList).Where(x => x.DriveName == driveName).ToList().ForEach(update);
            }

            // The IsBlocked and IsDriveNotFoundMessageDisplayed flags make the alert and the pause
            // happen once per change of state, not every minute.
            foreach (var driveInfo in Snapshot(RecordingDriveInfoList).Distinct())
            {
                try
                {
                    var percentageUsed = GetPercentageOfDiskSpaceUsed(driveInfo.DriveName);
                    UpdateDrive(driveInfo.DriveName, d => d.PercentageOfDriveSpaceUsed = percentageUsed);

                    if (percentageUsed >= _settings.DataManagementSettings.ReserveLevel && !driveInfo.IsBlocked)
                    {
                        ShowDiskSpaceAlert?.Invoke(driveInfo.DriveName, percentageUsed);
                        StopAndPauseRecordingProcess(driveInfo.DriveName);
                        UpdateDrive(driveInfo.DriveName, d => d.IsBlocked = true);
                    }
                    else if (percentageUsed <= _settings.DataManagementSettings.ReserveLevel && driveInfo.IsBlocked)
                    {
                        PlayRecordingProcess(driveInfo.DriveName);
                        UpdateDrive(driveInfo.DriveName, d => d.IsBlocked = false);
                    }

                    // A successful read clears the not-found flag, so the alert can be raised
                    // again if the drive disappears later.
                    UpdateDrive(driveInfo.DriveName, d => d.IsDriveNotFoundMessageDisplayed = false);
                }
                catch (Exception)
                {
                    if (!driveInfo.IsDriveNotFoundMessageDisplayed)
                    {
                        StopAndPauseRecordingProcess(driveInfo.DriveName);
                        ShowDriveNotFoundAlert?.Invoke(driveInfo.DriveName);
                        UpdateDrive(driveInfo.DriveName, d =>
                        {
                            d.IsDriveNotFoundMessageDisplayed = true;
                            d.IsBlocked = true;
                        });
                    }
                }
            }
        });
    }

    private List<T> Snapshot<T>(List<T> list)
    {
        lock (_syncObj)
        {
            return list.ToList();
        }
    }

    private void StopAndPauseRecordingProcess(string drivePath)
    {
        foreach (var process in Snapshot(_videoRecordingProcesses))
        {
            var path = process.VideoRecordingSettings.FileSaveLocation;
            if (process.VideoRecordingSettings.RecordingMode != BackgroundRecordingMode.Triggered)
            {
                path = _settings.DataManagementSettings.RecordingPath;
            }

            // The match is a substring test on the drive name. For example, "D:\" matches any path
            // that contains it.
            if (path.Contains(drivePath))
            {
                StopAndPauseRecording(process);
            }
        }
    }

    private static void StopAndPauseRecording(VideoRecordingProcessBase videoRecordingProcess)
    {
        // Stopped first so the current file is closed, then paused so recording does not restart
        // until PlayRecording is called.
        videoRecordingProcess.StopRecording();
        videoRecordingProcess.PauseRecording();
    }

    private void PlayRecordingProcess(string drivePath)
    {
        foreach (var process in Snapshot(_videoRecordingProcesses))
        {
            var path = process.VideoRecordingSettings.FileSaveLocation;
            if (process.VideoRecordingSettings.RecordingMode != BackgroundRecordingMode.Triggered)
            {
                path = _settings.DataManagementSettings.RecordingPath;
            }

            if (path.Contains(drivePath))
            {
                process.PlayRecording();
            }
        }
    }

    private void LoadSignalRecording()
    {
        // A snapshot of the device list is taken because AddProcess can change settings while the
        // loop runs.
        foreach (var device in _settings.DeviceSettings.Devices.ToList())
        {
            var signalSettings = _settings.VideoRecordingConfiguration.RecordingSettings.FirstOrDefault(x =>
                x.DeviceName == device.DeviceName && x.RecordingMode == BackgroundRecordingMode.Signal);

            if (signalSettings != null)
            {
                _videoRecordingProcesses.Add(CreateRecordingProcess(signalSettings));
            }
            else
            {
                // Devices with no signal recording get a default one, which is saved to the
                // settings through AddProcess.
                var defaultSettings = GetDefaultSignalSettings(device.DeviceName);
                AddProcess(VideoRecordingSettings.CreateSignalSettings(defaultSettings));
            }
        }
    }

    private void OnSettingChanged(object sender, SettingChangedEventArgs e)
    {
        if (e.SettingName != "TriggerConfiguration") return;

        foreach (var process in _videoRecordingProcesses)
        {
            if (process.VideoRecordingSettings.RecordingMode == BackgroundRecordingMode.Triggered)
            {
                process.UpdateSettings();
            }
        }
    }

    private void DeviceSettings_DeviceConfigurationChanged(object sender, DeviceConfigurationChangedEventArgs e)
    {
        switch (e.DeviceChangeType)
        {
            case DeviceChangeType.Add:
                var defaultSettings = GetDefaultSignalSettings(e.DeviceConfiguration.DeviceName);
                AddProcess(VideoRecordingSettings.CreateSignalSettings(defaultSettings));
                return;
            case DeviceChangeType.Remove:
                // DeleteProcess ignores a null, so removing a device that has no signal process
                // does nothing.
                var process = _videoRecordingProcesses.FirstOrDefault(x =>
                    x.DeviceName == e.DeviceConfiguration.DeviceName &&
                    x.VideoRecordingSettings.RecordingMode == BackgroundRecordingMode.Signal);
                DeleteProcess(process);
                return;
        }
    }

    private static VideoRecordingSignalSettings GetDefaultSignalSettings(string deviceName)
    {
        var signalSettings = new VideoRecordingSignalSettings();
        signalSettings.DeviceName = deviceName;
        signalSettings.FrameRate = 7.0;
        signalSettings.RecordingFormat = RecordingFormat.Avi;
        signalSettings.IsSignalStopRecordingAfterTimePeriod = false;
        signalSettings.SignalRecordingStopTime = new TimeSpan(0, 0, 0);
        return signalSettings;
    }
}

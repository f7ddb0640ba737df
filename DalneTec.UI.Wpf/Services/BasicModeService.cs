/*
 * Switches the application into a reduced configuration. EnableBasicMode first takes a one-time
 * backup, then keeps only the first configured device and resets its palette and ROIs. It then
 * tears down tags, process control, IO, streaming and ROI functions, and finally clears data
 * logging, video recording and several settings groups. Each step reads the shared SettingsBase
 * and mostly replaces whole sections of it with fresh default objects rather than editing them.
 * The backup runs before any change so the archive holds the prior state, and every step after it
 * rethrows its errors, so one failure stops the remaining steps and reaches the caller.
 */
using System;
using System.Linq;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.ProcessControl;
using DalneTec.UI.Wpf.VideoDisplay;
using DalneTec.Processors.Logging;
using DalneTec.Processors.Recording;
using DalneTec.Devices.Api;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings.ROIFunction;
using DalneTec.Processors.CustomTag;
using DalneTec.Processors.ProcessControl;
using DalneTec.Devices.Api.IO;
using DalneTec.Processors.ROIFunctions;

namespace DalneTec.UI.Wpf.Services
{
    public partial class BasicModeService : IBasicModeService
    {
        /// <summary>
        /// The shared settings object that every step reads and replaces sections of; the remaining
        /// fields are the collaborators whose live state is torn down to match.
        /// </summary>
        private readonly SettingsBase _settings;
        private readonly DeviceService _deviceService;
        private readonly ViewService _viewService;
        private readonly DataLogService _dataLogService;
        private readonly VideoRecordingService _videoRecordingService;
        private readonly CustomTagService _customTagService;
        private readonly ProcessControlService _processControlService;
        private readonly IOServer _ioServer;
        private readonly ROIFunctionService _roiFunctionService;

        /// <summary>
        /// Each dependency is required; a null argument throws ArgumentNullException at once, so no
        /// later step null-checks these fields.
        /// </summary>
        public BasicModeService(
            SettingsBase settings,
            DeviceService deviceService,
            ViewService viewService,
            DataLogService dataLogService,
            VideoRecordingService videoRecordingService,
            CustomTagService customTagService,
            ProcessControlService processControlService,
            IOServer ioServer,
            ROIFunctionService roiFunctionService)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
            _viewService = viewService ?? throw new ArgumentNullException(nameof(viewService));
            _dataLogService = dataLogService ?? throw new ArgumentNullException(nameof(dataLogService));
            _videoRecordingService = videoRecordingService ?? throw new ArgumentNullException(nameof(videoRecordingService));
            _customTagService = customTagService ?? throw new ArgumentNullException(nameof(customTagService));
            _processControlService = processControlService ?? throw new ArgumentNullException(nameof(processControlService));
            _ioServer = ioServer ?? throw new ArgumentNullException(nameof(ioServer));
            _roiFunctionService = roiFunctionService ?? throw new ArgumentNullException(nameof(roiFunctionService));
        }

        /// <summary>
        /// Order matters: the backup archives the untouched configuration, and device trimming runs
        /// before ConfigurePalette and ConfigureRoiSettings, which both act on whichever device is
        /// first afterwards. A failure in a later step is logged here as well as in the step's own
        /// handler, where it has one, and then rethrown.
        /// </summary>
        public void EnableBasicMode()
        {
            try
            {
                // Backup failures are caught inside CreateBackup and only logged as a warning, so
                // basic mode is still applied without an archive.
                CreateBackup();
                
                ConfigureDevices();
                ConfigureViews();
                ConfigurePalette();
                ConfigureServices();
                ConfigureRoiSettings();
                
                ResetDataLogging();
                ResetVideoRecording();
                ResetManagedSettings();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Basic Mode configuration failed", ex,
                    nameof(EnableBasicMode));
                throw;
            }
        }

        /// <summary>
        /// Disables services that are turned off (not reset) in basic mode.
        /// </summary>
        private void ConfigureServices()
        {
            // --- User Data - Remove all tags from the tag store ---
            foreach (var userDataItem in _settings.UserDataConfiguration.UserDataItems.ToList())
            {
                // Tags leave the live tag store one by one before the configuration object is
                // replaced; iterating a ToList copy keeps the loop valid even if removal alters
                // the settings list.
                _customTagService.RemoveTagFromTagStore(userDataItem);
            }
            // ResetManagedSettings assigns another new UserDataConfiguration later; this first one
            // follows directly on the tag removal.
            _settings.UserDataConfiguration = new UserDataConfiguration();

            // --- Process Control - Reset to new empty settings ---
            _processControlService.Settings.processControlBlocks.Clear();
            // The live service's block list is cleared in place, then the settings section is
            // replaced with an empty one.
            _settings.ProcessControlSettings = new ProcessControlSettings();
            
            // --- Binary Outputs - Reset to new empty settings ---
            // Stop the IOServer first to ensure clean state
            _ioServer.Stop();
            // ResetManagedSettings later assigns another new IOManagerSettings, and nothing in
            // this class starts the IO server again.
            _settings.IOManagerSettings = new IOManagerSettings();

            // --- RTSP Stream - Disable ---
            _settings.MediaStreamSettings.IsRtspEnabled = false;

            // --- ROI Functions - Remove all functions ---
            var functionBlocks = _settings.ROIFunctionSettings.Functions;
            // Each function is removed through the ROI function service by its Id, again over a
            // copy of the list; with zero functions the loop is skipped and only the settings
            // section is replaced.
            if (functionBlocks.Count > 0)
            {
                foreach (var functionBlock in functionBlocks.ToList())
                {
                    _roiFunctionService.RemoveFunction(functionBlock.Id);
                }
            }
            // Replaced after removal so the settings no longer list functions the service has
            // dropped.
            _settings.ROIFunctionSettings = new ROIFunctionSettings();
        }

        /// <summary>
        /// Configures the palette settings for the retained view.
        /// </summary>
        private void ConfigurePalette()
        {
            try
            {
                // Get the retained device name
                var retainedDevice = _settings.DeviceSettings.Devices.FirstOrDefault();
                // The retained device is the first entry in DeviceSettings.Devices; with no
                // devices there is nothing to adjust, so this logs at Info level and returns
                // without error.
                if (retainedDevice == null)
                {
                    ErrorLogService.Info(GetType(), "No devices configured for basic mode.", 
                        nameof(ConfigurePalette));
                    return;
                }

                // Get the video display control for the retained device
                var viewControl = _viewService.GetImagerLiveView(retainedDevice.DeviceName);
                // The live view must be a VideoDisplayControl; anything else, including null, is
                // logged as a warning and the palette is left unchanged.
                if (viewControl is not VideoDisplayControl videoDisplayControl)
                {
                    ErrorLogService.Warn(GetType(), $"Could not find imager live view for device: {retainedDevice.DeviceName}",
                        nameof(ConfigurePalette));
                    return;
                }

                // Get the palette configuration from the view
                if (videoDisplayControl is IPaletteConfiguration paletteConfiguration)
                {
                    // The palette object is edited in place: inversion is turned off and all five
                    // isotherm colours are disabled.
                    var paletteSettings = paletteConfiguration.GetPaletteSettings();
                    if (paletteSettings is not null)
                    {
                        // Reset palette to standard values
                        paletteSettings.IsPaletteInverted = false;

                        // Disable isotherms in basic mode
                        paletteSettings.IsothermColor1.IsEnabled = false;
                        paletteSettings.IsothermColor2.IsEnabled = false;
                        paletteSettings.IsothermColor3.IsEnabled = false;
                        paletteSettings.IsothermColor4.IsEnabled = false;
                        paletteSettings.IsothermColor5.IsEnabled = false;
                    }

                    // Only RotationAngle is reset, to 0; the other members of this object are not
                    // touched here.
                    var rotationAndFlip = paletteConfiguration.GetRotationAndFlipInformation();
                    if (rotationAndFlip is not null)
                    {
                        rotationAndFlip.RotationAngle = 0;
                    }

                    // Both edited objects are written back to the control so the view applies
                    // them.
                    videoDisplayControl.SetPaletteSettings(paletteSettings);
                    videoDisplayControl.SetRotationAndFlipInformation(rotationAndFlip);
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Failed to configure palette for Basic Mode", ex,
                    nameof(ConfigurePalette));
                throw;
            }
        }

        private void ConfigureDevices()
        {
            try
            {
                // Snapshotted before ChangeDevices so the count and the retained name reflect the
                // configuration as it was on entry.
                var devices = _settings.DeviceSettings.Devices.ToList();
                var retainedDeviceName = devices.FirstOrDefault()?.DeviceName;

                // Trims only when two or more devices exist. Example: settings list "CamA" and
                // "CamB", device info entries "cama" and "CamB"; the filter matches "cama"
                // case-insensitively, Take(1) keeps it, and ChangeDevices gets a one-item list. If
                // no info entry matches, an empty list is passed.
                if (devices.Count > 1)
                {
                    var keepOnly = _deviceService.GetDevicesInformation()
                        .Where(d => string.Equals(d.Name, retainedDeviceName, StringComparison.OrdinalIgnoreCase))
                        .Take(1)
                        .ToList();
                    _deviceService.ChangeDevices(keepOnly);
                }
                else
                {
                    // A configuration with zero devices also lands here and only logs.
                    ErrorLogService.Info(GetType(),
                        "Basic Mode: Single device configured. No devices to remove.",
                        nameof(ConfigureDevices));
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Failed to configure devices for Basic Mode", ex,
                    nameof(ConfigureDevices));
                throw;
            }
        }

        private void ConfigureRoiSettings()
        {
            try
            {
                // Uses the first device left after ConfigureDevices; the null-conditional checks
                // skip the loop when the device, its ROI configuration or its ROI list is missing.
                var device = _settings.DeviceSettings.Devices.FirstOrDefault();
                if (device?.RoiConfiguration?.Rois != null)
                {
                    foreach (var roi in device.RoiConfiguration.Rois)
                    {
                        // Each ROI gets emissivity mode, RoiBackgroundMode Off, new AlarmConfig
                        // and RocAlarmConfig objects, zeroed and disabled correction thresholds,
                        // and its temperature, min/max and level displays switched off.
                        roi.RoiEmissivityMode = RoiEmissivityMode.Emissivity;
                        roi.RoiBackgroundMode = RoiBackgroundMode.Off;
                        roi.AlarmConfig = new DalneTec.Common.AoiAlarms.AlarmConfiguration();
                        roi.CorrectionHighThresholdC = 0;
                        roi.CorrectionLowThresholdC = 0;
                        roi.IsCorrectionHighThreshold = false;
                        roi.IsCorrectionLowThreshold = false;
                        roi.IsRoiTemperatureSelected = false;
                        roi.ShowRoiMinMax = false;
                        roi.IsLevelTemperatureEnabled = false;
                        roi.RocAlarmConfig = new DalneTec.Common.AoiAlarms.RocAlarmConfiguration();
                        roi.RoiLabel.ShowRoiTemperature = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Failed to configure ROI settings for Basic Mode", ex,
                    nameof(ConfigureRoiSettings));
                throw;
            }
        }

        private void ResetDataLogging()
        {
            try
            {
                // Running log processes are deleted only when the settings list at least one log
                // group; the configuration is replaced with an empty one in either case.
                if (_settings.LogGroupConfiguration.Count > 0)
                {
                    // Iterates a copy of LogProcesses so deleting during the loop does not
                    // invalidate the enumeration.
                    foreach (var process in _dataLogService.LogProcesses.ToList())
                    {
                        _dataLogService.DeleteProcess(process);
                    }
                }
                _settings.LogGroupConfiguration = new LogGroupConfiguration();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Failed to reset data logging for Basic Mode", ex,
                    nameof(ResetDataLogging));
                throw;
            }
        }

        private void ResetVideoRecording()
        {
            try
            {
                // Unlike data logging, every recording process is deleted whatever the
                // configuration holds, again over a copied list.
                foreach (var process in _videoRecordingService.RecordingProcesses.ToList())
                {
                    _videoRecordingService.DeleteProcess(process);
                }
                _settings.VideoRecordingConfiguration = new VideoRecordingConfiguration();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Failed to reset video recording for Basic Mode", ex,
                    nameof(ResetVideoRecording));
                throw;
            }
        }

        private void ResetManagedSettings()
        {
            try
            {
                // Each group becomes a new default object; the new MediaStreamSettings replaces
                // the object whose IsRtspEnabled was set to false in ConfigureServices.
                _settings.DataManagementSettings = new DataManagementSettings();
                _settings.UserDataConfiguration = new UserDataConfiguration();
                _settings.IOManagerSettings = new IOManagerSettings();
                _settings.TriggerConfiguration = new TriggerConfiguration();
                _settings.CommunicationSettings = new CommunicationSettings();
                _settings.MediaStreamSettings = new MediaStreamSettings();
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Failed to reset managed settings for Basic Mode", ex,
                    nameof(ResetManagedSettings));
                throw;
            }
        }

        /// <summary>
        /// Creates a backup zip file if one doesn't already exist (based on IsBackupCreated flag).
        /// This method is idempotent - multiple calls will only create one backup.
        /// </summary>
        /// <remarks>
        /// This method checks the persistent IsBackupCreated flag before creating a backup.
        /// This ensures the backup only happens once, preventing accidental overwrites if the user
        /// somehow triggers the action multiple times (e.g., clicking button twice before navigation completes).
        /// 
        /// The backup file is saved to C:\ProgramData\DalneTec\TrailModeBackUp.landconfig
        /// </remarks>
        private void CreateBackup()
        {
            try
            {
                // Only create backup if one hasn't been created before (flag is false or not set)
                if (!_settings.ApplicationSettings.IsBackupCreated)
                {
                    // If the ImageProV2 source folder is missing, the utility logs and returns
                    // normally, so the flag is still set and later calls will not try again; if
                    // the utility throws, the flag stays false and the next call retries.
                    BackupUtility.CreateTrailModeBackupZip();
                    // Mark that backup has been created to prevent additional backups
                    _settings.ApplicationSettings.IsBackupCreated = true;
                    // Explicitly propagate the change through the settings chain
                    _settings.ApplicationSettings = _settings.ApplicationSettings;
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging, so EnableBasicMode carries on without
                // a backup.
                ErrorLogService.Warn(GetType(), "Basic Mode: Backup creation failed, continuing anyway", 
                    ex.ToString());
            }
        }
    }
}

/*
 * Watches camera tags and video frames, checks them against the configured low and high alarm and
 * warning thresholds, and writes snapshot images and alarm states to the database on a timer. The
 * tag store calls OnNext for each tag update. OnNext finds the camera's alarm configuration and
 * ROI index and passes the update to OnCameraTagUpdate, which updates AlarmManager, the
 * rate-of-change calculators and the camera's current ImageArchive. OnVideoUpdate fills the same
 * ImageArchive from video frames. Start runs a background loop that swaps the updating and archive
 * dictionaries on a fast or slow period and stores the fresh images, and it writes one record per
 * configured alarm each hour. Settings change events rebuild the published tags and, when the
 * camera set differs, the per-camera image containers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalneTec.Common;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings.AssetMonitor;
using DalneTec.Database.AssetMonitor;
using DalneTec.Database.AssetMonitor.Model;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;
using DalneTec.Processors.Applications.AssetMonitor.Alarms;
using DalneTec.Processors.Applications.AssetMonitor.Calculations;
using DalneTec.Tags;
using CommonServiceLocator;
using Prism.Events;
using DalneTec.Common.Settings;

namespace DalneTec.Processors.Applications.AssetMonitor
{
    // ReSharper disable once UnusedMember.Global
    public class AcquisitionMonitor : IObserver<Tag>, IVideoObserver, IDisposable
    {
        /// <summary>
        /// Source of tag updates. Start subscribes this instance to it, and ROI maximum updates
        /// publish the camera-level RoC value back into it.
        /// </summary>
        private readonly TagStore _tagStore;
        private readonly IDatabaseManager _database;
        /// <summary>
        /// Receives every alarm evaluation. Its InAlarm flag chooses the archive period, and its
        /// Alarms list supplies live states for the hourly alarm archive.
        /// </summary>
        private readonly AlarmManager _alarmManager;

        /// <summary>
        /// Tag store subscription from the latest Start. Each monitor loop disposes its own
        /// captured copy, and only the loop for the current token clears this field.
        /// </summary>
        private IDisposable _subscription;

        /// <summary>
        /// Stays null if the service lookup in the constructor failed, so Start and Dispose check
        /// it before using it.
        /// </summary>
        private readonly VideoService _videoService;
        private readonly SettingsBase _settings;
        /// <summary>
        /// Reference to the asset manager settings taken in the constructor; the alarm
        /// configuration is read through it in most methods.
        /// </summary>
        private readonly AssetManagerSettings _assetManagerSettings;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Device name used for every TagId this class adds, removes or updates.
        /// </summary>
        private const string _deviceName = "Asset Monitor";

        /// <summary>
        /// One subscription for each configured device that had a video receiver when
        /// SetVideoReceiver last ran.
        /// </summary>
        private readonly List<IDisposable> _videoReceivers = new List<IDisposable>();

        /// <summary>
        /// Cameras keyed by name, rebuilt together with the image dictionaries; OnVideoUpdate reads
        /// ROI configuration from them.
        /// </summary>
        private readonly ConcurrentDictionary<string, CameraBase> _cameras = new ConcurrentDictionary<string, CameraBase>();

        // ReSharper disable once InconsistentNaming
        private CancellationTokenSource _cancellationSource;
        // ReSharper disable once InconsistentNaming
        private CancellationToken _cancellationToken;

        /// <summary>
        /// Makes a second Dispose call return at once.
        /// </summary>
        private bool _alreadyDisposed;

        // ReSharper disable once InconsistentNaming
        private ConcurrentDictionary<string, ImageArchive> _updatingImages = new ConcurrentDictionary<string, ImageArchive>();
        // ReSharper disable once InconsistentNaming
        private ConcurrentDictionary<string, ImageArchive> _archiveImages = new ConcurrentDictionary<string, ImageArchive>();

        /// <summary>
        /// Rate-of-change calculators keyed by alarm name, such as "Cam1 Maximum" or "Cam1 ROI2
        /// Maximum", created on the first maximum reading. The period setting is read only when a
        /// calculator is created, so a later change does not reach existing calculators.
        /// </summary>
        private readonly Dictionary<string, RateOfChangeCalculator> _calculators = new Dictionary<string, RateOfChangeCalculator>();

        /// <summary>
        /// Starts at construction time, so the first image archive happens only after one full
        /// archive period has passed.
        /// </summary>
        private DateTime _lastArchiveTime = DateTime.Now;
        /// <summary>
        /// MinValue makes the first pass of the monitor loop write the alarm archive at once.
        /// </summary>
        private DateTime _lastAlarmArchiveTime = DateTime.MinValue;
        /// <summary>
        /// Names of the tags created by AddTags. OnSettingChanged removes each listed tag before
        /// adding the current set.
        /// </summary>
        private readonly List<string> _tagNames = new List<string>();
        /// <summary>
        /// Latest frame maximum per camera name, searched for the hottest camera each time a
        /// FrameMax tag arrives.
        /// </summary>
        private readonly Dictionary<string, double> _maximumTemperatures = new Dictionary<string, double>();

        /// <summary>
        /// Set true when a monitor loop begins and false only when the loop for the current token
        /// ends.
        /// </summary>
        public bool IsRunning { get; private set; }
        /// <summary>
        /// Sixty minutes, the same length as the hourly period the monitor loop uses for alarm
        /// archiving.
        /// </summary>
        public static TimeSpan AlarmArchiveInterval => TimeSpan.FromMinutes(60);

        /// <summary>
        /// Resolves its services through the service locator. Any exception during lookup or event
        /// wiring is swallowed, which leaves every field not yet assigned at null.
        /// </summary>
        public AcquisitionMonitor(TagStore tagStore, IDatabaseManager database, AlarmManager alarmManager)
        {
            _tagStore = tagStore;
            _database = database;
            _alarmManager = alarmManager;

            try
            {
                _videoService = ServiceLocator.Current.GetInstance<VideoService>();

                _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

                _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
                _assetManagerSettings = _settings.AssetManagerSettings;
                // Both general and alarm setting changes go through OnAlarmSettingsChanged to
                // OnSettingChanged; Dispose removes the same three handlers.
                _settings.SettingChanged += OnAlarmSettingsChanged;
                _settings.AssetManagerSettings.AlarmSettingsChanged += OnAlarmSettingsChanged;
                _settings.DeviceSettings.DeviceConfigurationChanged += OnSettingChanged;
                // Builds the tags and image containers now, so they exist before the first tag or
                // frame arrives.
                OnSettingChanged(this, null);
            }
            catch (Exception)
            {
            }
        }

        public void Start()
        {
            // Disposing the previous source lets Start be called again after Stop. A source still
            // used by a running loop is not disposed, so that loop can keep waiting on its token.
            if (!IsRunning)
            {
                _cancellationSource?.Dispose();
            }

            // Each Start gets a new source, so a stopped loop's token stays cancelled while the
            // new loop waits on a fresh token.
            _cancellationSource = new CancellationTokenSource();
            _cancellationToken = _cancellationSource.Token;

            // From here on the tag store calls OnNext for each tag update.
            _subscription = _tagStore.Subscribe(this);

            if (_videoService != null)
            {
                // Video subscriptions are built here and rebuilt each time the video server
                // changes.
                SetVideoReceiver();
                _videoService.VideoServerChanged += OnVideoServerChanged;
            }

            // The token only prevents the task from starting once cancellation has been requested.
            // After that, the loop checks it on each pass. The loop keeps its own token and
            // subscription, so a later Start does not affect it.
            var token = _cancellationToken;
            var subscription = _subscription;
            // Start returns at once; the loop runs as a task on the default scheduler.
            Task.Factory.StartNew(() => Monitor(token, subscription), token);
        }

        /// <summary>
        /// Only requests cancellation. The loop sees it within its 100 ms wait, or during the 50 ms
        /// pause between images, and then disposes its subscription. Start must have run first,
        /// because the source is created there.
        /// </summary>
        public void Stop()
        {
            _cancellationSource.Cancel();
        }

        /// <summary>
        /// Unknown camera names are ignored. Only the container that is collecting updates at that
        /// moment gets the new display settings.
        /// </summary>
        public void UpdateFrameDisplay(string cameraName, FrameDisplay displaySettings)
        {
            if (_updatingImages.TryGetValue(cameraName, out var displayImage))
            {
                displayImage.FrameDisplay = displaySettings;
            }
        }

        /// <summary>
        /// Runs until the token is cancelled. The periods are read once here, so archive period
        /// changes take effect on the next Start; the defaults are 5 minutes and 30 seconds when
        /// settings are missing.
        /// </summary>
        private void Monitor(CancellationToken token, IDisposable subscription)
        {
            IsRunning = true;

            var slowArchivePeriod = TimeSpan.FromMinutes(_assetManagerSettings?.General.ArchiveSlowPeriod ?? 5);
            var fastArchivePeriod = TimeSpan.FromSeconds(_assetManagerSettings?.General.ArchiveFastPeriod ?? 30);

            try
            {
                while (!token.IsCancellationRequested)
                {
                    // With the default periods, images are archived every 30 seconds while any
                    // alarm is active and every 5 minutes otherwise.
                    var archivePeriod = _alarmManager.InAlarm ? fastArchivePeriod : slowArchivePeriod;

                    if (DateTime.Now - _lastArchiveTime > archivePeriod)
                    {
                        // Swap out the containers so other threads can still access.
                        var swap = _archiveImages;

                        // All new updates will use the new container.
                        _archiveImages = _updatingImages;

                        _updatingImages = swap;

                        // Now we can archive the images. Make certain none of the images
                        // are old.
                        foreach (var image in _archiveImages.Values)
                        {
                            // Skips images not updated since the last archive. A camera that
                            // stopped sending frames keeps its old DateTime, so the same image is
                            // not stored again.
                            if (image.DateTime > _lastArchiveTime)
                            {
                                // FrameData stays null until the first video frame for that camera
                                // arrives.
                                if (image.FrameData != null)
                                {
                                    _database.AddImage(image);
                                    // Short pause between inserts; cancellation ends the wait
                                    // early.
                                    token.WaitHandle.WaitOne(TimeSpan.FromMilliseconds(50));
                                }
                            }
                        }

                        // Taken after the inserts, so the next period is measured from the end of
                        // archiving.
                        _lastArchiveTime = DateTime.Now;
                    }

                    // Runs once an hour, and on the first pass because the field starts at
                    // MinValue.
                    if (DateTime.Now - _lastAlarmArchiveTime > TimeSpan.FromHours(1))
                    {
                        // Builds a Normal record for every configured alarm. Each record is then
                        // replaced by the live state when the alarm manager holds an alarm of the
                        // same name.
                        var potentialAlarms = GetAllAlarms();
                        var alarms = _alarmManager.Alarms;

                        foreach (var potentialAlarm in potentialAlarms)
                        {
                            // The match is an exact string comparison between the live alarm's
                            // Name and the record's Settings text.
                            var alarm = alarms.FirstOrDefault(a =>
                                a.Name == potentialAlarm.Settings);

                            if (alarm == null)
                            {
                                // No live alarm matched, so the record goes in with Normal status
                                // and a NaN temperature.
                                _database.AddAlarm(potentialAlarm);
                            }
                            else
                            {
                                // Area is the ROI index plus one: index -1 (ambient or whole
                                // image) gives 0, ROI index 0 gives 1. Status is Acknowledged or
                                // Active depending on the alarm's flag.
                                _database.AddAlarm(new AlarmArchive
                                {
                                    DateTime = DateTime.Now,
                                    CameraName = alarm.CameraName,
                                    Status = alarm.Acknowledged ? AlarmStatusId.Acknowledged : AlarmStatusId.Active,
                                    Area = (AlarmAreaId)(alarm.RoiIndex + 1),
                                    TemperatureType = alarm.TemperatureType,
                                    Level = alarm.Level,
                                    Temperature = alarm.Temperature,
                                });
                            }
                        }

                        _lastAlarmArchiveTime = DateTime.Now;
                    }

                    // 100 ms between passes; a cancellation request wakes the wait at once.
                    token.WaitHandle.WaitOne(TimeSpan.FromMilliseconds(100));
                }
            }
            catch (Exception error)
            {
                // Any exception ends the loop and is logged; the finally block still runs.
                ErrorLogService.Error(GetType(), "Error shutting down monitor", error, nameof(Monitor));
            }
            finally
            {
                // The loop always disposes the subscription it captured, even after a restart
                // replaced the field.
                subscription?.Dispose();
                // Only the loop for the current token clears the shared field and IsRunning. An
                // older loop that ends after a restart leaves the new run's state as it is.
                if (token == _cancellationToken)
                {
                    _subscription = null;

                    IsRunning = false;
                }
            }
        }

        /// <summary>
        /// For each camera, adds ambient, per-ROI and whole-image level records and one connection
        /// record. It then adds an error record and a warning record per group, and finally four
        /// system records. Only enabled levels appear in the temperature part; the connection,
        /// group and system records are always added.
        /// </summary>
        private List<AlarmArchive> GetAllAlarms()
        {
            var alarms = new List<AlarmArchive>();

            foreach (var camera in _settings.AssetManagerSettings.CameraAlarms)
            {
                var ambientAlarmSettings = camera.CameraAlarms.AmbientAlarms;

                // Ambient settings are already one set of levels, so they go straight to the
                // four-level overload with ROI -1.
                AddAlarms(ambientAlarmSettings, alarms, $"{camera.CameraName} Ambient", camera.CameraName, -1, AlarmTemperatureTypeId.Ambient);

                var roiAlarmSettings = camera.CameraAlarms.RegionAlarms;

                for (var index = 0; index < roiAlarmSettings.Count; index++)
                {
                    // ROI indexes are zero-based but names are one-based, so index 0 gives names
                    // starting "Cam1 ROI1".
                    AddAlarms(roiAlarmSettings[index], alarms, $"{camera.CameraName} ROI{index + 1}", camera.CameraName, index);
                }

                var cameraAlarmSettings = camera.CameraAlarms.ImageAlarms;

                // Whole-image alarms use the bare camera name, giving names such as "Cam1 Minimum
                // Low Alarm".
                AddAlarms(cameraAlarmSettings, alarms, camera.CameraName, camera.CameraName, -1);

                // One connection record per camera, whatever the enabled flags say.
                alarms.Add(new AlarmArchive
                {
                    DateTime = DateTime.Now,
                    CameraName = camera.CameraName,
                    Status = AlarmStatusId.Normal,
                    Area = AlarmAreaId.Overview,
                    TemperatureType = AlarmTemperatureTypeId.ConnectionState,
                    Level = AlarmLevelId.HighAlarm,
                    Temperature = double.NaN,
                    Settings = $"{camera.CameraName} Connection",
                });
            }

            // Two state records per group, named from the group name and the AlarmManager
            // suffixes.
            foreach (var group in _settings.AssetManagerSettings.Groups)
            {
                alarms.Add(new AlarmArchive
                {
                    DateTime = DateTime.Now,
                    CameraName = group.Name,
                    Status = AlarmStatusId.Normal,
                    Area = AlarmAreaId.Overview,
                    TemperatureType = AlarmTemperatureTypeId.GroupErrorState,
                    Level = AlarmLevelId.HighAlarm,
                    Temperature = double.NaN,
                    Settings = $"{group.Name} {AlarmManager.GroupErrorName}",
                });

                alarms.Add(new AlarmArchive
                {
                    DateTime = DateTime.Now,
                    CameraName = group.Name,
                    Status = AlarmStatusId.Normal,
                    Area = AlarmAreaId.Overview,
                    TemperatureType = AlarmTemperatureTypeId.GroupWarningState,
                    Level = AlarmLevelId.HighAlarm,
                    Temperature = double.NaN,
                    Settings = $"{group.Name} {AlarmManager.GroupWarningName}",
                });
            }

            // System-wide error, warning and camera-count records use the fixed camera name
            // "System".
            alarms.Add(new AlarmArchive
            {
                DateTime = DateTime.Now,
                CameraName = "System",
                Status = AlarmStatusId.Normal,
                Area = AlarmAreaId.Overview,
                TemperatureType = AlarmTemperatureTypeId.SystemErrorState,
                Level = AlarmLevelId.HighAlarm,
                Temperature = double.NaN,
                Settings = AlarmManager.SystemErrorName,
            });

            alarms.Add(new AlarmArchive
            {
                DateTime = DateTime.Now,
                CameraName = "System",
                Status = AlarmStatusId.Normal,
                Area = AlarmAreaId.Overview,
                TemperatureType = AlarmTemperatureTypeId.SystemWarningState,
                Level = AlarmLevelId.HighAlarm,
                Temperature = double.NaN,
                Settings = AlarmManager.SystemWarningName,
            });

            alarms.Add(new AlarmArchive
            {
                DateTime = DateTime.Now,
                CameraName = "System",
                Status = AlarmStatusId.Normal,
                Area = AlarmAreaId.Overview,
                TemperatureType = AlarmTemperatureTypeId.NumberOfCamerasInGroups,
                Level = AlarmLevelId.HighAlarm,
                Temperature = double.NaN,
                Settings = AlarmManager.CameraCountErrorName,
            });

            alarms.Add(new AlarmArchive
            {
                DateTime = DateTime.Now,
                CameraName = "System",
                Status = AlarmStatusId.Normal,
                Area = AlarmAreaId.Overview,
                TemperatureType = AlarmTemperatureTypeId.NumberOfCamerasInGroups,
                Level = AlarmLevelId.HighAlarm,
                Settings = AlarmManager.CameraCountWarningName,
            });

            return alarms;
        }

        /// <summary>
        /// Expands one region's settings into the four measures, appending Minimum, Mean, Maximum
        /// or RoC to the name.
        /// </summary>
        private void AddAlarms(AssetManagerRegionAlarmsSettings alarmSettings, List<AlarmArchive> alarms, string alarmName, string cameraName, int roiIndex)
        {
            AddAlarms(alarmSettings.MinimumAlarms, alarms, $"{alarmName} Minimum", cameraName, roiIndex, AlarmTemperatureTypeId.Minimum);
            AddAlarms(alarmSettings.MeanAlarms, alarms, $"{alarmName} Mean", cameraName, roiIndex, AlarmTemperatureTypeId.Mean);
            AddAlarms(alarmSettings.MaximumAlarms, alarms, $"{alarmName} Maximum", cameraName, roiIndex, AlarmTemperatureTypeId.Maximum);
            AddAlarms(alarmSettings.RateOfChangeAlarms, alarms, $"{alarmName} RoC", cameraName, roiIndex, AlarmTemperatureTypeId.RateOfChange);
        }

        /// <summary>
        /// Expands one measure into its four levels, appending Low Alarm, Low Warning, High Warning
        /// or High Alarm to the name.
        /// </summary>
        private void AddAlarms(AssetManagerTemperatureAlarmsSettings alarmSettings, List<AlarmArchive> alarms, string alarmName, string cameraName, int roiIndex, AlarmTemperatureTypeId type)
        {
            AddAlarm(alarmSettings.LowAlarm, alarms, $"{alarmName} Low Alarm", cameraName, roiIndex, type, AlarmLevelId.LowAlarm);
            AddAlarm(alarmSettings.LowWarning, alarms, $"{alarmName} Low Warning", cameraName, roiIndex, type, AlarmLevelId.LowWarning);
            AddAlarm(alarmSettings.HighWarning, alarms, $"{alarmName} High Warning", cameraName, roiIndex, type, AlarmLevelId.HighWarning);
            AddAlarm(alarmSettings.HighAlarm, alarms, $"{alarmName} High Alarm", cameraName, roiIndex, type, AlarmLevelId.HighAlarm);
        }

        /// <summary>
        /// Disabled levels add nothing. For example, ROI index 1 with an enabled High Warning on
        /// Mean gives "Cam1 ROI2 Mean High Warning" with Area value 2.
        /// </summary>
        private void AddAlarm(AssetManagerLevelAlarmSettings alarmSettings, List<AlarmArchive> alarms, string alarmName, string cameraName, int roiIndex, AlarmTemperatureTypeId type, AlarmLevelId level)
        {
            if (!alarmSettings.IsEnabled)
            {
                return;
            }

            alarms.Add(new AlarmArchive
            {
                DateTime = DateTime.Now,
                CameraName = cameraName,
                Status = AlarmStatusId.Normal,
                Area = (AlarmAreaId)(roiIndex + 1),
                TemperatureType = type,
                Level = level,
                Temperature = double.NaN,
                Settings = alarmName,
            });
        }

        /// <summary>
        /// name is the tag name after any ROI prefix was removed, matched against member names
        /// taken with nameof; other names are ignored. roiIndex is -1 for camera-level tags.
        /// archiveImage is null when the camera has no image container, and then only the alarms
        /// are updated.
        /// </summary>
        private void OnCameraTagUpdate(AssetManagerCameraAlarmConfiguration alarmConfig, int cameraIndex, int roiIndex, string name,
            Tag tag)
        {
            var cameraName = alarmConfig.CameraName;
            var settings = alarmConfig.CameraAlarms;

            if (!_updatingImages.TryGetValue(cameraName, out var archiveImage))
            {
                archiveImage = null;
            }

            switch (name)
            {
                // The tag's boolean value sets the connection alarm named "{camera} Connection".
                case nameof(CameraBase.IsConnected):
                    {
                        var alarmName = $"{cameraName} Connection";
                        _alarmManager.UpdateConnectionAlarm(alarmName, cameraName, tag.GetValue<bool>());
                        break;
                    }
                // Camera temperature is checked against the ambient alarms with ROI -1.
                case nameof(CameraDeviceTagId.CameraTemperature):
                    {
                        var alarmSettings = settings.AmbientAlarms;

                        var temperature = tag.GetValue<TimedDouble>().Value;

                        if (archiveImage != null)
                        {
                            archiveImage.AmbientTemperature = temperature;
                        }

                        var status = EvaluateTemperatureAlarms(alarmSettings, temperature);

                        var alarmName = $"{cameraName} Ambient";

                        _alarmManager.UpdateTemperatureAlarm(alarmName, new AlarmInfo(alarmName, cameraIndex, cameraName, -1,
                            AlarmTemperatureTypeId.Ambient, status, temperature));
                        break;
                    }
                // Whole-image minimum: stored on the image and checked against the image minimum
                // alarms.
                case nameof(CameraDeviceTagId.FrameMin):
                    {
                        var alarmSettings = settings.ImageAlarms.MinimumAlarms;

                        var temperature = tag.GetValue<TimedDouble>().Value;

                        if (archiveImage != null)
                        {
                            archiveImage.Image.MinimumTemperature = temperature;
                        }

                        var status = EvaluateTemperatureAlarms(alarmSettings, temperature);
                            
                        var alarmName = $"{cameraName} Minimum";

                        _alarmManager.UpdateTemperatureAlarm(alarmName, new AlarmInfo(alarmName, cameraIndex, cameraName, -1,
                            AlarmTemperatureTypeId.Minimum, status, temperature));

                        break;
                    }
                case nameof(DalneTec.DALTATO.Common.AlarmParameter.Min):
                    {
                        // Measurement could come in before the cameras configuration is updated
                        if (roiIndex >= settings.RegionAlarms.Count) break;

                        var alarmSettings = settings.RegionAlarms[roiIndex].MinimumAlarms;

                        var temperature = tag.GetValue<TimedDouble>().Value;

                        if (archiveImage != null)
                        {
                            archiveImage.Roi[roiIndex].MinimumTemperature = temperature;
                        }

                        var status = EvaluateTemperatureAlarms(alarmSettings, temperature);
                            
                        var alarmName = $"{cameraName} ROI{roiIndex + 1} Minimum";

                        _alarmManager.UpdateTemperatureAlarm(alarmName, new AlarmInfo(alarmName, cameraIndex, cameraName, roiIndex,
                            AlarmTemperatureTypeId.Minimum, status, temperature));

                        break;
                    }
                // Whole-image mean: stored on the image and checked against the image mean alarms.
                case nameof(CameraDeviceTagId.FrameMean):
                    {
                        var alarmSettings = settings.ImageAlarms.MeanAlarms;

                        var temperature = tag.GetValue<TimedDouble>().Value;

                        if (archiveImage != null)
                        {
                            archiveImage.Image.MeanTemperature = temperature;
                        }

                        var status = EvaluateTemperatureAlarms(alarmSettings, temperature);
                            
                        var alarmName = $"{cameraName} Mean";

                        _alarmManager.UpdateTemperatureAlarm(alarmName, new AlarmInfo(alarmName, cameraIndex, cameraName, -1,
                            AlarmTemperatureTypeId.Mean, status, temperature));

                        break;
                    }
                case nameof(DalneTec.DALTATO.Common.AlarmParameter.Mean):
                    {
                        // Measurement could come in before the cameras configuration is updated
                        if (roiIndex >= settings.RegionAlarms.Count) break;

                        var alarmSettings = settings.RegionAlarms[roiIndex].MeanAlarms;

                        var temperature = tag.GetValue<TimedDouble>().Value;

                        if (archiveImage != null)
                        {
                            archiveImage.Roi[roiIndex].MeanTemperature = temperature;
                        }

                        var status = EvaluateTemperatureAlarms(alarmSettings, temperature);

                        var alarmName = $"{cameraName} ROI{roiIndex + 1} Mean";

                        _alarmManager.UpdateTemperatureAlarm(alarmName, new AlarmInfo(alarmName, cameraIndex, cameraName, roiIndex,
                            AlarmTemperatureTypeId.Mean, status, temperature));

                        break;
                    }
                // Whole-image maximum runs through these steps: check the maximum alarms, feed the
                // timed value to the calculator, check the rate-of-change alarms, store both
                // values on the image, then publish the hottest camera.
                case nameof(CameraDeviceTagId.FrameMax):
                    {
                        var alarmSettings = settings.ImageAlarms.MaximumAlarms;

                        var tagValue = tag.GetValue<TimedDouble>();
                                
                        var temperature = tagValue.Value;

                        var status = EvaluateTemperatureAlarms(alarmSettings, temperature);

                        var alarmName = $"{cameraName} Maximum";

                        _alarmManager.UpdateTemperatureAlarm(alarmName, new AlarmInfo(alarmName, cameraIndex, cameraName, -1,
                            AlarmTemperatureTypeId.Maximum, status, temperature));

                        // The calculator is keyed by the maximum alarm name, so every camera and
                        // every ROI keeps its own history.
                        if (!_calculators.TryGetValue(alarmName, out var calculator))
                        {
                            calculator = new RateOfChangeCalculator(TimeSpan.FromSeconds(_assetManagerSettings.General.RateOfChangedPeriod));
                            _calculators.Add(alarmName, calculator);
                        }

                        calculator.AddValue(tagValue);

                        var rocValue = calculator.RateOfChange;

                        // The same variable now holds the rate-of-change alarm name.
                        alarmName = $"{cameraName} RoC";

                        status = EvaluateTemperatureAlarms(settings.ImageAlarms.RateOfChangeAlarms, rocValue);

                        _alarmManager.UpdateTemperatureAlarm(alarmName, new AlarmInfo(alarmName, cameraIndex, cameraName, -1,
                            AlarmTemperatureTypeId.RateOfChange, status, rocValue));

                        if (archiveImage != null)
                        {
                            archiveImage.Image.MaximumTemperature = temperature;
                            archiveImage.Image.MaximumTemperatureRateOfChange = rocValue;
                        }

                        // Keeps only the latest maximum per camera, so the hottest search below
                        // compares current values.
                        if (_maximumTemperatures.ContainsKey(cameraName))
                        {
                            _maximumTemperatures[cameraName] = temperature;
                        }
                        else
                        {
                            _maximumTemperatures.Add(cameraName, temperature);
                        }

                        // Starts at negative infinity so any finite value wins. NaN values never
                        // win, because comparisons with NaN are false; if every value is NaN the
                        // name stays empty.
                        var hottestValue = double.NegativeInfinity;
                        var hottestName = string.Empty;

                        foreach (var pair in _maximumTemperatures)
                        {
                            if (pair.Value > hottestValue)
                            {
                                hottestValue = pair.Value;
                                hottestName = pair.Key;
                            }
                        }

                        // Published after every FrameMax update; skipped when the event aggregator
                        // could not be resolved.
                        _eventAggregator?.GetEvent<MaximumTemperatureEvent>()
                            .Publish(new MaximumTemperatureStatus(hottestName, hottestValue));

                        break;
                    }
                case nameof(DalneTec.DALTATO.Common.AlarmParameter.Max):
                    {
                        // Measurement could come in before the cameras configuration is updated
                        if (roiIndex >= settings.RegionAlarms.Count) break;

                        var alarmSettings = settings.RegionAlarms[roiIndex].MaximumAlarms;

                        var tagValue = tag.GetValue<TimedDouble>();

                        var temperature = tagValue.Value;

                        var status = EvaluateTemperatureAlarms(alarmSettings, temperature);

                        var alarmName = $"{cameraName} ROI{roiIndex + 1} Maximum";

                        _alarmManager.UpdateTemperatureAlarm(alarmName, new AlarmInfo(alarmName, cameraIndex, cameraName, roiIndex,
                            AlarmTemperatureTypeId.Maximum, status, temperature));

                        if (!_calculators.TryGetValue(alarmName, out var calculator))
                        {
                            calculator = new RateOfChangeCalculator(TimeSpan.FromSeconds(_assetManagerSettings.General.RateOfChangedPeriod));
                            _calculators.Add(alarmName, calculator);
                        }

                        calculator.AddValue(tagValue);

                        var rocValue = calculator.RateOfChange;

                        // Writes the ROI rate to the camera-level "{camera} RoC" tag. Each ROI
                        // writes the same tag, so the last ROI processed wins. The third argument
                        // is false when the rate is NaN.
                        _tagStore.UpdateTag(new TagId(_deviceName, $"{cameraName} RoC"), new TimedDouble(rocValue, DateTime.Now, !double.IsNaN(rocValue)));

                        alarmName = $"{cameraName} ROI{roiIndex + 1} RoC";

                        // ROI rate-of-change alarms come from the same region's settings as its
                        // maximum.
                        status = EvaluateTemperatureAlarms(settings.RegionAlarms[roiIndex].RateOfChangeAlarms, rocValue);

                        _alarmManager.UpdateTemperatureAlarm(alarmName, new AlarmInfo(alarmName, cameraIndex, cameraName, roiIndex,
                            AlarmTemperatureTypeId.RateOfChange, status, rocValue));

                        if (archiveImage != null)
                        {
                            archiveImage.Roi[roiIndex].MaximumTemperature = temperature;
                            archiveImage.Roi[roiIndex].MaximumTemperatureRateOfChange = rocValue;
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Each enabled level is checked on its own with a strict comparison. With HighWarning 80
        /// and HighAlarm 100, a reading of 90 sets only the warning, and exactly 100 still sets
        /// only the warning. A NaN reading sets no flag.
        /// </summary>
        public static AlarmStatus EvaluateTemperatureAlarms(AssetManagerTemperatureAlarmsSettings settings,
            double temperature)
        {
            var lowAlarm = settings.LowAlarm.IsEnabled && temperature < settings.LowAlarm.Level;
            var lowWarning = settings.LowWarning.IsEnabled && temperature < settings.LowWarning.Level;
            var highWarning = settings.HighWarning.IsEnabled && temperature > settings.HighWarning.Level;
            var highAlarm = settings.HighAlarm.IsEnabled && temperature > settings.HighAlarm.Level;

            return new AlarmStatus(lowAlarm, lowWarning, highWarning, highAlarm);
        }

        /// <summary>
        /// Disposes the old subscriptions first, so rebuilding never leaves this observer
        /// subscribed twice. Devices with no receiver are skipped.
        /// </summary>
        private void SetVideoReceiver()
        {
            foreach (var receiver in _videoReceivers)
            {
                receiver?.Dispose();
            }

            _videoReceivers.Clear();

            foreach (var d in _settings.DeviceSettings.Devices)
            {
                var receiver = _videoService.GetVideoReceiver(d.DeviceName);
                if (receiver != null)
                {
                    _videoReceivers.Add(receiver.SubscribeObserver(this));
                }
            }
        }

        private void OnVideoServerChanged(object sender, VideoServerChangedEventArgs e)
        {
            SetVideoReceiver();
        }

        /// <summary>
        /// Adapts the general event signature to OnSettingChanged, which ignores its arguments.
        /// </summary>
        private void OnAlarmSettingsChanged(object sender, EventArgs e)
        {
            OnSettingChanged(null, null);
        }

        /// <summary>
        /// Tags are removed and re-added on every call. The image containers are rebuilt only when
        /// the configured device names differ from the archive container's keys. A rebuild clears
        /// both dictionaries, so image data not yet archived is lost.
        /// </summary>
        private void OnSettingChanged(object sender, DeviceConfigurationChangedEventArgs e)
        {
            // Clear out old tag names
            var tagCreator = ServiceLocator.Current.GetInstance<TagCreator>();
            foreach (var tagName in _tagNames)
            {
                tagCreator.RemoveTag(new TagId(_deviceName, tagName));
            }

            // Fill in new tag names
            AddTags();

            var cameraNames = _settings.DeviceSettings.Devices.Select(d => d.DeviceName).ToList();
            // A different count forces a rebuild. Equal counts still rebuild if any name is
            // missing; for example, devices {A, B} against archive keys {A, C} rebuild because B
            // is absent.
            var requiresNewCameras = cameraNames.Count != _archiveImages.Count;

            if (!requiresNewCameras)
            {
                foreach (var name in cameraNames)
                {
                    if (!_archiveImages.ContainsKey(name))
                    {
                        requiresNewCameras = true;
                        break;
                    }
                }
            }

            if (!requiresNewCameras)
            {
                return;
            }

            var deviceService = ServiceLocator.Current.GetInstance<DeviceService>();

            _cameras.Clear();
            _updatingImages.Clear();
            _archiveImages.Clear();

            foreach (var name in cameraNames)
            {
                // Only devices that are cameras get containers. Width and height come from
                // elements 0 and 1 of the camera resolution.
                if (deviceService.GetDevice(name) is CameraBase camera)
                {
                    _cameras.TryAdd(camera.Name, camera);
                    // Separate objects for the updating and archive sides, so the loop's swap
                    // always has two distinct containers.
                    _updatingImages.TryAdd(camera.Name, new ImageArchive
                    {
                        CameraName = name,
                        Width = camera.GetCameraResolution()[0],
                        Height = camera.GetCameraResolution()[1],
                    });
                    _archiveImages.TryAdd(camera.Name, new ImageArchive
                    {
                        CameraName = name,
                        Width = camera.GetCameraResolution()[0],
                        Height = camera.GetCameraResolution()[1],
                    });
                }
            }
        }

        /// <summary>
        /// Creates read-only boolean tags for the system and group states and the enabled
        /// temperature levels, plus a numeric RoC tag per camera. Each name is recorded in
        /// _tagNames so it can be removed later. Every boolean tag uses the same argument pattern.
        /// </summary>
        private void AddTags()
        {
            var tagCreator = ServiceLocator.Current.GetInstance<TagCreator>();

            string tagName;

            tagName = AlarmManager.SystemErrorName;
            tagCreator.AddTag(new TagId(_deviceName, tagName), tagName, (bool?) false, (bool?) true, (bool?) false, TagAccess.Read, TagStatus.DataTag, true, true);
            _tagNames.Add(tagName);

            tagName = AlarmManager.SystemWarningName;
            tagCreator.AddTag(new TagId(_deviceName, tagName), tagName, (bool?) false, (bool?) true, (bool?) false, TagAccess.Read, TagStatus.DataTag, true, true);
            _tagNames.Add(tagName);

            tagName = AlarmManager.CameraCountErrorName;
            tagCreator.AddTag(new TagId(_deviceName, tagName), tagName, (bool?) false, (bool?) true, (bool?) false, TagAccess.Read, TagStatus.DataTag, true, true);
            _tagNames.Add(tagName);

            tagName = AlarmManager.CameraCountWarningName;
            tagCreator.AddTag(new TagId(_deviceName, tagName), tagName, (bool?) false, (bool?) true, (bool?) false, TagAccess.Read, TagStatus.DataTag, true, true);
            _tagNames.Add(tagName);

            foreach (var group in _assetManagerSettings.Groups)
            {
                tagName = $"{group.Name} {AlarmManager.GroupErrorName}";
                tagCreator.AddTag(new TagId(_deviceName, tagName), tagName, (bool?)false, (bool?)true, (bool?)false, TagAccess.Read, TagStatus.DataTag, true, true);
                _tagNames.Add(tagName);

                tagName = $"{group.Name} {AlarmManager.GroupWarningName}";
                tagCreator.AddTag(new TagId(_deviceName, tagName), tagName, (bool?)false, (bool?)true, (bool?)false, TagAccess.Read, TagStatus.DataTag, true, true);
                _tagNames.Add(tagName);
            }

            foreach (var camera in _assetManagerSettings.CameraAlarms)
            {
                var cameraName = camera.CameraName;

                tagName = $"{cameraName} RoC";
                // The RoC tag starts at 0 with its flag false, and its range runs from -2000 to
                // 2000.
                tagCreator.AddTag(new TagId(_deviceName, tagName), tagName, new TimedDouble(0, DateTime.Now, false), 
                    new TimedDouble(-2000), new TimedDouble(2000), TagAccess.Read, TagStatus.DataTag, true, true);
                _tagNames.Add(tagName);

                // Tag names follow the same naming scheme as the alarm names built in
                // GetAllAlarms.
                AddTemperatureAlarmTags(tagCreator, $"{cameraName} Ambient", camera.CameraAlarms.AmbientAlarms);

                AddTemperatureAlarmTags(tagCreator, $"{cameraName} Minimum", camera.CameraAlarms.ImageAlarms.MinimumAlarms);
                AddTemperatureAlarmTags(tagCreator, $"{cameraName} Mean", camera.CameraAlarms.ImageAlarms.MeanAlarms);
                AddTemperatureAlarmTags(tagCreator, $"{cameraName} Maximum", camera.CameraAlarms.ImageAlarms.MaximumAlarms);
                AddTemperatureAlarmTags(tagCreator, $"{cameraName} RoC", camera.CameraAlarms.ImageAlarms.RateOfChangeAlarms);

                // One set of four measures per configured ROI, named with one-based ROI numbers.
                for (var index = 0; index < camera.CameraAlarms.RegionAlarms.Count; index++)
                {
                    AddTemperatureAlarmTags(tagCreator, $"{cameraName} ROI{index + 1} Minimum", camera.CameraAlarms.RegionAlarms[index].MinimumAlarms);
                    AddTemperatureAlarmTags(tagCreator, $"{cameraName} ROI{index + 1} Mean", camera.CameraAlarms.RegionAlarms[index].MeanAlarms);
                    AddTemperatureAlarmTags(tagCreator, $"{cameraName} ROI{index + 1} Maximum", camera.CameraAlarms.RegionAlarms[index].MaximumAlarms);
                    AddTemperatureAlarmTags(tagCreator, $"{cameraName} ROI{index + 1} RoC", camera.CameraAlarms.RegionAlarms[index].RateOfChangeAlarms);
                }
            }
        }

        /// <summary>
        /// Adds one boolean tag per enabled level, named the same way as the records built in
        /// AddAlarm.
        /// </summary>
        private void AddTemperatureAlarmTags(TagCreator tagCreator, string alarmName, AssetManagerTemperatureAlarmsSettings settings)
        {
            if (settings.LowAlarm.IsEnabled)
            {
                var tagName = $"{alarmName} Low Alarm";
                tagCreator.AddTag(new TagId(_deviceName, tagName), tagName, (bool?) false, (bool?) true, (bool?) false, TagAccess.Read,
                    TagStatus.DataTag, true, true);
                _tagNames.Add(tagName);
            }

            if (settings.LowWarning.IsEnabled)
            {
                var tagName = $"{alarmName} Low Warning";
                tagCreator.AddTag(new TagId(_deviceName, tagName), tagName, (bool?) false, (bool?) true, (bool?) false, TagAccess.Read,
                    TagStatus.DataTag, true, true);
                _tagNames.Add(tagName);
            }

            if (settings.HighWarning.IsEnabled)
            {
                var tagName = $"{alarmName} High Warning";
                tagCreator.AddTag(new TagId(_deviceName, tagName), tagName, (bool?) false, (bool?) true, (bool?) false, TagAccess.Read,
                    TagStatus.DataTag, true, true);
                _tagNames.Add(tagName);
            }

            if (settings.HighAlarm.IsEnabled)
            {
                var tagName = $"{alarmName} High Alarm";
                tagCreator.AddTag(new TagId(_deviceName, tagName), tagName, (bool?) false, (bool?) true, (bool?) false, TagAccess.Read,
                    TagStatus.DataTag, true, true);
                _tagNames.Add(tagName);
            }
        }

        /// <summary>
        /// serverName is used as the camera key, and frames from unknown cameras are ignored. The
        /// pixel position comes from a flat index; for example, width 640 and MaxIndex 1300 give X
        /// 20 and Y 2.
        /// </summary>
        public void OnVideoUpdate(string serverName, ImageFrame imageFrame)
        {
            if (!_updatingImages.TryGetValue(serverName, out var archiveImage))
            {
                return;
            }

            archiveImage.DateTime = DateTime.Now;

            archiveImage.Image.MaximumTemperaturePixelX = imageFrame.MetaData.MaxIndex % archiveImage.Width;
            archiveImage.Image.MaximumTemperaturePixelY = imageFrame.MetaData.MaxIndex / archiveImage.Width;

            if (_cameras.TryGetValue(archiveImage.CameraName, out var camera))
            {
                var rois = camera.RoiConfiguration.Rois.ToList();

                // Handles at most four ROIs. A negative index leaves the ROI's previous pixel
                // position unchanged.
                for (var index = 0; index < Math.Min(4, rois.Count); index++)
                {
                    var maxIndex = rois[index].MetaData.MaxIndex;
                    if (maxIndex >= 0)
                    {
                        archiveImage.Roi[index].MaximumTemperaturePixelX = maxIndex % archiveImage.Width;
                        archiveImage.Roi[index].MaximumTemperaturePixelY = maxIndex / archiveImage.Width;
                    }
                }
            }

            // The archive holds a new ImageFrame built from the incoming one; FrameData being set
            // is what lets the loop store this image.
            archiveImage.FrameData = new ImageFrame(imageFrame);

            // Receiving a frame marks a disconnected camera as connected again.
            if (_alarmManager.GetCameraAlarmStatus(archiveImage.CameraName).State == CameraAlarmStatus.Status.Disconnected)
            {
                var alarmName = $"{archiveImage.CameraName} Connection";
                _alarmManager.UpdateConnectionAlarm(alarmName, archiveImage.CameraName, true);
            }
        }

        /// <summary>
        /// Tags from devices with no alarm configuration are ignored. The camera index is the
        /// configuration's position in the CameraAlarms list.
        /// </summary>
        public void OnNext(Tag value)
        {
            var name = value.Id.DeviceName;
            var tagName = value.Id.TagName;

            var alarmConfiguration = _assetManagerSettings.CameraAlarms
                .FirstOrDefault(c => c.CameraName == name);

            if (alarmConfiguration != null)
            {
                var index = _assetManagerSettings.CameraAlarms.IndexOf(alarmConfiguration);

                var roiIndex = -1;

                // Reads a single digit after the "PCROI" prefix and strips the prefix and digit;
                // for example, "PCROI2Max" gives ROI index 1 and name "Max".
                if (tagName.StartsWith("PCROI"))
                {
                    roiIndex = int.Parse(tagName.Substring("PCROI".Length, 1)) - 1;
                    tagName = tagName.Substring("PCROI".Length + 1);
                }

                OnCameraTagUpdate(alarmConfiguration, index, roiIndex, tagName, value);
            }
        }

        /// <summary>
        /// Tag store errors are ignored.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        /// <summary>
        /// Completion of the tag stream is ignored.
        /// </summary>
        public void OnCompleted()
        {
        }

        /// <summary>
        /// Calls the disposing overload and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed resources are released only when isDisposing is true: the subscription, the
        /// video receivers, the cancellation source and the database. The settings handlers are
        /// removed in either case. The database passed to the constructor is disposed here when it
        /// is disposable, so callers must not use it afterwards.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            if (_alreadyDisposed)
            {
                return;
            }

            if (isDisposing)
            {
                _subscription?.Dispose();
                _subscription = null;

                foreach (var receiver in _videoReceivers)
                {
                    receiver.Dispose();
                }
                _videoReceivers?.Clear();
                if (_videoService != null)
                {
                    _videoService.VideoServerChanged -= OnVideoServerChanged;
                }

                // Setting the field to null means a later Start skips disposing it and creates a
                // fresh source.
                _cancellationSource?.Dispose();
                _cancellationSource = null;

                if (_database is IDisposable disposableDatabase)
                {
                    disposableDatabase.Dispose();
                }
            }

            if (_settings != null)
            {
                _settings.AssetManagerSettings.AlarmSettingsChanged -= OnAlarmSettingsChanged;
                _settings.DeviceSettings.DeviceConfigurationChanged -= OnSettingChanged;
                _settings.SettingChanged -= OnAlarmSettingsChanged;
            }

            _alreadyDisposed = true;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DalneTec.Common;
using DalneTec.Common.Settings.AssetMonitor;
using DalneTec.Database.AssetMonitor;
using DalneTec.Database.AssetMonitor.Model;
using DalneTec.Tags;
using CommonServiceLocator;
using Prism.Events;

namespace DalneTec.Processors.Applications.AssetMonitor.Alarms
{
    /// <summary>
    /// Holds active and unacknowledged alarms, mirrors each to a tag, an archive row and an
    /// AlarmEvent, and tracks one status per camera.
    /// </summary>
    public class AlarmManager
    {
        private readonly TagStore _tagStore;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDatabaseManager _database;
        private readonly SettingsBase _settings;

        private const string _deviceName = "Asset Monitor";

        private readonly List<AssetMonitorAlarm> _alarms = new List<AssetMonitorAlarm>();
        private readonly Dictionary<string, CameraAlarmStatus> _cameraStates = new Dictionary<string, CameraAlarmStatus>();
        private readonly object _syncObj = new object();

        public AlarmManager(TagStore tagStore, IDatabaseManager database)
        {
            _tagStore = tagStore;
            _database = database;

            // If the service locator cannot supply these, both stay null; events are then skipped,
            // but the system roll-up will throw on the settings.
            try
            {
                _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
                _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Wraps a copy of the list taken under the lock, so it can be enumerated while alarms
        /// are added or removed.
        /// </summary>
        public ReadOnlyCollection<AssetMonitorAlarm> Alarms
        {
            get
            {
                lock (_syncObj)
                {
                    return new ReadOnlyCollection<AssetMonitorAlarm>(_alarms.ToList());
                }
            }
        }

        public bool InAlarm
        {
            get
            {
                lock (_syncObj)
                {
                    // An alarm counts here only while active; acknowledged but active alarms still
                    // count.
                    return _alarms.Any(a => a.Active);
                }
            }
        }

        public static string SystemErrorName => "System Error";
        public static string SystemWarningName => "System Warning";
        public static string CameraCountErrorName => "Warning Count Error";
        public static string CameraCountWarningName => "Warning Count Warning";
        public static string GroupErrorName => "Group Error";
        public static string GroupWarningName => "Group Warning";

        /// <summary>
        /// A disconnection raises one connection alarm per name; reconnecting deactivates it,
        /// leaving it until it is also acknowledged.
        /// </summary>
        public void UpdateConnectionAlarm(string name, string cameraName, bool isConnected)
        {
            // The look-up and the add share one lock, so concurrent updates add one alarm per name.
            AssetMonitorAlarm alarm, added = null;
            lock (_syncObj)
            {
                alarm = _alarms.FirstOrDefault(a => a.Name == name && a.Active);
                if (!isConnected && alarm == null)
                {
                    added = new AssetMonitorAlarm(name, cameraName, -1, 
                                                  AlarmTemperatureTypeId.Connection, 
                                                  AlarmLevelId.Alarm, Double.NaN);
                    _alarms.Add(added);
                }
            }
            if (added != null)
            {
                _eventAggregator?.GetEvent<AlarmEvent>().Publish(added);

                UpdateCameraState(cameraName, CameraAlarmStatus.Status.Disconnected);
            }
            else if (isConnected)
            {
                bool hasAlarms;
                lock (_syncObj)
                {
                    alarm?.Deactivate();
                    hasAlarms = _alarms.Any(a => a.CameraName == cameraName && a.Active);
                }
                // Publishes even when no connection alarm was active, in which case the payload is
                // null.
                _eventAggregator?.GetEvent<AlarmEvent>().Publish(alarm);

                UpdateCameraState(cameraName, hasAlarms ? CameraAlarmStatus.Status.Alarm : CameraAlarmStatus.Status.Connected);
            }

            UpdateSystemAndGroupAlarms();

            ClearCompletedAlarms();
        }

        /// <summary>
        /// Each of the four levels is checked independently under the name plus a suffix; an alarm
        /// is only added when none with that name is active, so repeats do not duplicate.
        /// </summary>
        public void UpdateTemperatureAlarm(string name, AlarmInfo info)
        {
            lock (_syncObj)
            {
                var alarmName = name + " Low Alarm";
                var alarm = _alarms.FirstOrDefault(a => a.Name == alarmName && a.Active);
                if (info.Status.IsLowAlarm && alarm == null)
                {
                    AddAlarm(info, new AssetMonitorAlarm(alarmName, info.CameraName, info.RoiIndex, 
                                                         info.TemperatureType, AlarmLevelId.LowAlarm, info.Temperature));
                }
                else if (!info.Status.IsLowAlarm)
                {
                    DeactivateAlarm(info, alarm);
                }

                alarmName = name + " Low Warning";
                alarm = _alarms.FirstOrDefault(a => a.Name == alarmName && a.Active);
                if (info.Status.IsLowWarning && alarm == null)
                {
                    AddAlarm(info, new AssetMonitorAlarm(alarmName, info.CameraName, info.RoiIndex,
                                                         info.TemperatureType, AlarmLevelId.LowWarning, info.Temperature));
                }
                else if (!info.Status.IsLowWarning)
                {
                    DeactivateAlarm(info, alarm);
                }

                alarmName = name + " High Warning";
                alarm = _alarms.FirstOrDefault(a => a.Name == alarmName && a.Active);
                if (info.Status.IsHighWarning && alarm == null)
                {
                    AddAlarm(info, new AssetMonitorAlarm(alarmName, info.CameraName, info.RoiIndex,
                                                         info.TemperatureType, AlarmLevelId.Warning, info.Temperature));
                }
                else if (!info.Status.IsHighWarning)
                {
                    DeactivateAlarm(info, alarm);
                }

                alarmName = name + " High Alarm";
                alarm = _alarms.FirstOrDefault(a => a.Name == alarmName && a.Active);
                if (info.Status.IsHighAlarm && alarm == null)
                {
                    AddAlarm(info, new AssetMonitorAlarm(alarmName, info.CameraName, info.RoiIndex,
                                                         info.TemperatureType, AlarmLevelId.Alarm, info.Temperature));
                }
                else if (!info.Status.IsHighAlarm)
                {
                    DeactivateAlarm(info, alarm);
                }
            }

            ClearCompletedAlarms();
        }

        /// <summary>
        /// Acknowledgement alone does not remove an alarm; it is removed only once it is both
        /// inactive and acknowledged.
        /// </summary>
        public void AcknowledgeAllAlarms()
        {
            lock (_syncObj)
            {
                foreach (var alarm in _alarms.Where(a => !a.Acknowledged))
                {
                    Acknowledge(alarm);
                }
            }

            ClearCompletedAlarms();
        }

        public void AcknowledgeAlarmsForCamera(string cameraName)
        {
            lock (_syncObj)
            {
                foreach (var alarm in _alarms.Where(a => !a.Acknowledged && a.CameraName == cameraName))
                {
                    Acknowledge(alarm);
                }
            }

            ClearCompletedAlarms();
        }

        public void AcknowledgeAlarm(string name)
        {
            lock (_syncObj)
            {
                foreach (var alarm in _alarms.Where(a => !a.Acknowledged && a.Name == name))
                {
                    Acknowledge(alarm);
                }
            }

            ClearCompletedAlarms();
        }

        /// <summary>
        /// A camera with no recorded state is reported as in alarm, not OK.
        /// </summary>
        public CameraAlarmStatus GetCameraAlarmStatus(string cameraName)
        {
            lock (_syncObj)
            {
                return _cameraStates.ContainsKey(cameraName) ? _cameraStates[cameraName] :
                       new CameraAlarmStatus(cameraName, CameraAlarmStatus.Status.Alarm);
            }
        }

        private void AddAlarm(AlarmInfo info,  AssetMonitorAlarm alarm)
        {
            lock (_syncObj)
            {
                _alarms.Add(alarm);
            }

            // Tag name is the alarm name under the Asset Monitor device.
            _tagStore.UpdateTag(new TagId(_deviceName, alarm.Name), true);

            _database.AddAlarm(new AlarmArchive()
            {
                DateTime = DateTime.Now,
                CameraName = info.CameraName,
                Status = AlarmStatusId.Alarmed,
                Area = (AlarmAreaId)(info.RoiIndex + 1),
                TemperatureType = info.TemperatureType,
                Level = alarm.Level,
                Temperature = (float)info.Temperature
            });

            _eventAggregator?.GetEvent<AlarmEvent>().Publish(alarm);
            UpdateCameraState(info.CameraName, CameraAlarmStatus.Status.Alarm);

            if (info.CameraIndex >= 0)
            {
                UpdateSystemAndGroupAlarms();
            }
        }

        private void DeactivateAlarm(AlarmInfo info, AssetMonitorAlarm alarm)
        {
            if (alarm == null)
            {
                return;
            }

            bool hasAlarms;
            lock (_syncObj)
            {
                alarm.Deactivate();
                hasAlarms = _alarms.Any(a => a.CameraName == info.CameraName && a.Active);
            }

            _tagStore.UpdateTag(new TagId(_deviceName, alarm.Name), false);

            _database.AddAlarm(new AlarmArchive()
            {
                DateTime = DateTime.Now,
                CameraName = info.CameraName,
                Status = AlarmStatusId.Deactivated,
                Area = (AlarmAreaId)(info.RoiIndex + 1),
                TemperatureType = info.TemperatureType,
                Level = alarm.Level,
                Temperature = (float)info.Temperature
            });

            _eventAggregator?.GetEvent<AlarmEvent>().Publish(alarm);
            // The camera stays in alarm while any other alarm for it is still active.
            UpdateCameraState(info.CameraName, hasAlarms ? CameraAlarmStatus.Status.Alarm : CameraAlarmStatus.Status.Connected);

            if (info.CameraIndex >= 0)
            {
                UpdateSystemAndGroupAlarms();
            }
        }

        /// <summary>
        /// Archives and publishes the acknowledgement but leaves the tag unchanged; only raise and
        /// deactivate write the tag.
        /// </summary>
        private void Acknowledge(AssetMonitorAlarm alarm)
        {
            if (alarm == null)
            {
                return;
            }

            bool hasAlarms;
            lock (_syncObj)
            {
                alarm.Acknowledge();
                hasAlarms = _alarms.Any(a => a.CameraName == alarm.CameraName && a.Active);
            }

            _database.AddAlarm(new AlarmArchive()
            {
                DateTime = DateTime.Now,
                CameraName = alarm.CameraName,
                Status = AlarmStatusId.Acknowledged,
                Area = (AlarmAreaId)(alarm.RoiIndex + 1),
                TemperatureType = alarm.TemperatureType,
                Level = alarm.Level,
                Temperature = alarm.Temperature
            });

            _eventAggregator?.GetEvent<AlarmEvent>().Publish(alarm);
            UpdateCameraState(alarm.CameraName, hasAlarms ? CameraAlarmStatus.Status.Alarm : CameraAlarmStatus.Status.Connected);
        }

        /// <summary>
        /// Publishes a status event only when the camera's state actually changes, replacing the
        /// stored entry.
        /// </summary>
        private void UpdateCameraState(string name, CameraAlarmStatus.Status status)
        {
            if (_cameraStates == null)
            {
                return;
            }

            CameraAlarmStatus cameraStatus;
            lock (_syncObj)
            {
                if (_cameraStates.ContainsKey(name))
                {
                    if (_cameraStates[name].State == status)
                    {
                        return;
                    }

                    _cameraStates.Remove(name);
                }

                cameraStatus = new CameraAlarmStatus(name, status);
                _cameraStates.Add(name, cameraStatus);
            }

            _eventAggregator?.GetEvent<CameraStatusEvent>().Publish(cameraStatus);
        }

        private void ClearCompletedAlarms()
        {
            lock (_syncObj)
            {
                _alarms.RemoveAll(a => !a.Active && a.Acknowledged);
            }
        }

        /// <summary>
        /// Recomputes system, camera-count and group alarms from active camera alarms; the
        /// AlarmInfo carries index -1 so the nested AddAlarm and DeactivateAlarm calls do not
        /// recurse.
        /// </summary>
        private void UpdateSystemAndGroupAlarms()
        {
            lock (_syncObj)
            {
                var cameraAlarmCount = _alarms.Count(a => a.Active && a.IsError && a.IsCameraAlarm);
                var cameraWarningCount = _alarms.Count(a => a.Active && a.IsWarning && a.IsCameraAlarm);

                var systemAlarm = _alarms.FirstOrDefault(a => a.Name == SystemErrorName && a.Active);
                var info = new AlarmInfo(SystemErrorName, -1, "System", -1,
                                         AlarmTemperatureTypeId.SystemAlarm, new AlarmStatus(false, false, false, false), 0);
                if (systemAlarm == null && cameraAlarmCount > 0)
                {
                    AddAlarm(info, new AssetMonitorAlarm(SystemErrorName, "System", -1, AlarmTemperatureTypeId.SystemAlarm,
                                                         AlarmLevelId.Alarm, Double.NaN));
                }
                else if (systemAlarm != null && cameraAlarmCount == 0)
                {
                    DeactivateAlarm(info, systemAlarm);
                }

                systemAlarm = _alarms.FirstOrDefault(a => a.Name == SystemWarningName && a.Active);
                info = new AlarmInfo(SystemWarningName, -1, "System", -1,
                                     AlarmTemperatureTypeId.SystemWarning, new AlarmStatus(false, false, false, false), 0);
                if (systemAlarm == null && cameraWarningCount > 0)
                {
                    AddAlarm(info, new AssetMonitorAlarm(SystemWarningName, "System", -1, AlarmTemperatureTypeId.SystemWarning,
                                                         AlarmLevelId.Warning, Double.NaN));
                }
                else if (systemAlarm != null && cameraWarningCount == 0)
                {
                    DeactivateAlarm(info, systemAlarm);
                }

                systemAlarm = _alarms.FirstOrDefault(a => a.Name == CameraCountErrorName && a.Active);
                info = new AlarmInfo(CameraCountErrorName, -1, "System", -1,
                                     AlarmTemperatureTypeId.NumberOfCamerasAlarm, new AlarmStatus(false, false, false, false), 0);
                // Both camera-count alarms compare the number of active camera warnings, not
                // errors, against their settings thresholds.
                if (systemAlarm == null && cameraWarningCount >= _settings.AssetManagerSettings.General.NumberOfAlarmedCamerasAlarm)
                {
                    AddAlarm(info, new AssetMonitorAlarm(CameraCountErrorName, "System", -1, AlarmTemperatureTypeId.NumberOfCamerasAlarm,
                                                         AlarmLevelId.Alarm, Double.NaN));
                }
                else if (systemAlarm != null && cameraWarningCount < _settings.AssetManagerSettings.General.NumberOfAlarmedCamerasAlarm)
                {
                    DeactivateAlarm(info, systemAlarm);
                }

                systemAlarm = _alarms.FirstOrDefault(a => a.Name == CameraCountWarningName && a.Active);
                info = new AlarmInfo(CameraCountWarningName, -1, "System", -1,
                                     AlarmTemperatureTypeId.NumberOfCamerasAlarm, new AlarmStatus(false, false, false, false), 0);
                if (systemAlarm == null && cameraWarningCount >= _settings.AssetManagerSettings.General.NumberOfAlarmedCamerasWarning)
                {
                    AddAlarm(info, new AssetMonitorAlarm(CameraCountWarningName, "System", -1, AlarmTemperatureTypeId.NumberOfCamerasAlarm,
                                                         AlarmLevelId.Warning, Double.NaN));
                }
                else if (systemAlarm != null && cameraWarningCount < _settings.AssetManagerSettings.General.NumberOfAlarmedCamerasWarning)
                {
                    DeactivateAlarm(info, systemAlarm);
                }

                foreach (var group in _settings.AssetManagerSettings.Groups)
                {
                    var errorCount = _alarms.Count(a => a.Active && a.IsError && a.IsCameraAlarm &&
                                                        group.Cameras.Contains(a.CameraName));
                    var warningCount = _alarms.Count(a => a.Active && a.IsWarning && a.IsCameraAlarm &&
                                                          group.Cameras.Contains(a.CameraName));
                    var alarmName = group.Name + " " + GroupErrorName;
                    // Matching also on the group name as camera name keeps a group alarm from
                    // being confused with an alarm of the same name elsewhere.
                    systemAlarm = _alarms.FirstOrDefault(a => a.Name == alarmName && a.CameraName == group.Name && a.Active);
                    info = new AlarmInfo(alarmName, -1, group.Name, -1,
                                         AlarmTemperatureTypeId.GroupAlarm, new AlarmStatus(false, false, false, false), 0);
                    if (systemAlarm == null && errorCount > 0)
                    {
                        AddAlarm(info, new AssetMonitorAlarm(alarmName, group.Name, -1, 
                                                              AlarmTemperatureTypeId.GroupAlarm,
                                                              AlarmLevelId.Alarm, Double.NaN));
                    }
                    else if (systemAlarm != null && errorCount == 0)
                    {
                        DeactivateAlarm(info, systemAlarm);
                    }

                    alarmName = group.Name + " " + GroupWarningName;
                    systemAlarm = _alarms.FirstOrDefault(a => a.Name == alarmName && a.CameraName == group.Name && a.Active);
                    info = new AlarmInfo(alarmName, -1, group.Name, -1,
                                         AlarmTemperatureTypeId.GroupWarning, new AlarmStatus(false, false, false, false), 0);
                    if (systemAlarm == null && warningCount > 0)
                    {
                        AddAlarm(info, new AssetMonitorAlarm(alarmName, group.Name, -1, 
                                                              AlarmTemperatureTypeId.GroupWarning,
                                                              AlarmLevelId.Warning, Double.NaN));
                    }
                    else if (systemAlarm != null && warningCount == 0)
                    {
                        DeactivateAlarm(info, systemAlarm);
                    }
                }
            }
        }
    }
}

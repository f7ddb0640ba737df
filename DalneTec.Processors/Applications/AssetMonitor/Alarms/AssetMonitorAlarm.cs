/*
 * Holds one temperature alarm raised for a camera region of interest, with its level, reading and
 * lifecycle timestamps. The constructor checks the name and camera name, then starts the alarm
 * active and unacknowledged, stamped with local time. Acknowledge and Deactivate are separate
 * one-way transitions. Nothing enforces their order, and calling either again overwrites its
 * timestamp.
 */
using System;
using DalneTec.Database.AssetMonitor.Model;

namespace DalneTec.Processors.Applications.AssetMonitor.Alarms
{
    public class AssetMonitorAlarm
    {
        public AssetMonitorAlarm(string name, string cameraName, int roiIndex, AlarmTemperatureTypeId temperatureType,
            AlarmLevelId level, double temperature)
        {
            // Empty strings are rejected as well as null; roiIndex and temperature are not
            // range-checked.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("The alarm name must be set");
            if (string.IsNullOrEmpty(cameraName))
                throw new ArgumentException("The camera name must be set");

            Name = name;
            CameraName = cameraName;
            RoiIndex = roiIndex;
            TemperatureType = temperatureType;
            Level = level;
            Active = true;
            TimeActivated = DateTime.Now;
            Acknowledged = false;
            Temperature = temperature;
        }

        public string Name { get; }
        public string CameraName { get; }
        public int RoiIndex { get; }

        public AlarmTemperatureTypeId TemperatureType { get; }

        /// <summary>
        /// True for any temperature type except the five listed, so enum values added later count
        /// as camera alarms by default.
        /// </summary>
        public bool IsCameraAlarm =>
            TemperatureType != AlarmTemperatureTypeId.CounterCamera && TemperatureType != AlarmTemperatureTypeId.Motor &&
            TemperatureType != AlarmTemperatureTypeId.TEC && TemperatureType != AlarmTemperatureTypeId.TECSet &&
            TemperatureType != AlarmTemperatureTypeId.Cover;

        public AlarmLevelId Level { get; }
        public double Temperature { get; }

        public bool IsError => Level == AlarmLevelId.Error || Level == AlarmLevelId.Critical;
        /// <summary>
        /// Any level other than Error or Critical counts as a warning.
        /// </summary>
        public bool IsWarning => !IsError;


        public bool Active { get; private set; }
        public DateTime TimeActivated { get; }
        /// <summary>
        /// MinValue stands for "not yet deactivated"; TimeAcknowledged uses the same convention.
        /// </summary>
        public DateTime TimeDeactivated { get; private set; } = DateTime.MinValue;
        public bool Acknowledged { get; private set; }
        public DateTime TimeAcknowledged { get; private set; } = DateTime.MinValue;

        public void Acknowledge()
        {
            Acknowledged = true;
            TimeAcknowledged = DateTime.Now;
        }

        /// <summary>
        /// Leaves Acknowledged untouched, so an alarm can be deactivated before or without being
        /// acknowledged.
        /// </summary>
        public void Deactivate()
        {
            Active = false;
            TimeDeactivated = DateTime.Now;
        }

        public override string ToString()
        {
            return $"{Name}: Active: {Active}, Acknowledged: {Acknowledged}";
        }
    }
}

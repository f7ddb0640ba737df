/*
 * Builds one MeasurementZone for each configured zone, in settings order, and on each line
 * refreshes every zone's temperature, collecting the zones whose alarm is on and whose value falls
 * outside their limits. In TrackLine mode a zone sees the whole line. Otherwise it sees only the
 * pixels above a threshold derived from the line's mean, so the zone percentages then apply to the
 * shorter array.
 */
using DalneTec.Common.Settings.ASPS;
using System;
using System.Collections.Generic;

namespace DalneTec.Processors.Applications.ASPS
{
    public class ZonesAndAlarms
    {
        private readonly WedgeDetectionSettings _wedgeSettings;
        private readonly AlarmSettings _alarmSettings;
        public ZonesAndAlarms(AspsSettings settings)
        {
            _wedgeSettings = settings.Wedge;
            _alarmSettings = settings.Alarm;
            Zones = new List<MeasurementZone>(_alarmSettings.Zones.Count);
            foreach (ZoneSettings zoneSetting in _alarmSettings.Zones)
            {
                Zones.Add(new MeasurementZone(zoneSetting));
            }
        }

        public List<MeasurementZone> Zones { get; }

        /// <summary>
        /// Every zone's temperature is recalculated, including zones whose alarm is off, so their
        /// Temperature values stay current.
        /// </summary>
        public MeasurementZone[] CalculateTemperatures(float[] line)
        {
            List<MeasurementZone> alarms = new List<MeasurementZone>();
            foreach (MeasurementZone zone in Zones)
            {
                float[] zoneData;
                if (_alarmSettings.TrackMethod == ZoneTrackType.TrackLine)
                {
                    zoneData = line;
                }
                else
                {
                    List<float> pixelPlusAverage = new List<float>();
                    for (int i = 0; i < line.Length; i++)
                    {
                        // CalculateThreshold depends only on the line, so it gives the same value
                        // for every pixel and every zone.
                        if (line[i] > CalculateThreshold(line))
                        {
                            pixelPlusAverage.Add(line[i]);
                        }
                    }
                    zoneData = pixelPlusAverage.ToArray();
                }
                float temperature = zone.CalculateTemperature(zoneData);
                if (zone.Alarm)
                {
                    // The unrounded temperature is compared, and values equal to TLower or TUpper
                    // do not raise an alarm.
                    if (temperature < zone.TLower || temperature > zone.TUpper)
                    {
                        alarms.Add(zone);
                    }
                }
            }
            return alarms.ToArray();
        }

        private float CalculateThreshold(float[] line)
        {
            float sum = 0;
            foreach (float f in line)
            {
                sum += f;
            }
            float mean = sum / line.Length;
            // Uses the same offset, multiplier and minimum rule as WedgeDetection's peak
            // threshold, but takes the mean of the whole line instead of the detected peaks.
            float threshold = _wedgeSettings.ThresholdOffset + (int)(_wedgeSettings.ThresholdMultiplier * mean);
            if (threshold < _wedgeSettings.ThresholdMin) return _wedgeSettings.ThresholdMin;
            return threshold;
        }
    }
}

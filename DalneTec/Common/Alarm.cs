/*
 * Sorts one measured value into one of five alarm levels using the thresholds of an alarm
 * configuration. The value is either given directly or chosen from a min, mean and max triple by
 * the configured parameter.
 */
using System.Linq;
using DalneTec.Common.Enumerations;
using DalneTec.Common.AoiAlarms;

namespace DalneTec.Common
{ 
    public class Alarm
    {
        private readonly AlarmConfiguration _alarmConfig;
        private double _sourceValue;
        /// <summary>
        /// Only the SourceValue setter changes this, on every assignment; with a null configuration
        /// it keeps its previous value.
        /// </summary>
        private AlarmStatus _alarmStatus;

        public AlarmParameter Parameter => _alarmConfig.Parameter;

        public AlarmStatus Status => _alarmStatus;

        public double SourceValue
        {
            get => _sourceValue;
            private set 
            {
                _sourceValue = value;

                if (_alarmConfig == null)
                    return;

                // The checks run from the top down, so high limits are inclusive and low limits
                // exclusive. For example, with limits 90, 80, 20 and 10, a value of 80 is
                // HighWarning, 20 is LowWarning and 10 is LowAlarm.
                if (_sourceValue >= _alarmConfig.HighAlarmThreshold)
                    _alarmStatus = AlarmStatus.HighAlarm;
                else if (_sourceValue >= _alarmConfig.HighWarningThreshold)
                    _alarmStatus = AlarmStatus.HighWarning;
                else if (_sourceValue > _alarmConfig.LowWarningThreshold)
                    _alarmStatus = AlarmStatus.Normal;
                else if (_sourceValue > _alarmConfig.LowAlarmThreshold)
                    _alarmStatus = AlarmStatus.LowWarning;
                else
                    _alarmStatus = AlarmStatus.LowAlarm;
            }
        }

        public Alarm(AlarmConfiguration alarmConfig, double minValue, double meanValue, double maxValue)
        {
            _alarmConfig = alarmConfig;
            // Max is kept for any parameter other than Mean or Min.
            SourceValue = maxValue;

            if (_alarmConfig.Parameter == AlarmParameter.Mean)
            {
                SourceValue = meanValue;
            }
            else if (_alarmConfig.Parameter == AlarmParameter.Min)
            {
                SourceValue = minValue;
            }
        }

        public Alarm(AlarmConfiguration alarmConfig, double sourceValue)
        {
            _alarmConfig = alarmConfig;
            SourceValue = sourceValue;
        }       
    }
}

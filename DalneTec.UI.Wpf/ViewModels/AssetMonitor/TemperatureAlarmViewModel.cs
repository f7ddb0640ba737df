/*
 * Holds the four level alarms of one named temperature measure (low alarm, low warning, high
 * warning and high alarm) and routes each threshold from stored settings to its level by position.
 */
using DalneTec.Common.Settings.AssetMonitor;
using DalneTec.UI.Wpf.Resources;
using System.Collections.Generic;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public class TemperatureAlarmViewModel
    {
        /// <summary>
        /// AddSettings and MergeSettings address these levels by index, so the order must stay as
        /// listed.
        /// </summary>
        public List<LevelAlarmViewModel> LevelAlarms { get; } = new List<LevelAlarmViewModel>
        {
            new LevelAlarmViewModel(StringResources.AssetMonitor_AlarmConfigLowAlarmTitle),
            new LevelAlarmViewModel(StringResources.AssetMonitor_AlarmConfigLowWarnTitle),
            new LevelAlarmViewModel(StringResources.AssetMonitor_AlarmConfigHighWarnTitle),
            new LevelAlarmViewModel(StringResources.AssetMonitor_AlarmConfigHighAlarmTitle),
        };

        public TemperatureAlarmViewModel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public void AddSettings(AssetManagerTemperatureAlarmsSettings settings)
        {
            LevelAlarms[0].AddSettings(settings.LowAlarm);
            LevelAlarms[1].AddSettings(settings.LowWarning);
            LevelAlarms[2].AddSettings(settings.HighWarning);
            LevelAlarms[3].AddSettings(settings.HighAlarm);
        }
    }
}

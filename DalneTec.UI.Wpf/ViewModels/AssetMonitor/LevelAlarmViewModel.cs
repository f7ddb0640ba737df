/*
 * Presents several level alarm settings as one editable row. Reads report a value only when every
 * entry matches the first one, with levels compared within 0.000001. Writes push the value to
 * every entry. Refresh re-raises all four properties after entries are added or changed elsewhere.
 */
using System.Collections.Generic;
using System.Linq;
using DalneTec.Common.Settings.AssetMonitor;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public class LevelAlarmViewModel : BindableBase
    {
        public List<AssetManagerLevelAlarmSettings> Settings { get; } = new List<AssetManagerLevelAlarmSettings>();

        public LevelAlarmViewModel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// With no entries All returns true, so the list counts as common, and IsEnabled is then
        /// false.
        /// </summary>
        public bool IsEnabledCommon => Settings.All(s => s.IsEnabled == (Settings.FirstOrDefault()?.IsEnabled ?? false));

        public bool IsEnabled
        {
            get => IsEnabledCommon && (Settings.FirstOrDefault()?.IsEnabled ?? false);

            set
            {
                Settings.ForEach(s => s.IsEnabled = value);
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsEnabledCommon));
            }
        }

        public bool IsLevelCommon => Settings.All(s => System.Math.Abs(s.Level - (Settings.FirstOrDefault()?.Level ?? 0)) < 0.000001);

        public double? Level
        {
            // Returns null when entries differ, for example levels 10 and 12, so a bound box can
            // show blank. With no entries it returns 0.
            get => IsLevelCommon ? (Settings.FirstOrDefault()?.Level ?? 0) : (double?)null;

            set
            {
                // Setting null writes 0 to every entry.
                Settings.ForEach(s => s.Level = value ?? 0);
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsLevelCommon));
            }
        }

        public void AddSettings(AssetManagerLevelAlarmSettings settings)
        {
            Settings.Add(settings);
        }

        public void Refresh()
        {
            RaisePropertyChanged(nameof(IsEnabledCommon));
            RaisePropertyChanged(nameof(IsEnabled));
            RaisePropertyChanged(nameof(IsLevelCommon));
            RaisePropertyChanged(nameof(Level));
        }
    }
}

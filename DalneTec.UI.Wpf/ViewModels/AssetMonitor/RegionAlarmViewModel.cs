/*
 * Models one alarm row, which is Camera, Image or a single ROI, as a list of temperature groups
 * that each hold four level alarms. A row can also hold component rows; it then counts as combined
 * while any component's selection is selected. A component's IsVisible change is forwarded as
 * changes to IsCombined, IsVisible, Name and ToolTip. AddSettings attaches stored thresholds to
 * the groups by position, and a change of the visibility flag refreshes every level alarm.
 */
using DalneTec.Common.Settings.AssetMonitor;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Views.AssetMonitor;
using Prism.Mvvm;
using System.Collections.Generic;
using System.Linq;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public class RegionAlarmViewModel : BindableBase
    {
        private SelectionEntry<AlarmId> _selection;

        /// <summary>
        /// The layout comes from the entry's type; assigning Selection afterwards subscribes to its
        /// changes.
        /// </summary>
        public static RegionAlarmViewModel Create(SelectionEntry<AlarmId> selection)
        {
            var alarm = Create(selection.Id.Type);
            alarm.Selection = selection;

            return alarm;
        }

        public static RegionAlarmViewModel Create(AlarmType type)
        {
            var alarm = new RegionAlarmViewModel();

            // Camera rows get one ambient group; Image and ROI rows get min, mean, max and
            // rate-of-change in that order, which both AddSettings overloads rely on.
            switch (type)
            {
                case AlarmType.Camera:
                    alarm.TemperatureAlarms = new List<TemperatureAlarmViewModel> { new TemperatureAlarmViewModel(StringResources.AssetMonitor_AlarmConfigAmbientTitle) };
                    break;
                case AlarmType.Image:
                case AlarmType.ROI:
                    alarm.TemperatureAlarms = new List<TemperatureAlarmViewModel>
                    {
                        new TemperatureAlarmViewModel(StringResources.AssetMonitor_AlarmConfigMinTitle),
                        new TemperatureAlarmViewModel(StringResources.AssetMonitor_AlarmConfigMeanTitle),
                        new TemperatureAlarmViewModel(StringResources.AssetMonitor_AlarmConfigMaxTitle), 
                        new TemperatureAlarmViewModel(StringResources.AssetMonitor_AlarmConfigRocTitle),
                    };
                    break;
            }

            return alarm;
        }

        private bool _isVisible = true;

        public List<RegionAlarmViewModel> Components { get; } = new List<RegionAlarmViewModel>();

        private RegionAlarmViewModel()
        {
        }

        public bool IsVisible
        {
            get
            {
                // With the flag set, a row with a selection follows it, and a row without one (an
                // aggregate) shows only while combined; for example, an aggregate with no selected
                // component is hidden.
                return _isVisible ? Selection?.IsSelected ?? IsCombined : false;
            }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    RaisePropertyChanged("IsVisible");
                    // Level alarms are refreshed only when the flag actually changes.
                    Refresh();
                }
            }
        }

        public SelectionEntry<AlarmId> Selection
        {
            get { return _selection; }
            set
            {
                _selection = value;
                // Each assignment adds a handler, so toggling the entry raises IsVisible for this
                // row.
                _selection.SelectionChanged += (s, e) => RaisePropertyChanged("IsVisible");
                RaisePropertyChanged("Selection");
            }
        }

        public bool IsCombined => Components.Count(c => c.Selection.IsSelected) > 0;

        /// <summary>
        /// An aggregate with nothing selected has no selection either, so it shows the no-items
        /// text.
        /// </summary>
        public string Name => IsCombined ? StringResources.AssetMonitor_AlarmConfigMultipleItems : Selection?.Name ?? StringResources.AssetMonitor_AlarmConfigNoItems;

        /// <summary>
        /// Lists every component, whether it is selected or not.
        /// </summary>
        public string ToolTip => string.Join(System.Environment.NewLine, Components.Select(c => c.Name));

        public List<TemperatureAlarmViewModel> TemperatureAlarms { get; private set; }

        public void AddComponents(List<RegionAlarmViewModel> alarms)
        {
            Components.AddRange(alarms);
            foreach (var alarm in alarms)
            {
                // A component raises IsVisible when its selection changes.
                alarm.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "IsVisible")
                    {
                        RaiseCombinedChanged();
                    }
                };
            }
            // Raised once now so that bindings see the new combined state without waiting for a
            // component change.
            RaiseCombinedChanged();
        }

        private void RaiseCombinedChanged()
        {
            RaisePropertyChanged("IsCombined");
            RaisePropertyChanged("IsVisible");
            RaisePropertyChanged("Name");
            RaisePropertyChanged("ToolTip");
        }

        public void AddSettings(AssetManagerRegionAlarmsSettings settings)
        {
            // The positions follow Create: 0 min, 1 mean, 2 max, 3 rate of change. On a one-group
            // Camera row, index 1 throws.
            TemperatureAlarms[0].AddSettings(settings.MinimumAlarms);
            TemperatureAlarms[1].AddSettings(settings.MeanAlarms);
            TemperatureAlarms[2].AddSettings(settings.MaximumAlarms);
            TemperatureAlarms[3].AddSettings(settings.RateOfChangeAlarms);
        }

        public void AddSettings(AssetManagerTemperatureAlarmsSettings settings)
        {
            // Fills group 0, which is the ambient group on a Camera row.
            TemperatureAlarms[0].AddSettings(settings);
        }

        private void Refresh()
        {
            foreach (var tempAlarms in TemperatureAlarms)
            {
                foreach (var levelAlarm in tempAlarms.LevelAlarms)
                {
                    levelAlarm.Refresh();
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

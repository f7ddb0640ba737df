/*
 * Models one camera row of the alarm configuration, or, with a null selection, the row that stands
 * for all cameras and collects the per-camera rows as components. Create gives each row an
 * aggregate Image row that combines its image and ROI rows, one row per alarm selection, and a
 * display ordering. Name, tooltip and visibility switch to their combined form while any component
 * camera is selected.
 */
using DalneTec.Common.Settings.AssetMonitor;
using DalneTec.UI.Wpf.Resources;
using DalneTec.UI.Wpf.Views.AssetMonitor;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public class CameraViewModel : BindableBase
    {
        /// <summary>
        /// RegionAlarms holds the aggregate first and then the alarm rows; SortedRegionAlarms swaps
        /// the first two, so for Camera, Image, ROI 1–4 it reads Camera, aggregate, Image, ROI 1–4.
        /// An empty alarmSelection makes RegionAlarms[1] throw.
        /// </summary>
        public static CameraViewModel Create(SelectionEntry<string> cameraSelection, List<SelectionEntry<AlarmId>> alarmSelection)
        {
            var cameraAnchor = new CameraViewModel(cameraSelection);
            var allRegionAlarm = RegionAlarmViewModel.Create(AlarmType.Image);

            var regionalAlarms = alarmSelection.ConvertAll(RegionAlarmViewModel.Create);
            cameraAnchor.RegionAlarms.Add(allRegionAlarm);
            cameraAnchor.RegionAlarms.AddRange(regionalAlarms);

            // Camera rows are left out because they have one temperature group while the aggregate
            // has four, and MergeSettings skips rows whose group counts differ.
            allRegionAlarm.AddComponents(regionalAlarms.Where(a => a.Selection.Id.Type != AlarmType.Camera).ToList());

            cameraAnchor.SortedRegionAlarms.Add(cameraAnchor.RegionAlarms[1]);
            cameraAnchor.SortedRegionAlarms.Add(cameraAnchor.RegionAlarms[0]);
            for (int i = 2; i < cameraAnchor.RegionAlarms.Count; i++)
            {
                cameraAnchor.SortedRegionAlarms.Add(cameraAnchor.RegionAlarms[i]);
            }

            return cameraAnchor;
        }

        private bool _isVisible = true;

        public List<CameraViewModel> Components { get; } = new List<CameraViewModel>();

        public List<RegionAlarmViewModel> RegionAlarms { get; } = new List<RegionAlarmViewModel>();

        public List<RegionAlarmViewModel> SortedRegionAlarms { get; } = new List<RegionAlarmViewModel>();

        private CameraViewModel(SelectionEntry<string> selection)
        {
            Selection = selection;

            if (selection != null) selection.SelectionChanged += (s, e) => RaisePropertyChanged("IsVisible");
        }

        public bool IsCombined => Components.Count(c => c.Selection.IsSelected) > 0;

        public bool IsVisible
        {
            // A combined row follows its components and a single row follows its own selection,
            // where no selection counts as hidden; the _isVisible flag can hide either kind.
            get { return (IsCombined ? Components.Count(c => c.Selection.IsSelected) > 0 : Selection?.IsSelected ?? false) && _isVisible; }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    RaisePropertyChanged("IsVisible");
                }
            }
        }

        public SelectionEntry<string> Selection { get; }

        public string Name => IsCombined ? StringResources.AssetMonitor_AlarmConfigMultipleItems : Selection?.Name ?? string.Empty;

        public string ToolTip => string.Join(Environment.NewLine, Components.Where(c => c.IsVisible).Select(c => c.Name));

        public void AddComponentCamera(CameraViewModel camera)
        {
            Components.Add(camera);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

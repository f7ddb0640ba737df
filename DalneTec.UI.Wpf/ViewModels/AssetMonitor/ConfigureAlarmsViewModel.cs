/*
 * Backs the alarm configuration dialog. Loading pads the stored settings and fills the camera and
 * alarm selections. It then builds an all-cameras row plus one CameraViewModel per device, whose
 * rows are bound to that camera's stored alarm settings, and runs the first aggregation. Each
 * aggregation pass, rerun on every selection change, empties the combined rows, merges the
 * selected alarm rows into each camera's aggregate row, merges the selected cameras' rows into the
 * all-cameras row and recomputes visibility. Save marks the settings unsynced, assigns them back
 * to ru.AssetManagerSettings, raises its change notification and closes with true; Cancel closes
 * with false.
 */
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.AssetMonitor;
using DalneTec.DALTATO.Common;
using IDialogService = DalneTec.DALTATO.Common.IDialogService;
using DalneTec.UI.Wpf.Views.AssetMonitor;
using Prism.Mvvm;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AssetManagerSettings = DalneTec.Common.Settings.AssetMonitor.AssetManagerSettings;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public class ConfigureAlarmsViewModel : MessageViewModel
    {
        private bool _isRefreshing;
        private DelegateCommand _loadedCommand;
        private DelegateCommand _saveCommand;
        private DelegateCommand _cancelCommand;

        /// <summary>
        /// Read once in the constructor; ValidateSettings pads it in place and OnSave assigns the
        /// same instance back.
        /// </summary>
        private readonly AssetManagerSettings _assetManagerSettings;

        public Selection<string> CameraSelection { get; } = new Selection<string>();

        public Selection<AlarmId> AlarmSelection { get; } = new Selection<AlarmId>();

        public List<CameraViewModel> Cameras { get; private set; } = new List<CameraViewModel>();

        public ConfigureAlarmsViewModel() : base(true)
        {
            _assetManagerSettings = ru.AssetManagerSettings;
        }

        public IDialogService ExceptionWindowDialog { get; set; }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                RaisePropertyChanged("IsRefreshing");
            }
        }

        public ICommand LoadedCommand
        {
            get { return _loadedCommand ?? (_loadedCommand = new DelegateCommand(OnLoaded)); }
        }

        public ICommand SaveCommand
        {
            get { return _saveCommand ?? (_saveCommand = new DelegateCommand(OnSave)); }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new DelegateCommand(OnCancel)); }
        }

        /// <summary>
        /// The steps run inside a Task.Factory.StartNew task in a fixed order: padding must precede
        /// BuildInputs, which indexes ROI lists 0–3, and UpdateInputs needs the Cameras that
        /// BuildInputs sets. The wait cursor and IsRefreshing are reset only after the await.
        /// </summary>
        private async void OnLoaded()
        {
            IsRefreshing = true;
            Mouse.OverrideCursor = Cursors.Wait;
            await Task.Factory.StartNew(() =>
            {
                Thread.Sleep(1000);
                ValidateSettings();
                BuildSelection();
                BuildInputs();
                UpdateInputs();
            });
            Mouse.OverrideCursor = null;
            IsRefreshing = false;
        }

        private void ValidateSettings()
        {
            foreach (AssetManagerCameraAlarmConfiguration camera in _assetManagerSettings.CameraAlarms)
            {
                // Guarantees the four entries that ROI 1–4 read by index: a camera with one stored
                // entry gains three default ones, and longer lists are left untouched.
                while (camera.CameraAlarms.RegionAlarms.Count < 4)
                {
                    camera.CameraAlarms.RegionAlarms.Add(new AssetManagerRegionAlarmsSettings());
                }
            }
        }

        private void BuildSelection()
        {
            CameraSelection.Clear();
            // There is one camera entry per configured device, named by DeviceName; BuildInputs
            // later matches stored settings by this name.
            foreach (DeviceConfiguration camera in ru.DeviceSettings.Devices)
            {
                CameraSelection.Add(camera.DeviceName, null);
            }

            AlarmSelection.Clear();
            // The alarm entries are fixed as Camera, Image and ROI 1–4, whose AlarmIds carry the
            // zero-based index 0–3 used to pick RegionAlarms entries.
            AlarmSelection.Add(StringResources.AssetMonitor_AlarmConfigCameraList, new AlarmId(AlarmType.Camera));
            AlarmSelection.Add(StringResources.AssetMonitor_AlarmConfigImageList, new AlarmId(AlarmType.Image));
            AlarmSelection.Add($"{StringResources.AssetMonitor_AlarmConfigRoiList} 1", new AlarmId(AlarmType.ROI, 0));
            AlarmSelection.Add($"{StringResources.AssetMonitor_AlarmConfigRoiList} 2", new AlarmId(AlarmType.ROI, 1));
            AlarmSelection.Add($"{StringResources.AssetMonitor_AlarmConfigRoiList} 3", new AlarmId(AlarmType.ROI, 2));
            AlarmSelection.Add($"{StringResources.AssetMonitor_AlarmConfigRoiList} 4", new AlarmId(AlarmType.ROI, 3));

            // Both lists share one handler, so a change to either one reruns UpdateInputs.
            CameraSelection.SelectionChanged += OnSelectionChanged;
            AlarmSelection.SelectionChanged += OnSelectionChanged;

            CameraSelection.Refresh();
            AlarmSelection.Refresh();
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            UpdateInputs();
        }

        private void BuildInputs()
        {
            try
            {
                // This first row has a null selection and becomes the all-cameras row; each device
                // row is added to it as a component as well as to the returned list.
                var cameras = new List<CameraViewModel>();

                var all = CameraViewModel.Create(null, AlarmSelection.Items);
                cameras.Add(all);

                foreach (var cameraSelection in CameraSelection.Items)
                {
                    // Takes the first stored entry whose CameraName equals the device name, or
                    // null when none matches.
                    var selections = _assetManagerSettings.CameraAlarms.FirstOrDefault(c => c.CameraName == cameraSelection.Name);

                    var camera = CameraViewModel.Create(cameraSelection, AlarmSelection.Items);
                    foreach (var regionalAlarm in camera.RegionAlarms)
                    {
                        // Rows that count as combined hold no stored settings of their own, so
                        // they are skipped.
                        if (!regionalAlarm.IsCombined)
                        {
                            // A Camera row receives the ambient settings on its single group, an
                            // Image row the image settings, and an ROI row the stored region entry
                            // at its AlarmId index; for example, ROI 3 reads RegionAlarms[2].
                            switch (regionalAlarm.Selection.Id.Type)
                            {
                                case AlarmType.Camera:
                                    var cameraAlarm = selections?.CameraAlarms.AmbientAlarms;
                                    regionalAlarm.AddSettings(cameraAlarm);
                                    break;
                                case AlarmType.Image:
                                    var imageAlarm = selections?.CameraAlarms.ImageAlarms;
                                    regionalAlarm.AddSettings(imageAlarm);
                                    break;
                                case AlarmType.ROI:
                                    var roiAlarm = selections?.CameraAlarms.RegionAlarms[regionalAlarm.Selection.Id.Index];
                                    regionalAlarm.AddSettings(roiAlarm);
                                    break;
                            }
                        }
                    }

                    all.AddComponentCamera(camera);
                    cameras.Add(camera);
                }

                // The list is replaced as a whole and announced with PropertyChanged rather than
                // being modified in place.
                Cameras = cameras;
                RaisePropertyChanged("Cameras");
            }
            catch (Exception ex)
            {
                // On failure the error is logged and Cameras keeps its previous list.
                ErrorLogService.Error(GetType(), "Error building alarm inputs", ex, "BuildInputs");
            }
        }

        /// <summary>
        /// Merging happens only when at least one camera and one alarm are selected; visibility is
        /// recomputed on every call, and errors are logged without being rethrown.
        /// </summary>
        private void UpdateInputs()
        {
            try
            {
                // Clear all seetings
                if (CameraSelection.Items.Any(c => c.IsSelected) && AlarmSelection.Items.Any(a => a.IsSelected))
                {
                    // Every camera except All
                    foreach (var camera in Cameras.Where(c => !c.IsCombined))
                    {
                        // Get All row pointer
                        var allAnchor = camera.RegionAlarms.FirstOrDefault(c => c.IsCombined);

                        // This is null when none of the camera's image or ROI rows is selected,
                        // because a row counts as combined only with a selected component; that
                        // camera then gets no aggregate.
                        if (allAnchor != null)
                        {
                            // Clearing before merging makes each pass start from empty, so
                            // repeated selection changes do not pile up copies.
                            ClearSettings(allAnchor);

                            // All selected rows
                            foreach (var component in allAnchor.Components.Where(c => c.Selection.IsSelected))
                            {
                                MergeSettings(component, allAnchor);
                            }
                        }
                    }

                    // All Camera Pointer
                    var firstCamera = Cameras.First(c => c.IsCombined);

                    // The First call above cannot fail here, because the all-cameras row is
                    // combined whenever a camera is selected, which the enclosing check ensures;
                    // all of its rows, aggregate and single, are emptied.
                    firstCamera.RegionAlarms.ForEach(ClearSettings);

                    // Get All cameras
                    foreach (var camera in firstCamera.Components.Where(c => c.Selection.IsSelected))
                    {
                        // All Alarm Pointer
                        foreach (var region in camera.RegionAlarms.Where(a => a.IsCombined || (a.Selection?.IsSelected ?? false)))
                        {
                            // Get the alarm to merge to
                            var regionDestination = region.IsCombined
                                ? firstCamera.RegionAlarms.First(c => c.IsCombined)
                                : firstCamera.RegionAlarms.First(c => !c.IsCombined && c.Selection != null && c.Selection.Equals(region.Selection));

                            // Aggregate rows merge into the all-cameras aggregate, and single rows
                            // merge into the all-cameras row built from the same AlarmSelection
                            // entry; for example, camera B's ROI 2 goes into the all-cameras ROI
                            // 2.
                            MergeSettings(region, regionDestination);
                        }
                    }
                }

                // Naively set all visible state
                foreach (var camera in Cameras)
                {
                    // Combined camera rows show only when the camera selection is combined, and
                    // single rows only when it is not.
                    camera.IsVisible = camera.IsCombined && CameraSelection.IsCombined ||
                                       !camera.IsCombined && !CameraSelection.IsCombined;

                    foreach (var region in camera.RegionAlarms)
                    {
                        // The same rule applies to alarm rows, except that a single Camera-type
                        // row shows in both states; each row's getter still hides it when it is
                        // unselected.
                        region.IsVisible = region.IsCombined && AlarmSelection.IsCombined || !region.IsCombined && !AlarmSelection.IsCombined || (region.IsCombined || AlarmSelection.IsCombined) && !region.IsCombined && region.Selection?.Id.Type == AlarmType.Camera;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error refreshing alarm inputs", ex, "UpdateInputs");
            }
        }

        /// <summary>
        /// Empties the Settings list of each of the four levels in every temperature group of the
        /// row.
        /// </summary>
        private void ClearSettings(RegionAlarmViewModel regionalAlarm)
        {
            foreach (var tempAlarms in regionalAlarm.TemperatureAlarms)
            {
                foreach (var levelAlarm in tempAlarms.LevelAlarms)
                {
                    levelAlarm.Settings.Clear();
                }
            }
        }

        private void MergeSettings(RegionAlarmViewModel source, RegionAlarmViewModel destination)
        {
            // Rows with different group counts are skipped; for example, a one-group Camera row
            // never merges into a four-group aggregate.
            if (source.TemperatureAlarms.Count != destination.TemperatureAlarms.Count)
            {
                return;
            }

            int tCount = source.TemperatureAlarms.Count;
            for (int tIndex = 0; tIndex < tCount; tIndex++)
            {
                var tSource = source.TemperatureAlarms[tIndex];
                var tDestination = destination.TemperatureAlarms[tIndex];

                int lCount = tSource.LevelAlarms.Count;
                for (int lIndex = 0; lIndex < lCount; lIndex++)
                {
                    var lSource = tSource.LevelAlarms[lIndex];
                    var lDestination = tDestination.LevelAlarms[lIndex];

                    // Each source setting is added to the destination level at the same group and
                    // level position.
                    lSource.Settings.ForEach(l => lDestination.AddSettings(l));
                }
            }
        }

        private void OnSave()
        {
            try
            {
                _assetManagerSettings.IsDatabaseSynced = false;

                ru.AssetManagerSettings = _assetManagerSettings;
                ru.AssetManagerSettings.OnAlarmSettingsChange();

                OnCloseRequest(true);
            }
            catch (Exception ex)
            {
                // Failures are logged as fatal and shown through ExceptionWindowDialog when one is
                // set.
                ErrorLogService.Fatal(GetType(), "Error saving alarm configuration", ex, "OnSave");
                var vm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog?.ShowDialog(vm);
            }
        }

        private void OnCancel()
        {
            try
            {
                // Closing with false assigns nothing back to ru.AssetManagerSettings.
                OnCloseRequest(false);
            }
            catch (Exception ex)
            {
                ErrorLogService.Fatal(GetType(), "Error closing alarm configuration window", ex, "OnCancel");
                var vm = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog?.ShowDialog(vm);
            }
        }
    }
}

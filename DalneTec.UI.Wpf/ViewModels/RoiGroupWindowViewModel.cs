/*
 * Edits the ROI groups stored in RoiGroupSettings and keeps a checklist of ROIs that can be
 * assigned to them. The checklist is built from the enabled and disabled ROI configurations and is
 * kept up to date through the enabled configuration's change event. A map from ROI name to group
 * name ties the checklist to the groups: LoadAvailableRois reads it to set each row's checked and
 * disabled state, and AddRoiGroup, DeleteRoiGroup and DeleteAllRoiGroups update it. An edit is
 * done as a delete followed by an add, so a group is rebuilt from the current checkbox states and
 * GroupName. Dispose detaches from the configuration event.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class RoiGroupWindowViewModel : MessageViewModel
    {
        #region Private Fields

        private bool _isError;
        private bool _isEdit;
        private bool _isSelected;
        private string _groupName = "ROIGroup";
        private List<AvailableRois> _availableRois;
        private string _deviceName;
        private RoiGroup _selectedRoiGroup;
        private string _errorMessage = string.Empty;
        /// <summary>
        /// Maps each assigned ROI name to the name of its group, so an ROI can belong to at most
        /// one group. Built once in AssignRoiDictionary and then updated step by step.
        /// </summary>
        private Dictionary<string, string> _assignedRoiDictionary;
        private RoiGroupSettings _roiGroupSettings;
        private RoiConfiguration _roiConfiguration;
        private RoiConfiguration _disabledRoiConfiguration;

        #endregion Private Fields

        #region Constructors

        public RoiGroupWindowViewModel(DeviceConfiguration deviceConfiguration)
        {
            _roiGroupSettings = deviceConfiguration.RoiGroupSettings;
            _roiConfiguration = deviceConfiguration.RoiConfiguration;
            _disabledRoiConfiguration = deviceConfiguration.DisabledRoiConfiguration;
            Initialize();
        }

        public RoiGroupWindowViewModel(RoiGroupSettings roiGroupSettings, RoiConfiguration roiConfiguration, RoiConfiguration disabledRoiConfiguration)
        {
            _roiGroupSettings = roiGroupSettings;
            _roiConfiguration = roiConfiguration;
            _disabledRoiConfiguration = disabledRoiConfiguration;
            Initialize();
        }

        #endregion Constructors

        #region Public Properties

        public string GroupName
        {
            get
            {
                return _groupName;
            }
            set
            {
                _groupName = value;
                RaisePropertyChanged("GroupName");
            }
        }

        public bool IsError
        {
            get
            {
                return _isError;
            }
            set
            {
                _isError = value; RaisePropertyChanged("IsError");
            }
        }

        public bool IsEdit
        {
            get
            {
                return _isEdit;
            }
            set
            {
                _isEdit = value; RaisePropertyChanged("IsEdit"); ;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged("ErrorMessage");
            }
        }

        public List<AvailableRois> AvailableRoiList
        {
            get
            {
                return _availableRois;
            }
            set
            {
                _availableRois = value;
                RaisePropertyChanged("AvailableRoiList");
            }
        }

        /// <summary>
        /// Returns the settings' own collection, so items added or removed through the settings
        /// appear here directly.
        /// </summary>
        public ObservableCollection<RoiGroup> RoiGroupList
        {
            get
            {
                return _roiGroupSettings.RoiGroupList;
            }
        }

        /// <summary>
        /// True as soon as any listed ROI is missing from the assignment map. For example, with A
        /// and B listed and the map {A: G1}, B is free, so the result is true. If the list is null,
        /// the result is false.
        /// </summary>
        public bool CanAddRoiGroup
        {
            get
            {
                if (AvailableRoiList != null)
                {
                    foreach (var item in AvailableRoiList.ToList<AvailableRois>())
                    {
                        if (!_assignedRoiDictionary.ContainsKey(item.Name))
                            return true;
                    }
                }
                return false;
            }
        }

        public RoiGroup SelectedRoiGroup
        {
            get
            {
                return _selectedRoiGroup;
            }
            set
            {
                _selectedRoiGroup = value;
                // IsSelected mirrors whether a group is selected. Assigning null clears it, as
                // EditRoiGroup does once it finishes.
                if (value != null)
                    IsSelected = true;
                else
                    IsSelected = false;
                RaisePropertyChanged("SelectedRoiGroup");
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        #endregion Public Properties

        #region private methods

        private void Initialize()
        {
            // With no device name, nothing is subscribed, and both AvailableRoiList and the
            // assignment map stay null.
            _deviceName = _roiGroupSettings.DeviceName;
            if (!string.IsNullOrEmpty(_deviceName))
            {
                _roiConfiguration.RoiConfigurationChanged += RoiConfiguration_RoiConfigurationChanged;
                AvailableRoiList = new List<AvailableRois>();
                // Enabled ROIs are added before disabled ones and duplicates are skipped by name,
                // so a name found in both configurations keeps its enabled entry. ROIs of the SDS
                // application type are never offered.
                foreach (var item in _roiConfiguration.Rois)
                {
                    if (item.RoiApplicationType != RoiApplicationType.SDS)
                        AddRoiToAvailableRoiList(item);
                }
                foreach (var item in _disabledRoiConfiguration.Rois)
                {
                    if (item.RoiApplicationType != RoiApplicationType.SDS)
                        AddRoiToAvailableRoiList(item, true);
                }
                AssignRoiDictionary();
            }
        }

        private void AssignRoiDictionary()
        {
            // Rebuilds the map from the stored groups. Dictionary.Add throws if the same ROI name
            // is listed in two groups.
            _assignedRoiDictionary = new Dictionary<string, string>();
            foreach (var roiGroupItem in RoiGroupList)
            {
                foreach (var roiItem in roiGroupItem.AvailableRoisList)
                {
                    _assignedRoiDictionary.Add(roiItem.Name, roiGroupItem.Name);
                }
            }
        }

        private void AddRoiToAvailableRoiList(RegionOfInterest roi, bool isDisabled = false)
        {

            var availableRoi = new AvailableRois()
            {
                Name = roi.Name,
                ROI = roi,
                IsDisabled = isDisabled
            };
            // Deduplicates by name, so a repeated add event for the same ROI leaves a single row.
            if (!AvailableRoiList.Any(item => item.Name == availableRoi.Name))
                AvailableRoiList.Add(availableRoi);
            RaisePropertyChanged("CanAddRoiGroup");
        }

        private void RemoveRoiFromAvailableRoiList(AvailableRois roi)
        {
            AvailableRoiList.Remove(roi);
        }

        private void RoiConfiguration_RoiConfigurationChanged(object sender, RoiConfigurationChangedEventArgs e)
        {
            if (e.RoiChangeType == RoiChangeType.Add)
            {
                // Only Add and Remove change types are handled. SDS ROIs are filtered here as they
                // are in Initialize.
                if (_roiConfiguration.Rois.FirstOrDefault(x => x.Name == e.Roi.Name) == null || _disabledRoiConfiguration.Rois.FirstOrDefault(x => x.Name == e.Roi.Name) == null)
                {
                    if (e.Roi.RoiApplicationType != RoiApplicationType.SDS)
                        AddRoiToAvailableRoiList(e.Roi);
                }
            }
            else if (e.RoiChangeType == RoiChangeType.Remove)
            {
                // An ROI still present in the disabled configuration keeps its row. Only ROIs gone
                // from both configurations are removed from the checklist and from their group.
                if (_disabledRoiConfiguration.Rois.FirstOrDefault(x => x.Name == e.Roi.Name) == null)
                {
                    var availableRoi = AvailableRoiList.FirstOrDefault(x => x.Name == e.Roi.Name);
                    if (availableRoi != null)
                    {
                        RemoveRoiFromAvailableRoiList(availableRoi);

                        // Rebuilds the owning group from its edit-mode checkbox states. The ROI
                        // removed from the available list is not re-added, so the group loses it.
                        // Only the first group containing the ROI is handled.
                        foreach (var roiGroup in RoiGroupList)
                        {
                            if (roiGroup.AvailableRoisList.FirstOrDefault(x => x.Name == e.Roi.Name) != null)
                            {
                                // GroupName is set to the group's own name so that AddRoiGroup
                                // recreates the group under the same name and GroupId. IsEdit is
                                // forced on so LoadAvailableRois re-checks the group's remaining
                                // members, then restored. If the removed ROI was the group's only
                                // member, nothing is left checked and enabled, so AddRoiGroup adds
                                // no group and the group disappears.
                                SelectedRoiGroup = roiGroup;
                                GroupName = SelectedRoiGroup.Name;
                                var wasEdit = IsEdit;
                                IsEdit = true;
                                LoadAvailableRois();
                                IsEdit = wasEdit;
                                EditRoiGroup();
                                return;
                            }
                        }
                    }
                }

            }
        }

        #endregion private methods

        #region Public Methods

        /// <summary>
        /// Sets each row to one of three states. An ROI in the group being edited is checked and
        /// enabled. An ROI in another group is checked and disabled. An unassigned ROI is unchecked
        /// and enabled. Outside edit mode, every assigned ROI counts as another group's. In edit
        /// mode SelectedRoiGroup must be non-null. Example: with map {A: G1, B: G2} and G1 being
        /// edited, A is checked and enabled, B is checked and disabled, and an unassigned C is
        /// unchecked.
        /// </summary>
        public void LoadAvailableRois()
        {
            IsError = false;
            ErrorMessage = string.Empty;
            foreach (var item in AvailableRoiList.ToList<AvailableRois>())
            {
                if (IsEdit)
                {
                    GroupName = SelectedRoiGroup.Name;
                    //Check if roi in selected group
                    if (_assignedRoiDictionary.ContainsKey(item.Name) && _assignedRoiDictionary[item.Name] == SelectedRoiGroup.Name)
                    {
                        item.IsChecked = true;
                        item.IsDisabled = false;
                    }
                    //If this ROi is not in selected group, but assigned to another group, disable and mark check
                    else if (_assignedRoiDictionary.ContainsKey(item.Name))
                    {
                        item.IsDisabled = true;
                        item.IsChecked = true;
                    }
                    else
                    {
                        item.IsDisabled = false;
                        item.IsChecked = false;
                    }

                }
                else
                {
                    if (_assignedRoiDictionary.ContainsKey(item.Name))
                    {
                        item.IsDisabled = true;
                        item.IsChecked = true;
                    }
                    else
                    {
                        item.IsDisabled = false;
                        item.IsChecked = false;
                    }
                }
            }
        }

        public bool CheckForErrors()
        {
            IsError = false;
            try
            {
                // The duplicate-name check ignores the group being edited, so it may keep its
                // name. This check comes before the empty-name check, so an empty name that
                // matches an existing group reports the duplicate message.
                if (RoiGroupList.Any(roiGrp => roiGrp.Name == GroupName && !(IsEdit && SelectedRoiGroup != null && roiGrp.Name == SelectedRoiGroup.Name)))
                {
                    IsError = true;
                    ErrorMessage = StringResources.RoiGroup_GroupWithSameNameError;
                }
                else if (string.IsNullOrWhiteSpace(GroupName))
                {
                    IsError = true;
                    ErrorMessage = StringResources.RoiGroup_PleaseEnterName;
                }
                else if (!AvailableRoiList.Any(roiList => roiList.IsChecked && roiList.IsDisabled == false))
                {
                    IsError = true;
                    ErrorMessage = StringResources.RoiGroup_SelectAtLeastOneRoi;
                }

            }
            catch (Exception exc)
            {
                // Any exception here counts as a validation failure, so the caller sees true and
                // does not save.
                IsError = true;
                ErrorLogService.Error(GetType(), "Error when saving roi group", exc, "CheckForErrors");
                var exceptionVM = new ExceptionWindowViewModel(exc);
            }

            return IsError;
        }

        /// <summary>
        /// Collects the rows that are checked, enabled and unassigned into a new group named
        /// GroupName, and records each one in the assignment map. The outer Any also counts checked
        /// rows that are disabled. The inner condition is what selects the members.
        /// </summary>
        public void AddRoiGroup()
        {
            if (AvailableRoiList.Any(roiList => roiList.IsChecked))
            {
                RoiGroup roiGroup = null;
                foreach (var item in AvailableRoiList.ToList<AvailableRois>())
                {
                    if (item.IsChecked && !item.IsDisabled && !_assignedRoiDictionary.ContainsKey(item.Name))
                    {
                        // The group is created on the first qualifying row, so no empty group is
                        // ever stored.
                        if (roiGroup == null)
                        {
                            roiGroup = new RoiGroup();
                            roiGroup.Name = GroupName;
                            roiGroup.AvailableRoisList = new List<AvailableRois>();
                            roiGroup.GroupId = new TagId(_deviceName, GroupName).ToString();
                        }
                        roiGroup.AvailableRoisList.Add(item);
                        _assignedRoiDictionary.Add(item.Name, GroupName);
                    }
                }
                if (roiGroup != null)
                    _roiGroupSettings.AddRoiGroup(roiGroup);
            }
            RaisePropertyChanged("CanAddRoiGroup");
        }

        /// <summary>
        /// Rebuilds the selected group: the delete frees its ROIs, then the add collects the rows
        /// still checked and enabled under the current GroupName, which may rename the group. The
        /// selection is cleared in every case.
        /// </summary>
        public void EditRoiGroup()
        {
            var roiGroup = SelectedRoiGroup;
            if (SelectedRoiGroup != null)
            {
                if (RoiGroupList.Any(roiGrp => roiGrp.Name == roiGroup.Name))
                {
                    DeleteRoiGroup();
                    AddRoiGroup();
                }
                RaisePropertyChanged("CanAddRoiGroup");
            }
            SelectedRoiGroup = null;
        }

        /// <summary>
        /// Groups are matched by name. Freeing a group's ROIs from the map and enabling their rows
        /// makes them available to the next AddRoiGroup. Returns false and clears the selection
        /// when nothing matches.
        /// </summary>
        public bool DeleteRoiGroup()
        {
            var roiGroup = SelectedRoiGroup;
            if (SelectedRoiGroup != null && RoiGroupList.Any(roiGrp => roiGrp.Name == roiGroup.Name))
            {
                foreach (var item in SelectedRoiGroup.AvailableRoisList)
                {
                    _assignedRoiDictionary.Remove(item.Name);
                    item.IsDisabled = false;
                }
                roiGroup.IsEnabled = true;
                _roiGroupSettings.RemoveRoiGroup(roiGroup);
                RaisePropertyChanged("CanAddRoiGroup");
                return true;
            }
            else
            {
                SelectedRoiGroup = null;
                return false;
            }
        }

        public void DeleteAllRoiGroups()
        {
            // Clears the settings' collection directly instead of calling RemoveRoiGroup for each
            // group, then resets every row and the map so that all ROIs are free again.
            RoiGroupList.Clear();
            foreach (var item in AvailableRoiList.ToList<AvailableRois>())
            {
                item.IsDisabled = false;
                item.IsChecked = false;
            }
            _assignedRoiDictionary.Clear();
        }

        public override void Dispose()
        {
            // Detaches from the configuration's event, so later ROI changes no longer update this
            // view model's list or groups.
            _roiConfiguration.RoiConfigurationChanged -= RoiConfiguration_RoiConfigurationChanged;
            base.Dispose();
        }
    }

    #endregion Public Methods
}

/*
 * View model for an ROI settings dialog. The constructor resolves the tag store and IO server from
 * the service locator and builds a sorted list of numeric tag ids for the user to pick from. It
 * wraps the configuration's ROIs in RoiSelection objects, splitting them into ordinary PC ROIs and
 * at most one SDS ROI, and turns each PC ROI's stored reference ids into names for the dialog. The
 * OK command runs ValidateRois, which stops at the first failing rule, puts its message in
 * ErrorStatus and keeps the dialog open; otherwise it requests a close with true. UpdateRois turns
 * the chosen names back into ids and pushes each selection into its ROI, and Dispose releases
 * every selection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.IO;
using DalneTec.Tags;
using DalneTec.UI.Wpf.DisplaySettings;
using Microsoft.Win32;
using Prism.Commands;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class RoiSettingsWindowViewModel : MessageViewModel
    {
        /// <summary>
        /// Number of blank slots CreateDefaults makes when the caller passes an empty, non-null
        /// collection.
        /// </summary>
        private const int UserDefinedConfigurationSlots = 10;
        /// <summary>
        /// Resolved once in the constructor. IsTagBindedToIOPair treats a null server as "not
        /// bound".
        /// </summary>
        private readonly IOServer _ioServer;
        private bool _isValid;
        private string _errorStatus;
        private bool _hideRois;
        private System.Windows.Media.Color _displayColor;
        private System.TimeSpan _rocTimePeriod;
        private AlarmParameter _rocParameter;
        /// <summary>
        /// Stays null when the caller passes no collection, which makes
        /// ShowUserDefinedConfigurations false.
        /// </summary>
        private List<UserDefinedConfiguration> _userDefinedConfigurationList;

        public RoiSettingsWindowViewModel(RoiSettings roiSettings, RoiConfiguration roiConfiguration, IEnumerable<UserDefinedConfiguration> userDefinedConfigurations = null)
        {
            
            ErrorStatus = "";
            var tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            _ioServer = ServiceLocator.Current.GetInstance<IOServer>();
            // Builds one "ROI n" entry from every ROI, including SDS and dynamic ones. ToList
            // gives the emissivity list its own instance with the same contents.
            var roiBackgroundTempIds = roiConfiguration.Rois.Select(x => $"ROI {x.Number}").ToList();
            var roiEmissivityTempIds = roiBackgroundTempIds.ToList();
            var namesList = new List<string>();
            // ToArray snapshots the tag values before filtering. Only tags marked LoggingVisible
            // whose DataType passes IsNumericType are offered.
            foreach (var tag in tagStore.TagList.Values.ToArray().Where(t => t.LoggingVisible && IsNumericType(t.DataType)))
            {
                namesList.Add(tag.Id.ToString());
            }
            // Sorted with the default string comparer, so the choice list is alphabetical rather
            // than in tag store order.
            namesList.Sort();
            ReferenceTagList = namesList.ToArray();
            PCRois = new List<RoiSelection>();
            // SDS ROIs and dynamic ROIs are left out, so they can't be edited or picked by name as
            // a reference from this list.
            var roisSelection = roiConfiguration.Rois.Where(a => a.RoiApplicationType != RoiApplicationType.SDS && !a.IsDynamicRoi).Select(x => new RoiSelection(x, roiBackgroundTempIds, roiEmissivityTempIds));
            PCRois.AddRange(roisSelection);
            // Only the first SDS ROI is kept. With none, SDSRoi is null and HasSDSRois is false.
            SDSRoi = roiConfiguration.Rois.Where(a => a.RoiApplicationType == RoiApplicationType.SDS).Select(x => new RoiSelection(x, roiBackgroundTempIds, roiEmissivityTempIds)).FirstOrDefault();
            // The configuration returns the period and hands the parameter back through the out
            // argument.
            RocTimePeriod = roiConfiguration.GetRocTimePeriod(out var rocParameter);
            RocParameter = rocParameter;

            _userDefinedConfigurationList = CreateDefaults(userDefinedConfigurations);
            foreach (var pcRoi in PCRois)
            {
                // Every PC ROI shares this same array instance.
                pcRoi.ReferenceTagList = ReferenceTagList;
                if (!string.IsNullOrEmpty(pcRoi.RoiEmissivityReferenceId))
                {
                    // Maps the stored reference id to that PC ROI's name. If no PC ROI has that
                    // id, the next line falls back to the first emissivity id. If that list is
                    // empty too, the selection is null.
                    pcRoi.SelectedRoiEmissivityReference = PCRois.FirstOrDefault(x => x.Id == pcRoi.RoiEmissivityReferenceId)?.Name;
                    pcRoi.SelectedRoiEmissivityReference ??= pcRoi.RoiEmissivityIds.FirstOrDefault();
                }
                else
                {
                    pcRoi.SelectedRoiEmissivityReference = pcRoi.RoiEmissivityIds.FirstOrDefault();
                }

                // Same resolution as for emissivity, but the fallback uses RoiIds.
                if (!string.IsNullOrEmpty(pcRoi.RoiBackgroundReferenceId))
                {
                    pcRoi.SelectedRoiBackgroundReference = PCRois.FirstOrDefault(x => x.Id == pcRoi.RoiBackgroundReferenceId)?.Name;
                    pcRoi.SelectedRoiBackgroundReference ??= pcRoi.RoiIds.FirstOrDefault();
                }
                else
                {
                    pcRoi.SelectedRoiBackgroundReference = pcRoi.RoiIds.FirstOrDefault();
                }
            }

            // The dialog shows the inverse of the saved flag.
            HideRois = !roiSettings.ShowRois;
            DisplayColor = roiSettings.DisplayColor;
            // Writes the color back into the configuration right away, before the user chooses OK
            // or Cancel.
            roiConfiguration.DisplayColor = DisplayColor;
            OKCommand = new DelegateCommand(() => { OnOK(); });
            CancelCommand = new DelegateCommand(() => { OnCancel(); });
            UploadCommand = new DelegateCommand<object>(OnUpload);
            ClearCommand = new DelegateCommand<object>(OnClear);
        }

        public ICommand OKCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand UploadCommand { get; }
        public ICommand ClearCommand { get; } 

        public bool IsValid
        {
            get => _isValid;
            set
            {
                _isValid = value;
                RaisePropertyChanged(nameof(IsValid));
            }
        }

        public string ErrorStatus
        {
            get => _errorStatus;
            set
            {
                _errorStatus = value;
                RaisePropertyChanged(nameof(ErrorStatus));
            }
        }

        /// <summary>
        /// Each throws once Dispose has cleared PCRois and set nothing new.
        /// </summary>
        public bool HasPCRois => PCRois.Any();
        public bool HasSDSRois => SDSRoi != null;

        public List<RoiSelection> PCRois { get; private set; }
        public RoiSelection SDSRoi { get; private set; }

        public string[] ReferenceTagList { get; private set; }

        public bool HideRois
        {
            get => _hideRois;
            set
            {
                _hideRois = value;
                RaisePropertyChanged(nameof(HideRois));
            }
        }

        public System.Windows.Media.Color DisplayColor
        {
            get => _displayColor;
            set
            {
                _displayColor = value;
                RaisePropertyChanged(nameof(DisplayColor));
            }
        }

        public System.TimeSpan RocTimePeriod
        {
            get => _rocTimePeriod;
            set
            {
                _rocTimePeriod = value;
                RaisePropertyChanged(nameof(RocTimePeriod));
            }
        }
        public AlarmParameter RocParameter
        {
            get => _rocParameter;
            set
            {
                _rocParameter = value;
                RaisePropertyChanged(nameof(RocParameter));
            }
        }
        public List<UserDefinedConfiguration> UserDefinedConfigurations => _userDefinedConfigurationList;

        public bool ShowUserDefinedConfigurations => _userDefinedConfigurationList != null;

        public bool ShowSDSRoiTab { get; set; }

        public double TemperatureRangeMin { get; set; }
        public double TemperatureRangeMax { get; set; }

        public int VideoWidth { get; set; }
        public int VideoHeight { get; set; }

        /// <summary>
        /// Writes selections back into their ROIs. The SDS ROI goes through the same loop, so its
        /// references are resolved against PC ROIs as well.
        /// </summary>
        public void UpdateRois()
        {
            var newRois = new List<RoiSelection>();
            if(HasPCRois)
                newRois.AddRange(PCRois);
            if(HasSDSRois)
                newRois.Add(SDSRoi);

            foreach (var roiSelection in newRois)
            {
                // The name is looked up only among PC ROIs. A name that matches none gives a null
                // id, which clears the reference.
                roiSelection.RoiBackgroundReferenceId = PCRois.FirstOrDefault(x=> x.Name == roiSelection.SelectedRoiBackgroundReference)?.Id;
                roiSelection.RoiEmissivityReferenceId = PCRois.FirstOrDefault(x=> x.Name == roiSelection.SelectedRoiEmissivityReference)?.Id;
                roiSelection.UpdateRoi();
            }
        }

        /// <summary>
        /// On failure, nothing closes and ErrorStatus holds the message for the first failing ROI.
        /// </summary>
        private void OnOK()
        {
            if (ValidateRois())
            {
                OnCloseRequest(true);
            }
        }

        /// <summary>
        /// The command parameter comes from the binding. Anything that isn't a
        /// UserDefinedConfiguration is ignored.
        /// </summary>
        private void OnUpload(object selectedConfiguration)
        {
            var config = selectedConfiguration as UserDefinedConfiguration;
            if (config != null)
            {
                var openFileDialog = new OpenFileDialog
                {
                    DefaultExt = ".landroi",
                    Filter = "Land ROI (*.landroi)|*.landroi",
                    Title = StringResources.Roi_ImportRoiConfig
                };

                var result = openFileDialog.ShowDialog();
                // ShowDialog returns bool?, so comparing with true treats both null and false as
                // cancel.
                if (result == true)
                {
                    // The entry is looked up by ID in this view model's own list, and that entry,
                    // not the bound object, gets the new path.
                    var selectedConfig = _userDefinedConfigurationList.FirstOrDefault(item => item.ID == config.ID);
                    if (selectedConfig != null)
                    {
                        selectedConfig.ROIConfigurationPath = openFileDialog.FileName;
                    }
                }
            }

        }

        private void OnClear(object selectedConfiguration)
        {
            var config = selectedConfiguration as UserDefinedConfiguration;
            if (config != null)
            {
                var selectedConfig = _userDefinedConfigurationList.FirstOrDefault(item => item.ID == config.ID);
                if (selectedConfig != null)
                {
                    // Sets an empty string, unlike the single-space paths CreateDefaults puts in
                    // new slots.
                    selectedConfig.ROIConfigurationPath = "";
                }
            }
        }

        private void OnCancel()
        {
            OnCloseRequest(false);
        }

        /// <summary>
        /// Checks only PC ROIs, in list order, and returns on the first broken rule. Emissivity
        /// rules run first, then background rules, then the two thresholds.
        /// </summary>
        private bool ValidateRois()
        {
            foreach (var roiSelection in PCRois)
            {
                // In these three emissivity modes, the emissivity tag must not be bound to an IO
                // pair.
                if ((roiSelection.RoiEmissivityMode == RoiEmissivityMode.ExternalTemperature) ||
                    (roiSelection.RoiEmissivityMode == RoiEmissivityMode.ReferenceRoi) ||
                    (roiSelection.RoiEmissivityMode == RoiEmissivityMode.Tag))
                {
                    if (IsTagBindedToIOPair(roiSelection.EmissivityTagId))
                    {
                        ErrorStatus = roiSelection.Name + " " + StringResources.RoiSettings_IOPair_Validation_Emissivity_Warning;
                        return false;
                    }
                }

                // In IO mode, the emissivity tag must be bound to an IO pair.
                if (roiSelection.RoiEmissivityMode == RoiEmissivityMode.IO
                    && !IsTagBindedToIOPair(roiSelection.EmissivityTagId))
                {
                    ErrorStatus = roiSelection.Name + " " + StringResources.RoiSettings_IOPair_Validation_Emissivity_Warning1;
                    return false;
                }

                // In Tag mode, the external temperature tag must also be bound to an IO pair.
                if (roiSelection.RoiEmissivityMode == RoiEmissivityMode.Tag
                    && !IsTagBindedToIOPair(roiSelection.ExternalTemperatureTagId))
                {
                    ErrorStatus = roiSelection.Name + " " + StringResources.RoiSettings_IOPair_Validation_Emissivity_Warning2;
                    return false;
                }

                // A reference ROI must be chosen and must not point straight back at this one.
                if (roiSelection.RoiEmissivityMode == RoiEmissivityMode.ReferenceRoi)
                {
                    var result = ValidateRoiEmissivityCorrection(roiSelection);
                    if (!result)
                    {
                        return result;
                    }
                }
                // For background, Tag and ReferenceRoi modes require an unbound background tag,
                // and IO mode requires a bound one.
                if ((roiSelection.RoiBackgroundMode == RoiBackgroundMode.Tag)
                    || (roiSelection.RoiBackgroundMode == RoiBackgroundMode.ReferenceRoi))
                {
                    if (IsTagBindedToIOPair(roiSelection.BackgroundTempTagId))
                    {
                        ErrorStatus = roiSelection.Name + " " + StringResources.RoiSettings_IOPair_Validation_Background_Warning;
                        return false;
                    }
                }

                if (roiSelection.RoiBackgroundMode == RoiBackgroundMode.IO
                   && !IsTagBindedToIOPair(roiSelection.BackgroundTempTagId))
                {
                    ErrorStatus = roiSelection.Name + " " + StringResources.RoiSettings_IOPair_Validation_Background_Warning1;
                    return false;
                }
                if (roiSelection.RoiBackgroundMode == RoiBackgroundMode.ReferenceRoi)
                {
                    var result = ValidateRoiBackgroundCorrection(roiSelection);
                    if (!result)
                    {
                        return result;
                    }
                }

                // The range check is inclusive. With Min 0 and Max 1000, a threshold of 1000
                // passes and 1000.5 fails. If the range is never set, both bounds are 0, so only
                // an enabled threshold of exactly 0 passes.
                if (roiSelection.IsCorrectionLowThreshold)
                {
                    if (roiSelection.CorrectionLowThreshold < TemperatureRangeMin || roiSelection.CorrectionLowThreshold > TemperatureRangeMax)
                    {
                        ErrorStatus = $"{roiSelection.Name}: {StringResources.RoiSettings_LowLimitColHeader} {StringResources.ROISettings_Thresholds_Validation_Error} {TemperatureRangeMin} - {TemperatureRangeMax}";
                        return false;
                    }
                }

                if (roiSelection.IsCorrectionHighThreshold)
                {
                    if (roiSelection.CorrectionHighThreshold < TemperatureRangeMin || roiSelection.CorrectionHighThreshold > TemperatureRangeMax)
                    {
                        ErrorStatus = $"{roiSelection.Name}: {StringResources.RoiSettings_HighLimitColHeader} {StringResources.ROISettings_Thresholds_Validation_Error} {TemperatureRangeMin} - {TemperatureRangeMax}";
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// With no IO server, every tag counts as unbound. Then IO-mode ROIs fail validation and
        /// the "must not be bound" checks pass.
        /// </summary>
        private bool IsTagBindedToIOPair(TagId tagId)
        {
            if (_ioServer == null)
                return false;
            return _ioServer.CheckIfTagIsBindedToIOPair(tagId);
        }

        /// <summary>
        /// Matches exact types only, so float, long and similar types are not offered as reference
        /// tags.
        /// </summary>
        private static bool IsNumericType(System.Type type)
        {
            return type == typeof(TimedDouble) ||
                type == typeof(double) ||
                type == typeof(int) ||
                type == typeof(short);
        }

        /// <summary>
        /// Fails when no reference is chosen, or when the chosen PC ROI has its own emissivity
        /// reference set to this ROI's name. A loop through three or more ROIs isn't checked here.
        /// </summary>
        private bool ValidateRoiEmissivityCorrection(RoiSelection roiSelection)
        {
            if (string.IsNullOrEmpty(roiSelection.SelectedRoiEmissivityReference))
            {
                ErrorStatus = roiSelection.Name + " " + StringResources.RoiSettings_Reference_Validation_Null_Check;
                return false;
            }

            var roiSelect = PCRois.FirstOrDefault(x => x.Name == roiSelection.SelectedRoiEmissivityReference);
            // A reference name that matches no PC ROI gives null here and passes.
            if (roiSelect != null && roiSelect.IsRoiEmissivityReferenceSelected
                                  && roiSelect.SelectedRoiEmissivityReference == roiSelection.Name)
            {
                ErrorStatus = StringResources.RoiSettings_Cyclic_Reference_Validation_Error + " " +
                              roiSelection.Name;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same two checks as the emissivity version, applied to the background reference.
        /// </summary>
        private bool ValidateRoiBackgroundCorrection(RoiSelection roiSelection)
        {
            if (string.IsNullOrEmpty(roiSelection.SelectedRoiBackgroundReference))
            {
                ErrorStatus = roiSelection.Name + " " + StringResources.RoiSettings_Reference_Validation_Null_Check1;
                return false;
            }
            var roiSelect =PCRois.FirstOrDefault(x => x.Name == roiSelection.SelectedRoiBackgroundReference);
            if (roiSelect != null && roiSelect.IsRoiBackgroundReferenceSelected &&
                roiSelect.SelectedRoiBackgroundReference == roiSelection.Name)
            {
                ErrorStatus = StringResources.RoiSettings_Cyclic_Reference_Validation_Error + " " +
                              roiSelection.Name;
                return false;

            }
            return true;
        }

        /// <summary>
        /// Null input returns null, which hides the section. A non-empty input is copied into new
        /// UserDefinedConfiguration objects, so edits don't change the caller's instances. An empty
        /// input yields slots 1 to 10, each with single-space paths.
        /// </summary>
        private static List<UserDefinedConfiguration> CreateDefaults(IEnumerable<UserDefinedConfiguration> userDefinedConfigurations)
        {
            if (userDefinedConfigurations == null)
            {
                return null;
            }
            
            var configurations = new List<UserDefinedConfiguration>();

            if (userDefinedConfigurations.Any())
            {
                foreach (var item in userDefinedConfigurations)
                {
                    configurations.Add(new UserDefinedConfiguration(item.ID, item.ROIConfigurationPath, item.PaletteConfigurationPath));
                }
            }
            else
            {
                for (int i = 1; i <= UserDefinedConfigurationSlots; i++)
                {
                    configurations.Add(new UserDefinedConfiguration(i, " ", " "));
                }
            }
            
            return configurations;
        }
        /// <summary>
        /// Disposes every PC selection and clears the list, then the SDS selection, then the base
        /// view model.
        /// </summary>
        public override void Dispose()
        {
            if (PCRois != null)
            {
                foreach (var roiSelection in PCRois)
                {
                    roiSelection?.Dispose();
                }

                PCRois.Clear();
                
            }

            SDSRoi?.Dispose();
            
            base.Dispose();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Common.Settings.ROIFunction;
using DalneTec.Devices.Api;
using DalneTec.Processors.ROIFunctions;
using DalneTec.UI.Wpf.Resources;
using Prism.Commands;


namespace DalneTec.UI.Wpf.ViewModels.ROIFunctions;

/// <summary>
/// Editable item for a single ROI Function shown in a device group.
/// </summary>
public sealed class ROIFunctionConfigurationItem
    : MessageViewModel
{
    /// <summary>
    /// Captured at construction and never changed, so the duplicate and per-device checks can skip
    /// this item's own stored entry even after the user edits the fields.
    /// </summary>
    private readonly Guid       _originalId;
    private readonly string     _originalDeviceName;
    private readonly ROIFunctionTypes _originalFunctionType;
    private string              _validationErrorText = string.Empty;

    private PropertyChangedEventHandler? _childVmHandler;
    /// <summary>
    /// While true, the DeviceName and ROIFunction setters only store the value and do not reload
    /// ROIs or rebuild the child view model, because the constructor and UpdateSettings run those
    /// steps themselves in a fixed order.
    /// </summary>
    private bool                _isInitializing;

    /// <summary>
    /// All rois from the configuration. They are already sorted for display
    /// </summary>
    public ReadOnlyObservableCollection<TargetRoiConfiguration> EligibleRois { get; }
    private readonly ObservableCollection<TargetRoiConfiguration> _eligibleRois = [];

    public ICommand DeleteCommand { get; }
    public ICommand EditCommand { get; }
    public DelegateCommand OkCommand { get; private set; }
    public ICommand CancelCommand { get; }

    private static readonly ROIFunctionTypes[] _functionTypes = [];
    private static readonly (ROIFunctionTypes Value, string Text)[] _functionItems = [];
    public static string[] FunctionTypes { get; private set; } = [];

    /// <summary>
    /// Underlying settings;
    /// </summary>
    public ROIFunctionBlockSettings ItemSettings { get; set; }

    /// <summary>
    /// Gets the currently selected function view model, based on the selected function type.
    /// </summary>
    public IFunctionSettingsViewModel? CurrentFunctionViewModel { get; private set; }

    private readonly ROIFunctionService _roiFunctionService;
    private bool _dataValid;

    static ROIFunctionConfigurationItem()
    {
        // Only types with non-empty display text are kept, so FunctionTypes, _functionTypes and
        // SelectedFunctionIndex share one index; any other enum value maps to index -1.
        _functionItems = Enum.GetValues<ROIFunctionTypes>().Select(v => (v, GetFunctionNameText(v))).Where(x => !string.IsNullOrWhiteSpace(x.Item2)).ToArray();
        _functionTypes = _functionItems.Select(x => x.Item1).ToArray();
        FunctionTypes = _functionItems.Select(x => x.Item2).ToArray();
    }

    /// <summary>
    /// Callbacks invoked by the DeleteCommand and the EditCommand
    /// </summary>
    public delegate void DeleteCommandCallbackDelegate(ROIFunctionConfigurationItem item);
    public delegate void EditCommandCallbackDelegate(ROIFunctionConfigurationItem item);

    public ROIFunctionConfigurationItem(ROIFunctionBlockSettings settings, DeleteCommandCallbackDelegate deleteCallback, EditCommandCallbackDelegate editCallback, ROIFunctionService roiFunctionService)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(deleteCallback);
        ArgumentNullException.ThrowIfNull(editCallback);
        ArgumentNullException.ThrowIfNull(roiFunctionService);

        _isInitializing = true;

        _originalId = settings.Id;

        _roiFunctionService = roiFunctionService;

        _originalDeviceName = settings.DeviceName;
        _originalFunctionType = settings.FunctionType;
        EligibleRois = new ReadOnlyObservableCollection<TargetRoiConfiguration>(_eligibleRois);

        ItemSettings = settings;

        // Goes through the setter while initializing so no ROI reload happens before
        // LoadFunctionTypeParameters has set up the function setting.
        DeviceName = settings.DeviceName;

        DeleteCommand = new DelegateCommand(() => deleteCallback(this));
        EditCommand = new DelegateCommand(() => editCallback(this));
        CancelCommand = new DelegateCommand(OnCancel);
        OkCommand = new DelegateCommand(OnSave, CanSave);

        // Order matters: the function setting must exist before LoadEligibleRois reads TargetRoi
        // from it, and RebuildFunctionVM throws unless that setting is Wedge or AnchorTracking.
        LoadFunctionTypeParameters();
        LoadEligibleRois();
        RebuildFunctionVM();    // This will make named member CurrentFunctionViewModel not nullable, or fail!

        _isInitializing = false;
    }

    internal void UpdateSettings(ROIFunctionBlockSettings newSettings)
    {
        ArgumentNullException.ThrowIfNull(newSettings);

        _isInitializing = true;

        try
        {
            // Copies into the existing settings object, so the reference held by ItemSettings
            // stays the same and the reloads below read the new values.
            ItemSettings.CopyFrom(newSettings);

            LoadFunctionTypeParameters();
            LoadEligibleRois();
            RebuildFunctionVM();    // This will make named member CurrentFunctionViewModel not nullable, or fail!

            RaisePropertyChanged(nameof(Name));
            RaisePropertyChanged(nameof(FunctionName));
            RaisePropertyChanged(nameof(ROIFunction));
            RaisePropertyChanged(nameof(RoiDisplayName));
            RaisePropertyChanged(nameof(CurrentFunctionViewModel));
        }
        finally
        {
            // Cleared in finally so a failed rebuild does not leave the setters stuck in
            // initializing mode.
            _isInitializing = false;
        }
    }


    #region model passthrough

    public string Name
    {
        get => ItemSettings.Name;
        set
        {
            // Stored trimmed, and null becomes empty, so the name checks in ValidateAll see the
            // same value that gets saved.
            var v = value?.Trim() ?? string.Empty;
            if (ItemSettings.Name == v)
                return;

            ItemSettings.Name = v;
            RaisePropertyChanged();
        }
    }

    public string DeviceName
    {
        get => ItemSettings.DeviceName;
        set
        {
            if (ItemSettings.DeviceName == value)
                return;

            ItemSettings.DeviceName = value;

            // A device change can make the chosen ROI invalid, so the list is rebuilt and a
            // missing TargetRoi is cleared.
            if (!_isInitializing)
                LoadEligibleRois();
            RaisePropertyChanged();
        }
    }

    public ROIFunctionTypes ROIFunction
    {
        get => ItemSettings.FunctionType;
        set
        {
            if (ItemSettings.FunctionType == value)
                return;

            ItemSettings.FunctionType = value;
            if (!_isInitializing)
            {
                // Order matters: a new function type may swap in a new setting object (dropping
                // InputROI), then the ROI list is filtered for it, then the child view model is
                // rebuilt to wrap the new object.
                LoadFunctionTypeParameters();
                LoadEligibleRois();
                RebuildFunctionVM();
            }
            RaisePropertyChanged();
            RaisePropertyChanged(nameof(FunctionName));
            RaisePropertyChanged(nameof(SelectedFunctionIndex));
            RaisePropertyChanged(nameof(CurrentFunctionSetting));
        }
    }

    /// <summary>
    /// Currently related function settings instance matching CurrentFunctionViewModel
    /// </summary>
    public FunctionSetting? CurrentFunctionSetting => ItemSettings.FunctionSetting;

    public int SelectedFunctionIndex
    {
        get => Array.IndexOf(_functionTypes, ROIFunction);
        set
        {
            // Out-of-range values, such as -1 from an unselected combo box, are ignored.
            if (value >= 0 && value < _functionTypes.Length)
                ROIFunction = _functionTypes[value];
        }
    }

    public string FunctionName
    {
        get => GetFunctionNameText(ItemSettings.FunctionType);
    }

    /// <summary>
    /// ru is used as it stands here; TemperatureUnit and Devices are read from it each time they
    /// are requested.
    /// </summary>
    public string TemperatureUnit => ru.DisplaySettings.TemperatureUnits.ToString();

    /// <summary>
    /// Rendering the names of all configured devices to the UI for DataBinding.
    /// </summary>
    public List<string> Devices => ru.DeviceSettings.Devices.Select(d => d.DeviceName).ToList();

    /// <summary>
    /// Return a display name as device name - display name
    /// </summary>
    public string RoiDisplayName => $"{DeviceName} -  {TargetRoiConfiguration.GetDisplayName(_eligibleRois, ItemSettings.FunctionSetting?.InputROI ?? string.Empty)}";

    /// <summary>
    /// Rendering the TargetRoi Setting to the UI for DataBinding.
    /// </summary>
    public string TargetRoi
    {
        get => ItemSettings?.FunctionSetting?.InputROI ?? string.Empty;
        set
        {
            // With no function setting there is nowhere to store the ROI, so the value is dropped.
            if (ItemSettings?.FunctionSetting == null)
                return;

            if (ItemSettings.FunctionSetting.InputROI == value)
                return;

            ItemSettings.FunctionSetting.InputROI = value;

            RaisePropertyChanged(nameof(TargetRoi));
            RaisePropertyChanged(nameof(RoiDisplayName));
        }
    }

    /// <summary>
    /// Rendering the ValidationErrorText to the UI for DataBinding.
    /// </summary>
    public string ValidationErrorText
    {
        get => _validationErrorText;
        set
        {
            if (_validationErrorText == value)
                return;

            _validationErrorText = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Determining whether the UserPannel Settings data is valid and determining whether the OkCommand button is enabled.
    /// </summary>
    public bool DataValid
    {
        get => _dataValid;
        private set
        {
            if (_dataValid == value)
                return;

            _dataValid = value;
            RaisePropertyChanged();

            // The null check is needed because OkCommand is assigned late in the constructor.
            OkCommand?.RaiseCanExecuteChanged();
        }
    }
    #endregion

    /// <summary>
    /// Returns device function setup type names for user interface
    /// </summary>
    private static string GetFunctionNameText(ROIFunctionTypes roiFunctionTypes)
    {
        var name = roiFunctionTypes switch
        {
            ROIFunctionTypes.Wedge => StringResources.ROIFunction_Wedge,
            ROIFunctionTypes.AnchorBasedRegionTracking => StringResources.ROIFunction_AnchorTracking,
            _ => string.Empty,
        };
        return name;
    }

    private void LoadEligibleRois()
    {
        _eligibleRois.Clear();

        var device = ru.DeviceSettings.GetDeviceConfiguration(DeviceName);
        if (device == null)
        {
            if (!string.IsNullOrEmpty(TargetRoi))
                TargetRoi = string.Empty;
            return;
        }

        if (ROIFunction == ROIFunctionTypes.Wedge || ROIFunction == ROIFunctionTypes.AnchorBasedRegionTracking)
        {
            foreach (var roi in device.RoiConfiguration.Rois)
            {
                // Only visible, rectangular ROIs rotated less than 0.01 in absolute angle count; a
                // rotation of 0.005 passes and 0.02 does not.
                if (roi.ShowRoi && roi.RoiType == RoiType.Rectangle && Math.Abs(roi.RotationAngle) < 0.01)
                {
                    _eligibleRois.Add(new TargetRoiConfiguration() { Name = roi.Name, DisplayName =roi.DisplayName});
                }
            }
        }

        // If the ROIs has already been set before, i.e., not new function, a check is needed whether the configured Roi still exist in the device configuration.
        // If it is not then it has to be reset to not found in deviceconfiguraiotn
        if (!string.IsNullOrEmpty(TargetRoi) && !_eligibleRois.Any(item => item.Name == TargetRoi))
            TargetRoi = string.Empty;

        RaisePropertyChanged(nameof(RoiDisplayName));
    }

    private void LoadFunctionTypeParameters()
    {
        switch (ROIFunction)
        {
            case ROIFunctionTypes.Wedge:
                if (ItemSettings.FunctionSetting is not WedgeFunctionSetting)
                    ItemSettings.FunctionSetting = new WedgeFunctionSetting();
                break;

            case ROIFunctionTypes.AnchorBasedRegionTracking:
                if (ItemSettings.FunctionSetting is not AnchorBasedRegionTrackingFunctionSetting)
                    ItemSettings.FunctionSetting = new AnchorBasedRegionTrackingFunctionSetting();
                break;

            default:
                // Any other type has no setting, so a later RebuildFunctionVM call will throw
                // NotSupportedException.
                ItemSettings.FunctionSetting = null;
                break;
        }
    }

    private void UnsubscribeChildVmValidity()
    {
        // The handler is detached from the old child view model before it is replaced, so a
        // discarded child cannot keep refreshing the OK command.
        if (_childVmHandler != null && CurrentFunctionViewModel != null)
        {
            CurrentFunctionViewModel.PropertyChanged -= _childVmHandler;
            _childVmHandler = null;
        }
    }

    private void SubscribeChildVmValidity(IFunctionSettingsViewModel? vm)
    {
        if (vm == null)
            return;

        // Drops any earlier handler so that only one handler is attached at a time.
        UnsubscribeChildVmValidity();

        _childVmHandler = (_, e) =>
        {
            if (e.PropertyName == nameof(IFunctionSettingsViewModel.IsValid))
                OkCommand?.RaiseCanExecuteChanged();
        };
        vm.PropertyChanged += _childVmHandler;
    }

    [MemberNotNull(nameof(CurrentFunctionViewModel))]
    private void RebuildFunctionVM()
    {
        UnsubscribeChildVmValidity();

        // Each setting type maps to its own view model, and the child wraps the same setting
        // object, so its edits go straight into ItemSettings.
        CurrentFunctionViewModel = ItemSettings.FunctionSetting switch
        {
            AnchorBasedRegionTrackingFunctionSetting anchorTrackingFunctionSetting => new AnchorBasedRegionTrackingSettingViewModel(anchorTrackingFunctionSetting),
            WedgeFunctionSetting wedgeFunctionSetting => new StripCoilerTemperatureSettingsViewModel(wedgeFunctionSetting),
            _ => throw new NotSupportedException("Unknown function setting type: " + (ItemSettings.FunctionSetting?.GetType().Name ?? "null"))
        };

        SubscribeChildVmValidity(CurrentFunctionViewModel);

        RaisePropertyChanged(nameof(CurrentFunctionViewModel));

        OkCommand?.RaiseCanExecuteChanged();
    }

    private bool CanSave()
    {
        // With no child view model, saving is allowed and ValidateAll decides the outcome.
        return CurrentFunctionViewModel?.IsValid ?? true;
    }

    /// <summary>
    /// Called when the 'Save' button/option is selected
    /// </summary>
    private void OnSave()
    {
        (bool isValid, string text) = ValidateAll(true);
        ValidationErrorText = text;
        DataValid = isValid;

        if (!isValid)
            return;

        // Checked again because the child's validity can change after CanSave last ran.
        if (!CurrentFunctionViewModel?.IsValid ?? false)
            return;

        // Closes with true only when both ValidateAll and the child view model pass.
        OnCloseRequest(true);
    }

    /// <summary>
    /// Called when the 'Cancel' button/option is selected. No changes for the configuration item has to be made
    /// </summary>
    private void OnCancel()
    {
        OnCloseRequest(false);
    }

    /// <summary>
    /// It validates all settings and function settings also. If it is one, it returns true and string.Empty.
    /// If it is not, it returns a false and a human readable reason of the validation issue.
    /// </summary>
    private (bool Valid, string Reason) ValidateAll(bool checkNameAlreadyExists)
    {
        var trimmedName = Name?.Trim() ?? string.Empty;

        // 1. Name - restricted chars
        if (string.IsNullOrWhiteSpace(trimmedName))
            return (false, StringResources.ROIFunction_Name_cannot_be_empty);

        if (!Regexes.NameRegex().IsMatch(trimmedName))
            return (false, StringResources.ROIFunction_Name_cannot_have_special_chars);

        // 2. Name - cannot duplicate another ROI function name
        if (checkNameAlreadyExists)
        {
            // Names compare trimmed and ignoring case, so "Line 1" and "line 1 " count as the same
            // name; this item's stored entry is skipped by its Id.
            var duplicate = _roiFunctionService.Settings.Functions.Any(f => f.Id != _originalId && string.Equals(f.Name?.Trim(), trimmedName, StringComparison.OrdinalIgnoreCase));
            if (duplicate)
                return (false, StringResources.ROIFunction_Name_already_used);
        }

        // 3. Device name - not empty
        if (string.IsNullOrWhiteSpace(DeviceName))
            return (false, StringResources.ROIFunction_DeviceName_Validation);

        // 4. Target ROI - not empty
        if (string.IsNullOrWhiteSpace(TargetRoi))
            return (false, StringResources.ROIFunction_TargeROI_Validation);

        // 5. If Wedge - the same device name cannot be used twice (if the wedge function was changed to any other devicename or type - it has to be corrected!)
        if (ItemSettings.FunctionType == ROIFunctionTypes.Wedge &&
            (!string.Equals(ItemSettings.DeviceName, _originalDeviceName, StringComparison.OrdinalIgnoreCase) || _originalFunctionType != ROIFunctionTypes.Wedge))
        {
            var wedgeConflict = _roiFunctionService.Settings.Functions.Any(item => item.FunctionType == ROIFunctionTypes.Wedge &&
                                                            string.Equals(item.DeviceName, ItemSettings.DeviceName, StringComparison.OrdinalIgnoreCase) &&
                                                            item.Id != _originalId);

            if (wedgeConflict)
                return (false, StringResources.ROIFunction_Wedge_type_already_exist_for_device);
        }

        //6. Anchor - one df per device only to prevent conflicting computations
        if (ItemSettings.FunctionType == ROIFunctionTypes.AnchorBasedRegionTracking &&
            (!string.Equals(ItemSettings.DeviceName, _originalDeviceName, StringComparison.OrdinalIgnoreCase) || _originalFunctionType != ROIFunctionTypes.AnchorBasedRegionTracking))
        {
            var anchorConflict = _roiFunctionService.Settings.Functions.Any(item => item.FunctionType == ROIFunctionTypes.AnchorBasedRegionTracking &&
                                                                                    string.Equals(item.DeviceName, ItemSettings.DeviceName, StringComparison.OrdinalIgnoreCase) &&
                                                                                    item.Id != _originalId);
            if (anchorConflict)
                return (false, "ROI Function anchor type alreasy exist for device");
        }

        return (true, string.Empty);   // all good
    }
}

public static partial class Regexes
{
    /// <summary>
    /// Alphanumerics, spaces, and dots allowed (no special chars)
    /// </summary>
    [GeneratedRegex(@"^[a-zA-Z0-9\s\.]+$", RegexOptions.CultureInvariant)]
    public static partial Regex NameRegex();
}

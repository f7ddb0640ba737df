/*
 * Exposes one anchor-tracking function setting to the UI as bindable properties. Each setter
 * writes straight into the wrapped setting object and raises PropertyChanged only when the value
 * actually changes. The minimum and maximum values are fixed limits for the editor and are not
 * stored in that setting.
 */
using System;
using DalneTec.Common.Settings.ROIFunction;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels.ROIFunctions;

public sealed class AnchorBasedRegionTrackingSettingViewModel : BindableBase, IFunctionSettingsViewModel
{
    private readonly AnchorBasedRegionTrackingFunctionSetting _anchorTrackingFunctionSetting;
    private bool _isValid;
    /// <summary>
    /// These plain auto-properties raise no change notification, and no setter in this class checks
    /// against them.
    /// </summary>
    public int MinConfidenceValue { get; set; } = 40;
    public int MaxConfidenceValue { get; set; } = 90;
    public int MinMovementValue { get; set; } = 5;
    public int MaxMovementValue { get; set; } = 90;

    public AnchorBasedRegionTrackingSettingViewModel(AnchorBasedRegionTrackingFunctionSetting anchorTrackingFunctionSetting)
    {
        ArgumentNullException.ThrowIfNull(anchorTrackingFunctionSetting);
        _anchorTrackingFunctionSetting = anchorTrackingFunctionSetting;
        // Sets IsValid to true once at construction; nothing here ever sets it back to false.
        Validate();
    }

    public bool IsValid
    {
        get => _isValid;
        private set
        {
            if (_isValid != value)
            {
                _isValid = value;
                RaisePropertyChanged();
            }
        }
    }

    /// <summary>
    /// Returns the same instance the constructor received, so edits made through this view model
    /// are already in Model without any copy step.
    /// </summary>
    public FunctionSetting Model => _anchorTrackingFunctionSetting;

    public int ThresholdValue
    {
        get => _anchorTrackingFunctionSetting.ThresholdValue;
        set
        {
            // Comparing first skips writing an equal value back, which avoids firing a redundant
            // notification.
            if (_anchorTrackingFunctionSetting.ThresholdValue != value)
            {
                _anchorTrackingFunctionSetting.ThresholdValue = value;
                RaisePropertyChanged();
            }
        }
    }

    public int MaximumMovements
    {
        get => _anchorTrackingFunctionSetting.MaximumMovements;
        set
        {
            if (_anchorTrackingFunctionSetting.MaximumMovements != value)
            {
                _anchorTrackingFunctionSetting.MaximumMovements = value;
                RaisePropertyChanged();
            }
        }
    }

    public TimeSpan? UpdateTimeInterval
    {
        get => _anchorTrackingFunctionSetting.UpdateTimeInterval;
        set
        {
            // The setting always holds an interval, so a cleared box (null) keeps the one stored.
            if (value is { } interval && _anchorTrackingFunctionSetting.UpdateTimeInterval != interval)
            {
                _anchorTrackingFunctionSetting.UpdateTimeInterval = interval;
                RaisePropertyChanged();
            }
        }
    }

    private void Validate()
    {
        IsValid = true;
    }
}

/*
 * Exposes a WedgeFunctionSetting's values as bindable properties for an editor, writing each
 * change straight through to the wrapped setting and raising a notification only when the value
 * actually differs. The leading and trailing edge offsets share a budget of 100: changing one
 * refreshes the other's allowed maximum and re-runs validation, and IsValid reports whether their
 * sum stays within that budget. Model returns the same setting object, so edits are visible to
 * whoever holds it without a separate save step.
 */
using DalneTec.Common.Settings.ROIFunction;
using DalneTec.UI.Wpf.ViewModels.ROIFunctions;
using Prism.Mvvm;
using System;
using System.Windows.Media;

namespace DalneTec.UI.Wpf.ViewModels.ROIFunctions;

public sealed class StripCoilerTemperatureSettingsViewModel : BindableBase, IFunctionSettingsViewModel
{
    private readonly WedgeFunctionSetting _wedgeFunctionSetting;
    /// <summary>
    /// Shared budget for LeadingEdgeOffset plus TrailingEdgeOffset, used both by the maximum
    /// properties and by Validate.
    /// </summary>
    private const int OffsetMax = 100;
    private bool _isValid;
    public StripCoilerTemperatureSettingsViewModel(WedgeFunctionSetting wedgeFunctionSetting)
    {
        ArgumentNullException.ThrowIfNull(wedgeFunctionSetting, nameof(wedgeFunctionSetting));
        _wedgeFunctionSetting = wedgeFunctionSetting;

        // Run here so IsValid reflects the offsets the setting arrived with rather than the
        // field's default of false.
        Validate();
    }

    #region public props

    public int ThresholdValue
    {
        get => _wedgeFunctionSetting.ThresholdValue;
        set
        {
            if (_wedgeFunctionSetting.ThresholdValue != value)
            {
                _wedgeFunctionSetting.ThresholdValue = value;
                RaisePropertyChanged(nameof(ThresholdValue));
            }
        }
    }

    public double RoiEmissivity
    {
        get => _wedgeFunctionSetting.RoiEmissivity;
        set
        {
            // double.Equals treats NaN as equal to NaN, unlike !=, so setting NaN again raises no
            // repeated notification.
            if (!_wedgeFunctionSetting.RoiEmissivity.Equals(value))
            {
                _wedgeFunctionSetting.RoiEmissivity = value;
                RaisePropertyChanged(nameof(RoiEmissivity));
            }
        }
    }

    public Color RoiDisplayColor
    {
        get => _wedgeFunctionSetting.RoiDisplayColor;
        set
        {
            if (!_wedgeFunctionSetting.RoiDisplayColor.Equals(value))
            {
                _wedgeFunctionSetting.RoiDisplayColor = value;
                RaisePropertyChanged(nameof(RoiDisplayColor));
            }
        }
    }

    public int LeadingEdgeOffset
    {
        get => _wedgeFunctionSetting.LeadingEdgeOffset;
        set
        {
            if (_wedgeFunctionSetting.LeadingEdgeOffset != value)
            {
                _wedgeFunctionSetting.LeadingEdgeOffset = value;
                RaisePropertyChanged(nameof(LeadingEdgeOffset));
                // The trailing maximum is derived from this offset, so anything bound to it must
                // be told to refresh.
                RaisePropertyChanged(nameof(TrailingEdgeOffsetMax));
                Validate();
            }
        }
    }

    public int TrailingEdgeOffset
    {
        get => _wedgeFunctionSetting.TrailingEdgeOffset;
        set
        {
            if (_wedgeFunctionSetting.TrailingEdgeOffset != value)
            {
                _wedgeFunctionSetting.TrailingEdgeOffset = value;
                RaisePropertyChanged(nameof(TrailingEdgeOffset));
                RaisePropertyChanged(nameof(LeadingEdgeOffsetMax));
                Validate();
            }
        }
    }

    /// <summary>
    /// Example: with TrailingEdgeOffset 30, LeadingEdgeOffsetMax is 70; the values are not clamped,
    /// so a maximum goes negative if the other offset alone exceeds 100.
    /// </summary>
    public int LeadingEdgeOffsetMax => OffsetMax - TrailingEdgeOffset;
    public int TrailingEdgeOffsetMax => OffsetMax - LeadingEdgeOffset;


    public int DeltaThreshold
    {
        get => _wedgeFunctionSetting.DeltaThreshold;
        set
        {
            if (_wedgeFunctionSetting.DeltaThreshold != value)
            {
                _wedgeFunctionSetting.DeltaThreshold = value;
                RaisePropertyChanged(nameof(DeltaThreshold));
            }
        }
    }

    public bool IsReversed
    {
        get => _wedgeFunctionSetting.IsReversed;
        set
        {
            if (_wedgeFunctionSetting.IsReversed != value)
            {
                _wedgeFunctionSetting.IsReversed = value;
                RaisePropertyChanged(nameof(IsReversed));
            }
        }
    }
    public bool IsValid
    {
        get => _isValid;
        private set
        {
            if (_isValid != value)
            {
                _isValid = value;
                RaisePropertyChanged(nameof(IsValid));
            }
        }
    }
    /// <summary>
    /// Returns the wrapped object itself, so every property set above is already applied to it.
    /// </summary>
    public  FunctionSetting Model => _wedgeFunctionSetting;

    #endregion

    #region methods

    /// <summary>
    /// Example: leading 40 plus trailing 60 gives 100, which is valid; raising trailing to 61 gives
    /// 101 and IsValid turns false. Only the two offsets are checked.
    /// </summary>
    private void Validate()
    {
        int total = _wedgeFunctionSetting.LeadingEdgeOffset
                  + _wedgeFunctionSetting.TrailingEdgeOffset;

        IsValid = total <= OffsetMax;
    }

    #endregion
}

/*
 * Holds an editable copy of one RegionOfInterest's settings: display name and colour, emissivity
 * and background modes with their references, correction thresholds, level temperature, label
 * options, level and rate-of-change alarm thresholds, and size and position. The constructors copy
 * the region's values in. After that the setters change only this object, most of them notifying
 * through RaisePropertyChanged. Nothing reaches the region until UpdateRoi writes every edited
 * value back in one pass. Mode setters also notify their derived Is...Selected flags. Threshold
 * setters keep their ordering by silently refusing any value that would break it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using DalneTec.Common;
using DalneTec.Common.AoiAlarms;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Roi;

namespace DalneTec.UI.Wpf.ViewModels;

public class RoiSelection : MessageViewModel
{
    /// <summary>
    /// The region being edited. Only UpdateRoi writes to it, and the RegionOfInterest property
    /// exposes it; no property setter touches it, so edits stay local until UpdateRoi runs.
    /// </summary>
    private readonly RegionOfInterest _roi;
    private string _displayName;
    private bool _showRois;
    private Color _displayColor;
    private RoiEmissivityMode _roiEmissivityMode;
    private double _emissivity;
    private string _selectedRoiEmissReferenceTag = string.Empty;
    private List<string> _roiEmissivityIds;
    private string _selectedRoiEmissivityReference;
    private RoiBackgroundMode _roiBackgroundMode;
    private float _backgroundTemperature;
    private List<string> _roiIds;
    private string _selectedRoiBackgroundReferenceTag;
    private string _selectedRoiBackgroundReference;
    private bool _isCorrectionHighThreshold;
    private int _correctionHighThreshold;
    private bool _isCorrectionLowThreshold;
    private int _correctionLowThreshold;
    private bool _isLevelTemperatureEnabled;
    private int _levelTemperature;
    private ROILevelTemperatureType _levelTemperatureType;
    private double _height;
    private double _width;
    private double _positionX;
    private double _positionY;
    private bool _isRoiTemperatureSelected;
    private AlarmParameter _roiTemperatureParameter;
    private bool _showRoiMinMax;
    private RoiLabelType _roiLabelType;
    private AlarmParameter _parameter;
    private double _highAlarm;
    private double _highWarning;
    private double _lowWarning;
    private double _lowAlarm;
    private double _rocFallingAlarm;
    private double _rocRisingAlarm;

    /// <summary>
    /// Copies the region's values into the view model. Name is built from the number, so Number 3
    /// gives "ROI 3"; the second constructor filters its lists against this Name.
    /// </summary>
    public RoiSelection(RegionOfInterest roi)
    {
        Name = "ROI " + roi.Number;
        // The DisplayName setter trims, so "  Kiln 1 " is stored as "Kiln 1"; a null display name
        // throws here.
        DisplayName = roi.DisplayName;
        Id = roi.Id;
        RoiType = roi.RoiType;
        ShowRois = roi.ShowRoi;
        DisplayColor = roi.DisplayColor;
        RoiBackgroundMode = roi.RoiBackgroundMode;
        BackgroundTemperature = roi.BackgroundTemperature;
        SelectedRoiBackgroundReferenceTag = roi.RoiBackgroundReferenceTag;
        RoiEmissivityMode = roi.RoiEmissivityMode;
        Emissivity = roi.Emissivity;
        EmissivityTagId = roi.EmissivityTagId;
        SelectedRoiEmissivityReferenceTag = roi.RoiEmissivityReferenceTag;
        // Order matters here. CorrectionHighThreshold is assigned while the low flag is still
        // false, so it is always taken. CorrectionLowThreshold is then checked against it if the
        // high flag is set, and a stored low at or above the high leaves that field at 0.
        IsCorrectionHighThreshold = roi.IsCorrectionHighThreshold;
        CorrectionHighThreshold = roi.CorrectionHighThresholdC;
        IsCorrectionLowThreshold = roi.IsCorrectionLowThreshold;
        CorrectionLowThreshold = roi.CorrectionLowThresholdC;
        IsLevelTemperatureEnabled = roi.IsLevelTemperatureEnabled;
        // The cast drops any fractional part, so 37.9 becomes 37.
        LevelTemperature = (int)roi.LevelTemperatureC;
        LevelTemperatureType = roi.LevelTemperatureType;
        Parameter = roi.AlarmConfig.Parameter;
        // The four level thresholds are written to the fields directly. Their setters compare each
        // value against the others, which are still 0 here, so a stored high alarm of -5 would be
        // refused.
        _highAlarm = roi.AlarmConfig.HighAlarmThreshold;
        _highWarning = roi.AlarmConfig.HighWarningThreshold;
        _lowWarning = roi.AlarmConfig.LowWarningThreshold;
        _lowAlarm = roi.AlarmConfig.LowAlarmThreshold;
        // The two rate thresholds also bypass their setters. Each setter compares against the
        // other, which is still 0 at this point, so a rising threshold of 0 or below would be
        // dropped.
        _rocRisingAlarm = roi.RocAlarmConfig.RisingAlarmThreshold;
        _rocFallingAlarm = roi.RocAlarmConfig.FallingAlarmThreshold;
        RoiLabelType = roi.RoiLabelType;
        // Size and position are copied as stored, with no bounds check.
        Height = roi.Height;
        Width = roi.Width;
        PositionX = roi.Position.X;
        PositionY = roi.Position.Y;
        _roi = roi;
    }

    /// <summary>
    /// Also fills the reference lists, leaving out any entry exactly equal to this ROI's Name so it
    /// cannot pick itself: with Name "ROI 3", ["ROI 1", "ROI 3"] becomes ["ROI 1"]. ToList builds
    /// new lists, so the caller's lists are not changed; a null list throws from Where.
    /// </summary>
    public RoiSelection(RegionOfInterest roi, List<string> roiIds, List<string> roiEmissivityIds) : this(roi)
    {
        RoiIds = roiIds.Where(x => x != Name).ToList();
        RoiEmissivityIds = roiEmissivityIds.Where(x => x != Name).ToList();
        RoiBackgroundReferenceId = roi.RoiBackgroundReferenceId;
        RoiEmissivityReferenceId = roi.RoiEmissivityReferenceId;
        ShowRoiMinMax = roi.ShowRoiMinMax;
        // The temperature flag and parameter come from the region's RoiLabel, and UpdateRoi writes
        // them back there.
        IsRoiTemperatureSelected = roi.RoiLabel.ShowRoiTemperature;
        RoiTemperatureParameter = roi.RoiLabel.RoiTemperatureParameter;
        BackgroundTempTagId = roi.BackgroundTempTagId;
        ExternalTemperatureTagId = roi.ExternalTemperatureTagId;
    }

    public string Name { get; }

    public string Id { get; }

    public string DisplayName
    {
        get => _displayName;
        set
        {
            _displayName = value.Trim();
            RaisePropertyChanged();
        }
    }

    public bool ShowRois
    {
        get => _showRois;
        set
        {
            _showRois = value;
            RaisePropertyChanged();
        }
    }

    public Color DisplayColor
    {
        get => _displayColor;
        set
        {
            _displayColor = value;
            RaisePropertyChanged();
        }
    }

    public RoiType RoiType { get; }

    public RegionOfInterest RegionOfInterest => _roi;

    /// <summary>
    /// Set once from the region and never written back by UpdateRoi; the same holds for
    /// BackgroundTempTagId and ExternalTemperatureTagId.
    /// </summary>
    public TagId EmissivityTagId { get; }

    /// <summary>
    /// The three Is...Selected flags below have no setters of their own, so UpdateEmissivityMode
    /// notifies them each time the mode changes.
    /// </summary>
    public RoiEmissivityMode RoiEmissivityMode
    {
        get => _roiEmissivityMode;
        set
        {
            _roiEmissivityMode = value;
            UpdateEmissivityMode();
            RaisePropertyChanged();
        }
    }

    public bool IsRoiEmissivitySelected => RoiEmissivityMode == RoiEmissivityMode.Emissivity;

    public bool IsRoiEmissivityReferenceSelected => RoiEmissivityMode == RoiEmissivityMode.ReferenceRoi;

    public bool IsRoiEmissivityTagSelected => RoiEmissivityMode == RoiEmissivityMode.Tag;

    public double Emissivity
    {
        get => _emissivity;
        set
        {
            _emissivity = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Plain property with no change notification. The one-argument constructor leaves it null, and
    /// UpdateRoi passes whatever it holds to the region.
    /// </summary>
    public string RoiEmissivityReferenceId { get; set; }

    public List<string> RoiEmissivityIds
    {
        get => _roiEmissivityIds;
        set
        {
            _roiEmissivityIds = value;
            RaisePropertyChanged();
        }
    }

    public string[] ReferenceTagList { get; set; }

    public string SelectedRoiEmissivityReference
    {
        get => _selectedRoiEmissivityReference;
        set
        {
            _selectedRoiEmissivityReference = value;
            RaisePropertyChanged();
        }
    }

    public string SelectedRoiEmissivityReferenceTag
    {
        get => _selectedRoiEmissReferenceTag;
        set
        {
            _selectedRoiEmissReferenceTag = value;
            RaisePropertyChanged();
        }
    }

    public static double BackgroundTemperatureMinimum => -100;

    public TagId BackgroundTempTagId { get; }

    public TagId ExternalTemperatureTagId { get; }

    /// <summary>
    /// The mode field is set before UpdateBackgroundMode runs, so bindings re-reading the three
    /// flags see the new mode.
    /// </summary>
    public RoiBackgroundMode RoiBackgroundMode
    {
        get => _roiBackgroundMode;
        set
        {
            _roiBackgroundMode = value;
            UpdateBackgroundMode();
            RaisePropertyChanged();
        }
    }

    public bool IsRoiBackgroundSelected => RoiBackgroundMode == RoiBackgroundMode.Background;

    public bool IsRoiBackgroundTagSelected => RoiBackgroundMode == RoiBackgroundMode.Tag;

    public bool IsRoiBackgroundReferenceSelected => RoiBackgroundMode == RoiBackgroundMode.ReferenceRoi;

    public float BackgroundTemperature
    {
        get => _backgroundTemperature;
        set
        {
            _backgroundTemperature = value;
            RaisePropertyChanged();
        }
    }


    /// <summary>
    /// Like RoiEmissivityReferenceId: no notification, null after the one-argument constructor, and
    /// sent to the region by UpdateRoi.
    /// </summary>
    public string RoiBackgroundReferenceId { get; set; }

    public List<string> RoiIds
    {
        get => _roiIds;
        set
        {
            _roiIds = value;
            RaisePropertyChanged();
        }
    }

    public string SelectedRoiBackgroundReferenceTag
    {
        get => _selectedRoiBackgroundReferenceTag;
        set
        {
            _selectedRoiBackgroundReferenceTag = value;
            RaisePropertyChanged();
        }
    }

    public string SelectedRoiBackgroundReference
    {
        get => _selectedRoiBackgroundReference;
        set
        {
            _selectedRoiBackgroundReference = value;
            RaisePropertyChanged();
        }
    }

    public bool IsCorrectionHighThreshold
    {
        get => _isCorrectionHighThreshold;
        set
        {
            _isCorrectionHighThreshold = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// When the low threshold is enabled, a value is kept only if it is strictly above the low one:
    /// with low 20, 20 is refused and 21 kept. A refused value changes nothing and raises no
    /// notification. Toggling either flag later does not recheck the pair.
    /// </summary>
    public int CorrectionHighThreshold
    {
        get => _correctionHighThreshold;
        set
        {
            if (_isCorrectionLowThreshold)
            {
                if (value > _correctionLowThreshold)
                {
                    _correctionHighThreshold = value;
                    RaisePropertyChanged();
                }
            }
            else
            {
                _correctionHighThreshold = value;
                RaisePropertyChanged();
            }
        }
    }

    public bool IsCorrectionLowThreshold
    {
        get => _isCorrectionLowThreshold;
        set
        {
            _isCorrectionLowThreshold = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Mirror of CorrectionHighThreshold: with the high threshold enabled, a value must be strictly
    /// below it, so with high 80, 79 is kept and 80 refused.
    /// </summary>
    public int CorrectionLowThreshold
    {
        get => _correctionLowThreshold;
        set
        {
            if (_isCorrectionHighThreshold)
            {
                if (value < _correctionHighThreshold)
                {
                    _correctionLowThreshold = value;
                    RaisePropertyChanged();
                }
            }
            else
            {
                _correctionLowThreshold = value;
                RaisePropertyChanged();
            }
        }
    }

    public bool IsLevelTemperatureEnabled
    {
        get => _isLevelTemperatureEnabled;
        set
        {
            _isLevelTemperatureEnabled = value;
            RaisePropertyChanged();
        }
    }

    public int LevelTemperature
    {
        get => _levelTemperature;
        set
        {
            _levelTemperature = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Unlike its neighbours, this setter raises no notification.
    /// </summary>
    public ROILevelTemperatureType LevelTemperatureType
    {
        get => _levelTemperatureType;
        set => _levelTemperatureType = value;
    }

    public bool IsRoiTemperatureSelected
    {
        get => _isRoiTemperatureSelected;
        set
        {
            _isRoiTemperatureSelected = value;
            RaisePropertyChanged();
        }
    }

    public AlarmParameter RoiTemperatureParameter
    {
        get => _roiTemperatureParameter;
        set
        {
            _roiTemperatureParameter = value;
            RaisePropertyChanged();
        }
    }

    public bool ShowRoiMinMax
    {
        get => _showRoiMinMax;
        set
        {
            _showRoiMinMax = value;
            RaisePropertyChanged();
        }
    }

    public bool IsDisplayTemperatureEnabled => ru.ApplicationSettings.IsBasicMode == false;

    public bool IsMinMaxEnabled => ru.ApplicationSettings.IsBasicMode == false;

    public RoiLabelType RoiLabelType
    {
        get => _roiLabelType;
        set
        {
            _roiLabelType = value;
            RaisePropertyChanged();
        }
    }

    public AlarmParameter Parameter
    {
        get => _parameter;
        set
        {
            _parameter = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Each of the four level setters accepts a value only if it lies strictly on its own side of
    /// every other threshold, keeping HighAlarm &gt; HighWarning &gt; LowWarning &gt; LowAlarm.
    /// Ties and out-of-order values are dropped without notification. With 100/80/20/0, HighAlarm
    /// 90 is kept and 80 refused.
    /// </summary>
    public double HighAlarm
    {
        get => _highAlarm;
        set
        {
            if (value > HighWarning && value > LowWarning && value > LowAlarm)
            {
                _highAlarm = value;
                RaisePropertyChanged();
            }
        }
    }

    public double HighWarning
    {
        get => _highWarning;
        set
        {
            if (value < HighAlarm && value > LowWarning && value > LowAlarm)
            {
                _highWarning = value;
                RaisePropertyChanged();
            }
        }
    }

    public double LowWarning
    {
        get => _lowWarning;
        set
        {
            if (value < HighAlarm && value < HighWarning && value > LowAlarm)
            {
                _lowWarning = value;
                RaisePropertyChanged();
            }
        }
    }

    public double LowAlarm
    {
        get => _lowAlarm;
        set
        {
            if (value < HighAlarm && value < HighWarning && value < LowWarning)
            {
                _lowAlarm = value;
                RaisePropertyChanged();
            }
        }
    }

    /// <summary>
    /// The falling threshold must stay strictly below the rising one, and vice versa. With rising
    /// at 5, a falling value of 5 is refused and 4.9 is kept.
    /// </summary>
    public double RocFallingAlarm
    {
        get => _rocFallingAlarm;
        set
        {
            if (value < RocRisingAlarm)
            {
                _rocFallingAlarm = value;
                RaisePropertyChanged();
            }
        }
    }

    public double RocRisingAlarm
    {
        get => _rocRisingAlarm;
        set
        {
            if (value > RocFallingAlarm)
            {
                _rocRisingAlarm = value;
                RaisePropertyChanged();
            }
        }
    }

    public double Height
    {
        get => _height;
        set
        {
            _height = value;
            RaisePropertyChanged();
        }
    }

    public double Width
    {
        get => _width;
        set
        {
            _width = value;
            RaisePropertyChanged();
        }
    }

    public double PositionX
    {
        get => _positionX;
        set
        {
            _positionX = value;
            RaisePropertyChanged();
        }
    }

    public double PositionY
    {
        get => _positionY;
        set
        {
            _positionY = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Only notifies; the flags compute their values from RoiEmissivityMode each time they are
    /// read.
    /// </summary>
    private void UpdateEmissivityMode()
    {
        RaisePropertyChanged(nameof(IsRoiEmissivitySelected));
        RaisePropertyChanged(nameof(IsRoiEmissivityReferenceSelected));
        RaisePropertyChanged(nameof(IsRoiEmissivityTagSelected));
    }

    private void UpdateBackgroundMode()
    {
        RaisePropertyChanged(nameof(IsRoiBackgroundSelected));
        RaisePropertyChanged(nameof(IsRoiBackgroundReferenceSelected));
        RaisePropertyChanged(nameof(IsRoiBackgroundTagSelected));
    }

    /// <summary>
    /// Pushes every edited value into the region in one pass. AlarmConfig and RocAlarmConfig are
    /// replaced with new objects rather than edited, so code still holding the old configuration
    /// objects keeps the old thresholds. Size and position are written exactly as held, with no
    /// clamping.
    /// </summary>
    public void UpdateRoi()
    {
        _roi.UpdateEmissivityAndBackgroundValues(RoiEmissivityMode, Emissivity, RoiEmissivityReferenceId,
            RoiBackgroundMode, BackgroundTemperature, RoiBackgroundReferenceId, ShowRois, ShowRoiMinMax,
            IsRoiTemperatureSelected,
            RoiTemperatureParameter, DisplayColor, DisplayName, RoiLabelType,
            IsCorrectionHighThreshold, CorrectionHighThreshold, IsCorrectionLowThreshold,
            CorrectionLowThreshold, IsLevelTemperatureEnabled,
            LevelTemperature, LevelTemperatureType);
        _roi.AlarmConfig = new AlarmConfiguration(Parameter, HighAlarm, HighWarning, LowWarning, LowAlarm);
        _roi.RocAlarmConfig = new RocAlarmConfiguration(RocRisingAlarm, RocFallingAlarm);
        _roi.RoiEmissivityReferenceTag = SelectedRoiEmissivityReferenceTag;
        _roi.RoiBackgroundReferenceTag = SelectedRoiBackgroundReferenceTag;
        _roi.Height = Height;
        _roi.Width = Width;
        _roi.Position = new Point(PositionX, PositionY);
        // The second constructor read the temperature flag and parameter from RoiLabel, so they go
        // back there. DisplayName is copied there as well.
        _roi.RoiLabel.DisplayName = DisplayName;
        _roi.RoiLabel.ShowRoiTemperature = IsRoiTemperatureSelected;
        _roi.RoiLabel.RoiTemperatureParameter = RoiTemperatureParameter;
    }
}

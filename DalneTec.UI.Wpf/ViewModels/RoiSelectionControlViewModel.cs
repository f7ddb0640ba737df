/*
 * Backs a view that edits one RegionOfInterest live. Every accepted change to emissivity, alarm
 * parameter, level thresholds, size or position is written straight into the region. A size change
 * is refused when the rotated bounding box would reach the thermal layer's base image size.
 * Positions are clamped so the rotated box stays inside the image, and each size change re-clamps
 * the position. When a position change actually moves the region, RoiLabelPositionChanged reports
 * the region and the offset. UpdateFromRoi pulls the region's current values back in and notifies
 * the view.
 */
using System;
using System.Windows;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Roi;
using DalneTec.UI.Wpf.D2D;

namespace DalneTec.UI.Wpf.ViewModels;

public class RoiSelectionControlViewModel : MessageViewModel
{
    private readonly RegionOfInterest _roi;
    private readonly ThermalImageLayer _thermalLayer;
    private double _emissivity;
    private AlarmParameter _parameter;
    private double _highAlarm;
    private double _highWarning;
    private double _lowWarning;
    private double _lowAlarm;
    private double _height;
    private double _width;
    private double _positionX;
    private double _positionY;

    /// <summary>
    /// Raised with the region and its move offset (new position minus old) when a PositionX or
    /// PositionY change alters the region's position. It is not raised when clamping leaves the
    /// region where it was.
    /// </summary>
    public event Action<RegionOfInterest, Vector> RoiLabelPositionChanged;

    /// <summary>
    /// _roi must be set before UpdateFromRoi runs: that method returns early unless handed this
    /// same region, and the setters it calls write into the region.
    /// </summary>
    public RoiSelectionControlViewModel(RegionOfInterest roi, ThermalImageLayer thermalLayer)
    {
        _thermalLayer = thermalLayer;
        _roi = roi;
        RoiType = roi.RoiType;
        Name = roi.Name;
        UpdateFromRoi(roi);
    }


    /// <summary>
    /// Ignores any region other than the one given at construction. The thresholds bypass the
    /// ordered setters and are taken as stored. The size and position values bypass the clamping
    /// setters and are taken as stored.
    /// </summary>
    public void UpdateFromRoi(RegionOfInterest roi)
    {
        if (!ReferenceEquals(roi, _roi))
        {
            return;
        }

        // Emissivity and Parameter go through their setters, which write the same values back into
        // the region.
        Emissivity = roi.Emissivity;
        Parameter = roi.AlarmConfig.Parameter;
        _highAlarm = roi.AlarmConfig.HighAlarmThreshold;
        _highWarning = roi.AlarmConfig.HighWarningThreshold;
        _lowWarning = roi.AlarmConfig.LowWarningThreshold;
        _lowAlarm = roi.AlarmConfig.LowAlarmThreshold;
        RaisePropertyChanged(nameof(HighAlarm));
        RaisePropertyChanged(nameof(HighWarning));
        RaisePropertyChanged(nameof(LowWarning));
        RaisePropertyChanged(nameof(LowAlarm));

        _height = roi.Height;
        _width = roi.Width;
        _positionX = roi.Position.X;
        _positionY = roi.Position.Y;
        RaisePropertyChanged(nameof(Height));
        RaisePropertyChanged(nameof(Width));
        RaisePropertyChanged(nameof(PositionY));
        RaisePropertyChanged(nameof(PositionX));
        // IsEmissivityEnabled reads the region's mode directly, so it is notified again in case
        // the mode has changed.
        RaisePropertyChanged(nameof(IsEmissivityEnabled));
    }

    public string Name { get; }

    public double Emissivity
    {
        get => _emissivity;
        set
        {
            // Writes the region at once; there is no separate commit step.
            _emissivity = _roi.Emissivity = value;
            RaisePropertyChanged();
        }
    }

    public bool IsEmissivityEnabled => _roi.RoiEmissivityMode == RoiEmissivityMode.Emissivity;

    public RoiType RoiType { get; }

    public AlarmParameter Parameter
    {
        get => _parameter;
        set
        {
            _parameter = _roi.AlarmConfig.Parameter = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Uses the same strict ordering rule as the other three level setters, but an accepted value
    /// is also written into the region's existing AlarmConfig object.
    /// </summary>
    public double HighAlarm
    {
        get => _highAlarm;
        set
        {
            if (value > HighWarning && value > LowWarning && value > LowAlarm)
            {
                _highAlarm = _roi.AlarmConfig.HighAlarmThreshold = value;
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
                _highWarning = _roi.AlarmConfig.HighWarningThreshold = value;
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
                _lowWarning = _roi.AlarmConfig.LowWarningThreshold = value;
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
                _lowAlarm = _roi.AlarmConfig.LowAlarmThreshold = value;
                RaisePropertyChanged();
            }
        }
    }

    /// <summary>
    /// Tests the new height against the region's width and rotation, and drops the value silently
    /// if the rotated box would be as wide or as tall as the base image. Once a height is stored,
    /// PositionX and PositionY are given their own values again so they are re-clamped for the new
    /// size; this can move the region and raise RoiLabelPositionChanged. The region's Height is set
    /// first because the clamp reads it.
    /// </summary>
    public double Height
    {
        get => _height;
        set
        {
            var rbb = GetRotatedBoundingBoxSize(_roi.Width, value, _roi.RotationAngle);
            if (rbb.Width >= _thermalLayer.BaseImageSize.Width)
            {
                return;
            }

            if (rbb.Height >= _thermalLayer.BaseImageSize.Height)
            {
                return;
            }

            _height = _roi.Height = value;
            PositionX = _positionX;
            PositionY = _positionY;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Runs the same checks as Height with the new width. At 90°, a width of 500 on an image 480
    /// high is refused, because the rotated box is then 500 tall.
    /// </summary>
    public double Width
    {
        get => _width;
        set
        {
            var rbb = GetRotatedBoundingBoxSize(value, _roi.Height, _roi.RotationAngle);
            if (rbb.Width >= _thermalLayer.BaseImageSize.Width)
            {
                return;
            }

            if (rbb.Height >= _thermalLayer.BaseImageSize.Height)
            {
                return;
            }

            _width = _roi.Width = value;
            PositionX = _positionX;
            PositionY = _positionY;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Clamps against the region's current size and rotation, then notifies even when clamping
    /// changed the value, so a binding shows the clamped number. The region moves, and the event
    /// fires, only if X actually differs: moving from (10, 20) to X 15 gives an offset of (5, 0).
    /// </summary>
    public double PositionX
    {
        get => _positionX;
        set
        {
            var rbb = GetRotatedBoundingBoxSize(_roi.Width, _roi.Height, _roi.RotationAngle);
            _positionX = ClampTopLeftPosition(value, _roi.Width, rbb.Width, _thermalLayer.BaseImageSize.Width);
            RaisePropertyChanged();

            if (_positionX != _roi.Position.X)
            {
                var oldPos = _roi.Position;
                _roi.Position = new Point(_positionX, _roi.Position.Y);
                var diff = _roi.Position - oldPos;
                OnRoiPositionChanged(_roi, diff);
            }
        }
    }

    public double PositionY
    {
        get => _positionY;
        set
        {
            var rbb = GetRotatedBoundingBoxSize(_roi.Width, _roi.Height, _roi.RotationAngle);
            _positionY = ClampTopLeftPosition(value, _roi.Height, rbb.Height, _thermalLayer.BaseImageSize.Height);
            RaisePropertyChanged();
            if (_positionY != _roi.Position.Y)
            {
                var oldPos = _roi.Position;
                _roi.Position = new Point(_roi.Position.X, _positionY);
                var diff = _roi.Position - oldPos;
                OnRoiPositionChanged(_roi, diff);
            }
        }
    }

    public bool IsEmissivityFieldEnabled => ru.ApplicationSettings.IsBasicMode == false;

    public bool IsAlarmParameterEnabled => ru.ApplicationSettings.IsBasicMode == false;

    public bool IsHighAlarmEnabled => ru.ApplicationSettings.IsBasicMode == false;

    public bool IsHighWarningEnabled => ru.ApplicationSettings.IsBasicMode == false;

    public bool IsLowWarningEnabled => ru.ApplicationSettings.IsBasicMode == false;

    public bool IsLowAlarmEnabled => ru.ApplicationSettings.IsBasicMode == false;

    /// <summary>
    /// absSin holds |cos| and absCos holds |sin|, so the box is w|cos|+h|sin| wide and
    /// w|sin|+h|cos| tall. For a 100 × 50 region this gives 100 × 50 at 0°, about 50 × 100 at 90°
    /// and about 106.07 × 106.07 at 45°.
    /// </summary>
    private static Size GetRotatedBoundingBoxSize(double width, double height, double angleDegrees)
    {
        double radians = angleDegrees * Math.PI / 180.0;
        var sin = Math.Sin(radians);
        var cos = Math.Cos(radians);
        double absSin = Math.Abs(cos);
        double absCos = Math.Abs(sin);

        var bbWidth = width * absSin + height * absCos;
        var bbHeight = width * absCos + height * absSin;
        return new Size(bbWidth, bbHeight);
    }

    /// <summary>
    /// Treats the rotated box as centred on the ROI centre, topLeft + roiSize/2. For roiSize 100,
    /// rotatedSize 106.07 and imageSize 640, min ≈ 3.03 and max ≈ 536.97. Math.Clamp throws if min
    /// exceeds max, which happens only when rotatedSize exceeds imageSize.
    /// </summary>
    private static double ClampTopLeftPosition(double topLeft, double roiSize, double rotatedSize, double imageSize)
    {
        // Half the rotated bounding box size.
        var halfRotated = rotatedSize / 2.0;

        // Half the ROI size.
        var halfRoi = roiSize / 2.0;

        // Minimum top-left so that the rotated box's left edge is at least 0.
        var min = -(halfRoi - halfRotated);

        // Maximum top-left so that the rotated box's right edge does not exceed imageSize.
        var max = imageSize - (halfRotated + halfRoi);

        // Clamp.
        return Math.Clamp(topLeft, min, max);
    }

    /// <summary>
    /// With no subscribers the null-conditional call does nothing.
    /// </summary>
    private void OnRoiPositionChanged(RegionOfInterest roi, Vector offset)
    {
        RoiLabelPositionChanged?.Invoke(roi, offset);
    }
}

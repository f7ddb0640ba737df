/*
 * Adapts a RegionOfInterest model into a diagram node view model for rectangle, ellipse and
 * circular regions. The static constructor builds one rectangle geometry and one ellipse geometry
 * on the UI dispatcher and freezes them, so every instance shares them. Position, size and
 * rotation are copied into the base node by the constructor and by UpdateFromRoi, and each of
 * their setters writes both the region and the base node. Other properties read through to the
 * region and raise PropertyChanged when set. Rotation is refused for circular and spot regions,
 * and a spot's angle is forced to zero when set.
 */
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Logging;
using DalneTec.Common.Roi;
using System;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;

namespace DalneTec.UI.Wpf.AOI
{     
    public class RegionOfInterestShape : NodeViewModelBase, IRegionOfInterestNode
    {
        /// <summary>
        /// Defaults to true; callers can clear it to mark the shape as not deletable.
        /// </summary>
        public bool IsRoiAllowedToDelete { get; set; } = true;

        private RegionOfInterest _roi;
        /// <summary>
        /// Shared by all instances and returned by Geometry according to RoiType.
        /// </summary>
        private static readonly Geometry CachedRectangleGeometry;
        private static readonly Geometry CachedEllipseGeometry;
        private static readonly object _staticObjLock = new object();
        private Brush _borderColor;
        private string _roiTemperature;
        private AlarmStatus _AlarmStatus;

        /// <summary>
        /// Runs once before first use. Dispatcher.Invoke blocks until the UI thread has run the
        /// lambda, so both locals are filled before being stored. Freezing makes the geometries
        /// read-only and usable from any thread, which allows a single shared instance of each.
        /// This requires Application.Current to exist; otherwise type initialization fails.
        /// </summary>
        static RegionOfInterestShape()
        {
            Geometry rgeom = null;
            Geometry egeom = null;

            Application.Current.Dispatcher.Invoke(() =>
            {
                rgeom = ShapeFactory.GetShapeGeometry(CommonShapeType.RectangleShape);
                egeom = ShapeFactory.GetShapeGeometry(CommonShapeType.EllipseShape);
                rgeom.Freeze();
                egeom.Freeze();
            });

            CachedRectangleGeometry = rgeom;
            CachedEllipseGeometry = egeom;
        }

        /// <summary>
        /// Copies position, size and angle into the base node so the diagram draws the region as
        /// stored. No spot-angle rule is applied here.
        /// </summary>
        public RegionOfInterestShape(RegionOfInterest roi)
        {
            _roi = roi;
            base.Position = roi.Position;
            base.Width = roi.Width;
            base.Height = roi.Height;
            base.RotationAngle = roi.RotationAngle;
        }

        public RegionOfInterest RegionOfInterest => _roi;

        public string Id => _roi.Id;

        public int Index
        {
            get => _roi.Index;
            set => _roi.Index = value;
        }

        /// <summary>
        /// Call after the region has changed elsewhere: it copies all four values into the base
        /// node and raises a change for each. As in the constructor, the stored angle is taken as
        /// is.
        /// </summary>
        public void UpdateFromRoi()
        {
            base.Position = _roi.Position;
            base.Width = _roi.Width;
            base.Height = _roi.Height;
            base.RotationAngle = _roi.RotationAngle;
            OnPropertyChanged("Width");
            OnPropertyChanged("Height");
            OnPropertyChanged("Position");
            OnPropertyChanged("RotationAngle");
        }

        public RoiType RoiType => _roi.RoiType;

        public int Number => _roi.Number;

        public string DisplayName
        {
            get => _roi.DisplayName;
            set
            {
                _roi.DisplayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        public RoiLabel RoiLabel
        {
            get => _roi.RoiLabel;
            set
            {
                _roi.RoiLabel = value;
                OnPropertyChanged("RoiLabel");
            }
        }

        /// <summary>
        /// Rectangle gives the rectangle geometry, Ellipse and Circular both give the ellipse
        /// geometry, and any other type gives null. Assignments are ignored, so the value always
        /// follows RoiType.
        /// </summary>
        public Geometry Geometry
        {
            get
            {
                switch (RoiType)
                {
                    case RoiType.Rectangle:
                        return CachedRectangleGeometry;
                    case RoiType.Ellipse:
                    case RoiType.Circular:
                        return CachedEllipseGeometry;
                    default:
                        return null;
                }
            }
            set
            {

            }
        }

        /// <summary>
        /// The label point becomes the left and top margin, so a label point of (5, 8) gives
        /// Thickness(5, 8, 0, 0).
        /// </summary>
        public Thickness LabelMargin => new Thickness(_roi.LabelPoint.X,
            _roi.LabelPoint.Y, 0, 0);

        public Brush BorderColor
        {
            get => _borderColor;
            set
            {
                _borderColor = value;
                OnPropertyChanged("BorderColor");
            }
        }

        /// <summary>
        /// The setter raises a change only for LabelMargin, the value derived from this point.
        /// </summary>
        public Point LabelPoint
        {
            get => _roi.LabelPoint;
            set
            {
                _roi.LabelPoint = value;
                OnPropertyChanged("LabelMargin");
            }
        }

        public Point Position
        {
            get => _roi.Position;
            set
            {
                _roi.Position = value;
                base.Position = value;
                OnPropertyChanged("Position");
            }
        }

        /// <summary>
        /// Width and Height write both the region and the base node, so the model and the drawn
        /// size match.
        /// </summary>
        public double Width
        {
            get => _roi.Width;
            set
            {
                _roi.Width = value;
                base.Width = value;
                OnPropertyChanged("Width");
            }
        }

        public double Height
        {
            get => _roi.Height;
            set
            {
                _roi.Height = value;
                base.Height = value;
                OnPropertyChanged("Height");
            }
        }

        /// <summary>
        /// Circular is checked first, so a circular region never rotates whatever its application
        /// type. Any spot region is also refused, and everything else may rotate; a rectangle spot,
        /// for example, returns false.
        /// </summary>
        public bool RotationAllowed
        {
            get
            {
                if (RoiType == RoiType.Circular)
                {
                    return false;
                }

                if (RoiApplicationType == RoiApplicationType.Spot)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// For spot regions any requested angle is replaced by 0; setting 45 on a spot stores 0 in
        /// both the region and the base node. Other regions take the value as given.
        /// </summary>
        public double RotationAngle
        {

            get => _roi.RotationAngle;
            set
            {

                //Assigning rotation to zero
                if (_roi.RoiApplicationType == RoiApplicationType.Spot)
                {
                    value = 0;
                }
                _roi.RotationAngle = value;
                base.RotationAngle = value;
                OnPropertyChanged("RotationAngle");
            }
        }

        public RoiEmissivityMode RoiEmissivityMode
        {
            get => _roi.RoiEmissivityMode;
            set
            {
                _roi.RoiEmissivityMode = value;
                OnPropertyChanged("RoiEmissivityMode");
            }
        }
        public double Emissivity
        {
            get => _roi.Emissivity;
            set
            {
                _roi.Emissivity = value;
                OnPropertyChanged("Emissivity");
            }
        }
        public RoiBackgroundMode RoiBackgroundMode
        {
            get => _roi.RoiBackgroundMode;
            set
            {
                _roi.RoiBackgroundMode = value;
                OnPropertyChanged("RoiBackgroundMode");
            }
        }

        public float BackgroundTemperature
        {
            get => _roi.BackgroundTemperature;
            set
            {
                _roi.BackgroundTemperature = value;
                OnPropertyChanged("BackgroundTemperature");
            }
        }


        //Interface to assign value selected currently
        public bool IsRoiTemperatureSelected
        {
            get => _roi.IsRoiTemperatureSelected;
            set
            {
                _roi.IsRoiTemperatureSelected = value;
                OnPropertyChanged("IsRoiTemperatureSelected");
            }
        }
        public AlarmParameter RoiTemperatureParameter
        {
            get => _roi.RoiTemperatureParameter;
            set
            {
                _roi.RoiTemperatureParameter = value;
                OnPropertyChanged("RoiTemperatureParameter");
            }
        }

        /// <summary>
        /// Display text held only here, not on the region.
        /// </summary>
        public string RoiTemperature
        {
            get => _roiTemperature;
            set
            {
                _roiTemperature = value;
                OnPropertyChanged("RoiTemperature");
            }
        }
        /// <summary>
        /// The getter reads the status from the region's metadata, so it throws if MetaData is null
        /// or not a FrameMetaData. The setter keeps the value in a field and raises the change,
        /// which makes bindings re-read the getter.
        /// </summary>
        public AlarmStatus AlarmStatus
        {
            get
            {
                return ((FrameMetaData)_roi.MetaData).Alarm.Status;
            }
            set
            {
                _AlarmStatus = value;
                OnPropertyChanged("AlarmStatus");
            }
        }
        /// <summary>
        /// The alarm parameter and the four thresholds below all write into the region's
        /// AlarmConfig object, which must be non-null.
        /// </summary>
        public AlarmParameter ParameterType
        {
            get => _roi.AlarmConfig.Parameter;
            set
            {
                _roi.AlarmConfig.Parameter = value;
                OnPropertyChanged("ParameterType");
            }
        }
        public double HighAlarm
        {
            get => _roi.AlarmConfig.HighAlarmThreshold;
            set
            {
                _roi.AlarmConfig.HighAlarmThreshold = value;
                OnPropertyChanged("HighAlarm");
            }
        }
        public double HighWarning
        {
            get => _roi.AlarmConfig.HighWarningThreshold;
            set
            {
                _roi.AlarmConfig.HighWarningThreshold = value;
                OnPropertyChanged("HighWarning");
            }
        }
        public double LowWarning
        {
            get => _roi.AlarmConfig.LowWarningThreshold;
            set
            {
                _roi.AlarmConfig.LowWarningThreshold = value;
                OnPropertyChanged("LowWarning");
            }
        }
        public double LowAlarm
        {
            get => _roi.AlarmConfig.LowAlarmThreshold;
            set
            {
                _roi.AlarmConfig.LowAlarmThreshold = value;
                OnPropertyChanged("LowAlarm");
            }
        }

        public RoiLabelType RoiLabelType
        {
            get => _roi.RoiLabelType;
            set
            {
                _roi.RoiLabelType = value;
                OnPropertyChanged("RoiLabelType");
            }
        }

        /// <summary>
        /// Switching to Spot does not reset an angle that is already stored; only the next
        /// RotationAngle set forces it to zero. This setter raises a change only for
        /// RoiApplicationType.
        /// </summary>
        public RoiApplicationType RoiApplicationType
        {
            get => _roi.RoiApplicationType;
            set
            {
                _roi.RoiApplicationType = value;

                OnPropertyChanged("RoiApplicationType");
            }
        }
    }
}

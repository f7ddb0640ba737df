/*
 * Adapts a RegionOfInterest model into a diagram link view model, so a region drawn as a
 * connection can sit in a diagram and be edited through bindings. Most properties read straight
 * from the wrapped region and, when set, write back to it and then raise PropertyChanged under the
 * property's own name. Position is the exception on the write side: it is stored both in the
 * region and in the base link. UpdateFromRoi re-syncs the base position after the region has been
 * changed from elsewhere. Border colour and temperature text live only in this object, and
 * connection points are exposed through a lazily built observable copy that pushes each edit back
 * to the region.
 */
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Logging;
using DalneTec.Common.Roi;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;

namespace DalneTec.UI.Wpf.AOI
{
    
       
    public class RegionOfInterestConnection : 
        LinkViewModelBase<NodeViewModelBase>, IRegionOfInterestNode
    {
        /// <summary>
        /// The wrapped region behind almost every property; the constructor dereferences it at
        /// once, so a null region throws there.
        /// </summary>
        private RegionOfInterest _roi;
        private Brush _borderColor;
        private string _roiTemperature;
        private AlarmStatus _AlarmStatus;
        /// <summary>
        /// Cache for the observable point list; null means the next get rebuilds it from the
        /// region's current points.
        /// </summary>
        private ObservableCollection<Point> _connectionPoints;

        public RegionOfInterestConnection(RegionOfInterest roi)
        {
            _roi = roi;
            // Seeds the base link's position so the diagram places the link where the region is
            // before any setter runs.
            base.Position = roi.Position;
        }

        public bool IsDrawLine { get; set; }

        public RegionOfInterest RegionOfInterest => _roi;

        public string Id => _roi.Id;

        public int Index
        {
            get => _roi.Index;
            set => _roi.Index = value;
        }

        /// <summary>
        /// Call after the region has changed outside this wrapper: it copies the position into the
        /// base link and raises changes for Position, StartPoint and EndPoint, since all three read
        /// from the region.
        /// </summary>
        public void UpdateFromRoi()
        {
            base.Position = _roi.Position;
            OnPropertyChanged("Position");
            OnPropertyChanged("StartPoint");
            OnPropertyChanged("EndPoint");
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
        /// The label point becomes the left and top margin, so a label point of (12, 30) gives
        /// Thickness(12, 30, 0, 0).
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

        /// <summary>
        /// Writes both the region and the base link so that the stored model and the diagram's
        /// placement stay equal.
        /// </summary>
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
        /// Start and end are stored on the region as its connection start and end points, so they
        /// survive outside this view model.
        /// </summary>
        public Point StartPoint
        {
            get => _roi.ConnectionStartPoint;
            set
            {
                _roi.ConnectionStartPoint = value;
                OnPropertyChanged("StartPoint");
            }
        }
        public Point EndPoint
        {
            get => _roi.ConnectionEndPoint;
            set
            {
                _roi.ConnectionEndPoint = value;
                OnPropertyChanged("EndPoint");
            }
        }

        public double Width
        {
            get => _roi.Width;
            set
            {
                _roi.Width = value;
                OnPropertyChanged("Width");
            }
        }

        public double Height
        {
            get => _roi.Height;
            set
            {
                _roi.Height = value;
                OnPropertyChanged("Height");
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
        /// Display text held only here, not on the region; it is set from outside and shown through
        /// binding.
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
        /// <summary>
        /// The getter builds the observable list on first use. The setter replaces the contents of
        /// the region's list and drops the cache, so the next get rebuilds from the new points.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Point> ConnectionPoints
        {
            get => _connectionPoints ??= CreateConnectionPoints();
            set
            {
                _roi.ConnectionPoints.Clear();
                _roi.ConnectionPoints.AddRange(value);
                _connectionPoints = null;
            }
        }

        /// <summary>
        /// The region's points as a collection the tools edit; each edit is written back to the region.
        /// </summary>
        private ObservableCollection<Point> CreateConnectionPoints()
        {
            // Works on a copy of the region's points. Every add, remove, move or replace then
            // assigns a fresh list built from the copy to the region, so the region always ends up
            // holding the edited sequence.
            var points = new ObservableCollection<Point>(_roi.ConnectionPoints);
            points.CollectionChanged += (s, e) => _roi.ConnectionPoints = points.ToList();
            return points;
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

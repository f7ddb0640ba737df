/*
 * Keeps an editable list of rectangle regions of interest in step with a shared RoiConfiguration,
 * and exposes the selected region's height, width and position for two-way binding. The list
 * starts from the configuration's rectangles that aren't Spot. The configuration's change event
 * then adds, removes or refreshes entries, matched by region name. Selecting a shape, either
 * directly or by picking an ImagePro rectangle in the hosted diagram, copies its size and position
 * into the editor properties, and editing those properties writes back to the shape. Position
 * changes shrink the size so the rectangle stays inside the video frame.
 */
using Ookii.Dialogs.Wpf;

using Telerik.Windows.Controls;

using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.Tags;
using DalneTec.UI.Wpf.AOI;

using Prism.Mvvm;

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class RectangleRoiEditorControlViewModel : BindableBase
    {
        private ObservableCollection<RegionOfInterestShape> _rectangleRoiConfiguration;
        private RoiConfiguration _roiConfiguration;
        private int _maxPositionX;
        private int _maxPositionY;
        private RegionOfInterestShape _selectedRectangleRoi;
        private double _height;
        private double _width;
        private Point _position;
        private RadDiagram _hostDiagram;

        /// <summary>
        /// Loads the list and selects its first entry before subscribing to configuration changes;
        /// the handler stays attached until Dispose removes it.
        /// </summary>
        public RectangleRoiEditorControlViewModel(RoiConfiguration roiConfiguration)
        {
            _roiConfiguration = roiConfiguration;

            this.LoadRectangleRoiConfigurationList(roiConfiguration);
            RoiConfiguration.RoiConfigurationChanged += this.RoiConfiguration_RoiConfigurationChanged;
        }

        public RoiConfiguration RoiConfiguration
        {
            get => _roiConfiguration;
        }

        /// <summary>
        /// Frame size used to clamp the rectangle; while either value is 0, that dimension is not
        /// clamped.
        /// </summary>
        public int VideoWidth { get; set; }
        public int VideoHeight { get; set; }

        public int MaxPositionX
        {
            get => _maxPositionX;
            set
            {
                _maxPositionX = value;
                this.RaisePropertyChanged(nameof(MaxPositionX));
            }
        }

        public int MaxPositionY
        {
            get => _maxPositionY;
            set
            {
                _maxPositionY = value;
                this.RaisePropertyChanged(nameof(MaxPositionY));
            }
        }

        public ObservableCollection<RegionOfInterestShape> RectangleRoiConfiguration
        {
            get => _rectangleRoiConfiguration;
        }

        /// <summary>
        /// Setting a shape copies its size and position into Height, Width and Position; setting
        /// null leaves those values as they were.
        /// </summary>
        public RegionOfInterestShape SelectedRectangleRoi
        {
            get => _selectedRectangleRoi;
            set
            {
                _selectedRectangleRoi = value;
                this.RaisePropertyChanged(nameof(SelectedRectangleRoi));

                if (value is not null)
                {
                    this.UpdateRoiProperty(value);
                }
            }
        }

        public double Height
        {
            get => _height;
            set
            {
                _height = value;
                this.RaisePropertyChanged(nameof(Height));

                // Writes to the shape only when the value differs, so copying values from that
                // same shape during selection doesn't write them back.
                if (_selectedRectangleRoi is not null && _selectedRectangleRoi.Height != value)
                {
                    _selectedRectangleRoi.Height = value;
                }
            }
        }

        public double Width
        {
            get => _width;
            set
            {
                _width = value;
                this.RaisePropertyChanged(nameof(Width));

                if (_selectedRectangleRoi is not null && _selectedRectangleRoi.Width != value)
                {
                    _selectedRectangleRoi.Width = value;
                }
            }
        }

        public Point Position
        {
            get => _position;
            set
            {
                // _position is stored first because UpdateRoiWidthAndHeight reads Position; any
                // clamped Width and Height reach the shape through their own setters before the
                // new position does.
                _position = value;

                this.UpdateRoiWidthAndHeight();
                this.RaisePropertyChanged(nameof(Position));

                if (_selectedRectangleRoi is not null && _selectedRectangleRoi.Position != value)
                {
                    _selectedRectangleRoi.Position = value;
                }
            }
        }

        public RadDiagram HostDiagram
        {
            get => _hostDiagram;
            set
            {
                // Attaches the selection handler to the assigned diagram; Dispose detaches it from
                // whichever diagram is held at that time.
                _hostDiagram = value;
                if (_hostDiagram is not null)
                {
                    _hostDiagram.SelectionChanged += this.HostDiagram_SelectionChanged;
                }
            }
        }

        private void HostDiagram_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only ImagePro rectangles are handled; the diagram item is mapped back to this list's
            // own shape by region name, and a name with no match selects null.
            if (_hostDiagram.SelectedItem is RegionOfInterestShape roi && roi.RoiApplicationType == RoiApplicationType.ImagePro && roi.RoiType == RoiType.Rectangle)
            {
                SelectedRectangleRoi = RectangleRoiConfiguration.Where(x => x.RegionOfInterest.Name == roi.RegionOfInterest.Name).FirstOrDefault();
            }
        }
        private void RoiConfiguration_RoiConfigurationChanged(object? sender, RoiConfigurationChangedEventArgs e)
        {
            // Any exception is logged with its message and not rethrown, so it never propagates
            // back to whoever raised the event.
            try
            {
                if (e.Roi.RoiApplicationType == RoiApplicationType.ImagePro && e.Roi.RoiType == RoiType.Rectangle)
                {
                    if (e.RoiChangeType == RoiChangeType.Change)
                    {
                        // A change to the selected region refreshes the editor values from a shape
                        // built from the event's region, and the setters push any differing values
                        // onto the selected shape.
                        if (SelectedRectangleRoi is not null && SelectedRectangleRoi.RegionOfInterest.Name == e.Roi.Name)
                        {
                            this.UpdateRoiProperty(new RegionOfInterestShape(e.Roi));
                        }
                        return;
                    }

                    if (e.RoiChangeType == RoiChangeType.Add)
                    {
                        _rectangleRoiConfiguration.Add(new RegionOfInterestShape(e.Roi));

                        // An addition selects the first entry only when nothing is selected, so an
                        // existing selection is kept.
                        if (SelectedRectangleRoi is null)
                        {
                            SelectedRectangleRoi = RectangleRoiConfiguration.FirstOrDefault();                            
                        }
                    }
                    else if (e.RoiChangeType == RoiChangeType.Remove)
                    {
                        // This shape is used only for its region name; the entry with that name is
                        // removed, then selection resets to the first remaining entry, or to null
                        // if none remain.
                        var roi = new RegionOfInterestShape(e.Roi);
                        if (_rectangleRoiConfiguration.Count > 0)
                        {
                            _rectangleRoiConfiguration.Remove(_rectangleRoiConfiguration.Where(x => x.RegionOfInterest.Name == roi.RegionOfInterest.Name).Single());
                        }
                        SelectedRectangleRoi = RectangleRoiConfiguration.FirstOrDefault();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Erro occured in ROI Editor", ex.Message);
            }
        }
    
        private void UpdateRoiProperty(RegionOfInterestShape roi)
        {
            if (roi is not null)
            {
                this.Height = roi.Height;
                this.Width = roi.Width;
                // Position is set last so that its clamping works on the width and height just
                // copied from roi.
                this.Position = roi.Position;
            }
        }

        private void UpdateRoiWidthAndHeight()
        {
            // Example: VideoWidth 640, Position.X 600 and Width 100 give availableWidth 40, so
            // Width becomes 40; a width of 30 would be kept.
            var availableWidth = VideoWidth - Position.X;
            var availableHeight = VideoHeight - Position.Y;

            if (VideoWidth != 0 && Width > availableWidth)
            {
                Width = availableWidth;
            }

            if (VideoHeight != 0 && Height > availableHeight)
            {
                Height = availableHeight;
            }
        }

        private void LoadRectangleRoiConfigurationList(RoiConfiguration roiConfiguration)
        {
            _rectangleRoiConfiguration = new ObservableCollection<RegionOfInterestShape>();

            var shapeRoi = roiConfiguration.Rois.Where(a => a.RoiApplicationType != RoiApplicationType.Spot && a.RoiType == RoiType.Rectangle)
                .Select(x => new RegionOfInterestShape(x));

            _rectangleRoiConfiguration.AddRange(shapeRoi);
            SelectedRectangleRoi = RectangleRoiConfiguration.FirstOrDefault();
        }

        public void UpdateMaximumPosition()
        {
            // Example: a 640 x 480 video gives limits of 637 and 477.
            MaxPositionX = VideoWidth - 3;
            MaxPositionY = VideoHeight - 3;
        }

        public void UpdateRectangleRoiConfigurationList(RoiConfiguration roiConfiguration)
        {
            // The name is captured before the list is rebuilt, so the same region can be
            // reselected among the new shape objects; if it is gone, the selection becomes null.
            var SelectedRectangleRoiName = SelectedRectangleRoi?.RegionOfInterest.Name;

            var shapeRoi = roiConfiguration.Rois.Where(a => a.RoiApplicationType != RoiApplicationType.Spot && a.RoiType == RoiType.Rectangle)
                .Select(x => new RegionOfInterestShape(x));

            this.RectangleRoiConfiguration?.Clear();
            _rectangleRoiConfiguration.AddRange(shapeRoi);

            SelectedRectangleRoi = this.RectangleRoiConfiguration.Where(x => x.RegionOfInterest.Name == SelectedRectangleRoiName).FirstOrDefault();
        }

        /// <summary>
        /// Detaches both handlers so the configuration and the diagram no longer call into this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            if (_hostDiagram is not null)
            {
                _hostDiagram.SelectionChanged -= this.HostDiagram_SelectionChanged;
            }

            if (_roiConfiguration is not null)
            {
                _roiConfiguration.RoiConfigurationChanged -= RoiConfiguration_RoiConfigurationChanged;
            }
        }
    }
}

/*
 * Builds the cross-cursor overlay and the two temperature profile charts that go with a video
 * view. UpdateCrossCursor places four line segments around the cursor point, chooses mirroring and
 * axis sides from ImageRotation, and empties the region list. UpdateCrossCursorProfileRoi then
 * appends one line region per profile, taking its metadata from the current frame.
 * UpdateCrossCursorProfileLine turns those regions into chart series, split by display name, and
 * prunes the per-region min/max table. UpdateCrossCursorProfileLineDataSeries fills the visible
 * series with converted temperatures and sets the axis ranges, sharing that min/max table under a
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.UI.Wpf.AOI;
using Prism.Mvvm;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// View model bound by the cross-cursor view. Every settable property raises PropertyChanged on
    /// each assignment, even when the value has not changed, so repeated cursor updates refresh the
    /// bindings every time.
    /// </summary>
    public class VideoCrossCursorControlViewModel : BindableBase
    {
        /// <summary>
        /// Line regions for the current cursor position. UpdateCrossCursor clears this list,
        /// UpdateCrossCursorProfileRoi appends to it, and UpdateCrossCursorProfileLine reads it to
        /// build the series, so those calls need to run in that order.
        /// </summary>
        private readonly List<RegionOfInterest> _rois;

        /// <summary>
        /// The next sixteen fields hold the endpoints of four segments: two vertical ones, above
        /// and below the cursor, and two horizontal ones, left and right of it. Between them they
        /// leave a gap around the cursor point.
        /// </summary>
        private double _verticalTopLineX1;
        private double _verticalTopLineX2;
        private double _verticalTopLineY1;
        private double _verticalTopLineY2;

        private double _verticalBottomLineX1;
        private double _verticalBottomLineX2;
        private double _verticalBottomLineY1;
        private double _verticalBottomLineY2;

        private double _horizontalLine1X1;
        private double _horizontalLine1X2;
        private double _horizontalLine1Y1;
        private double _horizontalLine1Y2;

        private double _horizontalLine2X1;
        private double _horizontalLine2X2;
        private double _horizontalLine2Y1;
        private double _horizontalLine2Y2;

        /// <summary>
        /// Chart annotation positions. UpdateCrossCursor swaps x and y between them when the image
        /// is rotated by 90 or 270.
        /// </summary>
        private int _horizontalGraphAnnotation;
        private int _verticalGraphAnnotation;

        /// <summary>
        /// Scale factors of +1 or -1 that mirror the charts and labels to follow the image
        /// rotation. UpdateCrossCursor sets them.
        /// </summary>
        private int _horizontalSciChartScaleTransformScaleX;

        private int _verticalSciChartScaleTransformScaleX;
        private int _verticalSciChartScaleTransformScaleY;

        private int _horizontalNumericYAxis;

        private int _annotationLabelScaleTransform;

        private AxisAlignment _verticalYAxisAlignment;
        private AxisAlignment _horizontalYAxisAlignment;

        /// <summary>
        /// Axis ranges. UpdateCrossCursorProfileLineDataSeries changes them in place through
        /// SetMinMax, so the property setters are not called for those changes.
        /// </summary>
        private DoubleRange _horizontalXAxisRange;
        private DoubleRange _horizontalYAxisRange;

        private DoubleRange _verticalXAxisRange;
        private DoubleRange _verticalYAxisRange;

        private Color _displayColor;
        private double _imageRotation;

        private double _verticalSciChartWidth;
        private double _horizontalSciChartWidth;
        /// <summary>
        /// Guards _dictProfileMinMax between pruning it in UpdateCrossCursorProfileLine and reading
        /// and writing it in UpdateCrossCursorProfileLineDataSeries.
        /// </summary>
        private readonly object _videoUpdateLock = new object();

        private readonly IViewportManager _viewportManager = new DefaultViewportManager();

        private string _annotationLabelToolTip;

        private ObservableCollection<IRenderableSeriesViewModel> _horizontalProfileLineDataSeries;
        private ObservableCollection<IRenderableSeriesViewModel> _verticalProfileLineDataSeries;
        /// <summary>
        /// Latest (min, max) deciKelvin pair for each profile region, keyed by region Id. New keys
        /// start at (0, 0), and keys whose region is no longer shown are removed.
        /// </summary>
        private readonly Dictionary<string, Tuple<ushort, ushort>> _dictProfileMinMax = new();

        public VideoCrossCursorControlViewModel()
        {
            // Axes start at 0..100 and keep that range until the first profile update sets real
            // bounds.
            _horizontalXAxisRange = new DoubleRange(0, 100);
            _horizontalYAxisRange = new DoubleRange(0, 100);

            _verticalXAxisRange = new DoubleRange(0, 100);
            _verticalYAxisRange = new DoubleRange(0, 100);

            _horizontalProfileLineDataSeries = new ObservableCollection<IRenderableSeriesViewModel>();
            _rois = new List<RegionOfInterest>();
        }

        public IViewportManager ViewportManager => _viewportManager;

        /// <summary>
        /// Endpoints of the segment above the cursor. It runs from the top edge (Y1 = 0) down to
        /// just above the cursor point.
        /// </summary>
        public double VerticalTopLineX1
        {
            get => _verticalTopLineX1;
            set
            {
                _verticalTopLineX1 = value;
                RaisePropertyChanged(nameof(VerticalTopLineX1));
            }
        }

        public double VerticalTopLineX2
        {
            get => _verticalTopLineX2;
            set
            {
                _verticalTopLineX2 = value;
                RaisePropertyChanged(nameof(VerticalTopLineX2));
            }
        }

        public double VerticalTopLineY1
        {
            get => _verticalTopLineY1;
            set
            {
                _verticalTopLineY1 = value;
                RaisePropertyChanged(nameof(VerticalTopLineY1));
            }
        }

        public double VerticalTopLineY2
        {
            get => _verticalTopLineY2;
            set
            {
                _verticalTopLineY2 = value;
                RaisePropertyChanged(nameof(VerticalTopLineY2));
            }
        }

        /// <summary>
        /// Endpoints of the segment below the cursor. It runs from three units under the cursor
        /// down to the video height.
        /// </summary>
        public double VerticalBottomLineX1
        {
            get => _verticalBottomLineX1;
            set
            {
                _verticalBottomLineX1 = value;
                RaisePropertyChanged(nameof(VerticalBottomLineX1));
            }
        }

        public double VerticalBottomLineX2
        {
            get => _verticalBottomLineX2;
            set
            {
                _verticalBottomLineX2 = value;
                RaisePropertyChanged(nameof(VerticalBottomLineX2));
            }
        }

        public double VerticalBottomLineY1
        {
            get => _verticalBottomLineY1;
            set
            {
                _verticalBottomLineY1 = value;
                RaisePropertyChanged(nameof(VerticalBottomLineY1));
            }
        }

        public double VerticalBottomLineY2
        {
            get => _verticalBottomLineY2;
            set
            {
                _verticalBottomLineY2 = value;
                RaisePropertyChanged(nameof(VerticalBottomLineY2));
            }
        }

        /// <summary>
        /// Endpoints of the segment left of the cursor. It runs from the left edge (X1 = 0) to just
        /// before the cursor point.
        /// </summary>
        public double HorizontalLine1X1
        {
            get => _horizontalLine1X1;
            set
            {
                _horizontalLine1X1 = value;
                RaisePropertyChanged(nameof(HorizontalLine1X1));
            }
        }

        public double HorizontalLine1X2
        {
            get => _horizontalLine1X2;
            set
            {
                _horizontalLine1X2 = value;
                RaisePropertyChanged(nameof(HorizontalLine1X2));
            }
        }

        public double HorizontalLine1Y1
        {
            get => _horizontalLine1Y1;
            set
            {
                _horizontalLine1Y1 = value;
                RaisePropertyChanged(nameof(HorizontalLine1Y1));
            }
        }

        public double HorizontalLine1Y2
        {
            get => _horizontalLine1Y2;
            set
            {
                _horizontalLine1Y2 = value;
                RaisePropertyChanged(nameof(HorizontalLine1Y2));
            }
        }

        /// <summary>
        /// Endpoints of the segment right of the cursor. It runs from three units past the cursor
        /// to the video width.
        /// </summary>
        public double HorizontalLine2X1
        {
            get => _horizontalLine2X1;
            set
            {
                _horizontalLine2X1 = value;
                RaisePropertyChanged(nameof(HorizontalLine2X1));
            }
        }

        public double HorizontalLine2X2
        {
            get => _horizontalLine2X2;
            set
            {
                _horizontalLine2X2 = value;
                RaisePropertyChanged(nameof(HorizontalLine2X2));
            }
        }

        public double HorizontalLine2Y1
        {
            get => _horizontalLine2Y1;
            set
            {
                _horizontalLine2Y1 = value;
                RaisePropertyChanged(nameof(HorizontalLine2Y1));
            }
        }

        public double HorizontalLine2Y2
        {
            get => _horizontalLine2Y2;
            set
            {
                _horizontalLine2Y2 = value;
                RaisePropertyChanged(nameof(HorizontalLine2Y2));
            }
        }

        public int HorizontalGraphAnnotation
        {
            get => _horizontalGraphAnnotation;
            set
            {
                _horizontalGraphAnnotation = value;
                RaisePropertyChanged(nameof(HorizontalGraphAnnotation));
            }
        }

        public int VerticalGraphAnnotation
        {
            get => _verticalGraphAnnotation;
            set
            {
                _verticalGraphAnnotation = value;
                RaisePropertyChanged(nameof(VerticalGraphAnnotation));
            }
        }

        public int HorizontalSciChartScaleTransformScaleX
        {
            get => _horizontalSciChartScaleTransformScaleX;
            set
            {
                _horizontalSciChartScaleTransformScaleX = value;
                RaisePropertyChanged(nameof(HorizontalSciChartScaleTransformScaleX));
            }
        }

        public int VerticalSciChartScaleTransformScaleX
        {
            get => _verticalSciChartScaleTransformScaleX;
            set
            {
                _verticalSciChartScaleTransformScaleX = value;
                RaisePropertyChanged(nameof(VerticalSciChartScaleTransformScaleX));
            }
        }

        public int VerticalSciChartScaleTransformScaleY
        {
            get => _verticalSciChartScaleTransformScaleY;
            set
            {
                _verticalSciChartScaleTransformScaleY = value;
                RaisePropertyChanged(nameof(VerticalSciChartScaleTransformScaleY));
            }
        }

        public int HorizontalNumericYAxis
        {
            get => _horizontalNumericYAxis;
            set
            {
                _horizontalNumericYAxis = value;
                RaisePropertyChanged(nameof(HorizontalNumericYAxis));
            }
        }

        public int AnnotationLabelScaleTransform
        {
            get => _annotationLabelScaleTransform;
            set
            {
                _annotationLabelScaleTransform = value;
                RaisePropertyChanged(nameof(AnnotationLabelScaleTransform));
            }
        }

        public AxisAlignment VerticalYAxisAlignment
        {
            get => _verticalYAxisAlignment;
            set
            {
                _verticalYAxisAlignment = value;
                RaisePropertyChanged(nameof(VerticalYAxisAlignment));
            }
        }

        public AxisAlignment HorizontalYAxisAlignment
        {
            get => _horizontalYAxisAlignment;
            set
            {
                _horizontalYAxisAlignment = value;
                RaisePropertyChanged(nameof(HorizontalYAxisAlignment));
            }
        }

        public DoubleRange HorizontalXAxisRange
        {
            get => _horizontalXAxisRange;
            set
            {
                _horizontalXAxisRange = value;
                RaisePropertyChanged(nameof(HorizontalXAxisRange));
            }
        }

        public DoubleRange HorizontalYAxisRange
        {
            get => _horizontalYAxisRange;
            set
            {
                _horizontalYAxisRange = value;
                RaisePropertyChanged(nameof(HorizontalYAxisRange));
            }
        }

        public DoubleRange VerticalXAxisRange
        {
            get => _verticalXAxisRange;
            set
            {
                _verticalXAxisRange = value;
                RaisePropertyChanged(nameof(VerticalXAxisRange));
            }
        }

        public DoubleRange VerticalYAxisRange
        {
            get => _verticalYAxisRange;
            set
            {
                _verticalYAxisRange = value;
                RaisePropertyChanged(nameof(VerticalYAxisRange));
            }
        }

        public Color DisplayColor
        {
            get => _displayColor;
            set
            {
                _displayColor = value;
                RaisePropertyChanged(nameof(DisplayColor));
            }
        }

        /// <summary>
        /// Rotation in degrees. Only 90, 180 and 270 change the layout in UpdateCrossCursor; 0 or
        /// any other value keeps the defaults.
        /// </summary>
        public double ImageRotation
        {
            get => _imageRotation;
            set
            {
                _imageRotation = value;
                RaisePropertyChanged(nameof(ImageRotation));
            }
        }

        public double VerticalSciChartWidth
        {
            get => _verticalSciChartWidth;
            set
            {
                _verticalSciChartWidth = value;
                RaisePropertyChanged(nameof(VerticalSciChartWidth));
            }
        }

        public double HorizontalSciChartWidth
        {
            get => _horizontalSciChartWidth;
            set
            {
                _horizontalSciChartWidth = value;
                RaisePropertyChanged(nameof(HorizontalSciChartWidth));
            }
        }

        public string AnnotationLabelToolTip
        {
            get => _annotationLabelToolTip;
            set
            {
                _annotationLabelToolTip = value;
                RaisePropertyChanged(nameof(AnnotationLabelToolTip));
            }
        }

        public ObservableCollection<IRenderableSeriesViewModel> HorizontalProfileLineDataSeries => _horizontalProfileLineDataSeries;

        public ObservableCollection<IRenderableSeriesViewModel> VerticalProfileLineDataSeries => _verticalProfileLineDataSeries;

        /// <summary>
        /// Does nothing when isShowCrossCursor is false, so the lines, transforms and region list
        /// all keep their previous state. x and y position the lines in display units, while
        /// xCoordinate and yCoordinate are the integer coordinates used for the edge checks and the
        /// annotations.
        /// </summary>
        internal void UpdateCrossCursor(bool isShowCrossCursor, int videoHeight, int videoWidth, double x, double y, int xCoordinate,
            int yCoordinate, Color displayColor)
        {
            if (isShowCrossCursor)
            {
                DisplayColor = displayColor;
                // Both vertical segments share the cursor's x, so they form one broken line.
                VerticalBottomLineX1 = VerticalBottomLineX2 = VerticalTopLineX2 = VerticalTopLineX1 = x;
                VerticalTopLineY1 = 0;
                // The gap above the cursor is three units unless the integer coordinate is within
                // three of the top edge. For example, with yCoordinate 2 the top segment ends at y
                // itself rather than at y - 3. The bottom segment always starts at y + 3.
                if (yCoordinate - 3 < 0)
                    VerticalTopLineY2 = y;
                else
                    VerticalTopLineY2 = y - 3;
                VerticalBottomLineY1 = y + 3;
                VerticalBottomLineY2 = videoHeight;

                HorizontalLine2Y1 = HorizontalLine2Y2 = HorizontalLine1Y2 = HorizontalLine1Y1 = y;
                HorizontalLine1X1 = 0;
                // Same edge rule for the left segment. With xCoordinate 1 it ends at x, while with
                // xCoordinate 50 it ends at x - 3.
                if (xCoordinate - 3 < 0)
                    HorizontalLine1X2 = x;
                else
                    HorizontalLine1X2 = x - 3;
                HorizontalLine2X1 = x + 3;
                HorizontalLine2X2 = videoWidth;

                // Defaults for an unrotated image: no mirroring and Y axes on the right. The
                // switch below overrides them for 90, 180 and 270.
                HorizontalGraphAnnotation = xCoordinate;
                VerticalGraphAnnotation = yCoordinate;
                HorizontalSciChartScaleTransformScaleX = 1;
                HorizontalNumericYAxis = 1;
                VerticalSciChartScaleTransformScaleX = VerticalSciChartScaleTransformScaleY = 1;
                VerticalYAxisAlignment = AxisAlignment.Right;
                HorizontalYAxisAlignment = AxisAlignment.Right;
                AnnotationLabelScaleTransform = 1;

                switch (ImageRotation)
                {
                    // At 90 the annotations swap axes, because the image's rows and columns trade
                    // places. The horizontal chart and its labels are mirrored, and its Y axis
                    // moves to the left.
                    case 90:
                        HorizontalGraphAnnotation = yCoordinate;
                        VerticalGraphAnnotation = xCoordinate;
                        HorizontalSciChartScaleTransformScaleX = -1;
                        HorizontalNumericYAxis = -1;
                        VerticalSciChartScaleTransformScaleX = VerticalSciChartScaleTransformScaleY = 1;
                        HorizontalYAxisAlignment = AxisAlignment.Left;
                        VerticalYAxisAlignment = AxisAlignment.Right;
                        AnnotationLabelScaleTransform = -1;
                        break;
                    // At 180 both charts are mirrored and both Y axes move to the left, while the
                    // annotations keep their unswapped coordinates.
                    case 180:
                        HorizontalGraphAnnotation = xCoordinate;
                        VerticalGraphAnnotation = yCoordinate;
                        HorizontalSciChartScaleTransformScaleX = -1;
                        HorizontalNumericYAxis = -1;
                        VerticalSciChartScaleTransformScaleX = VerticalSciChartScaleTransformScaleY = -1;
                        HorizontalYAxisAlignment = VerticalYAxisAlignment = AxisAlignment.Left;
                        AnnotationLabelScaleTransform = -1;
                        break;
                    // At 270 the annotations swap axes as at 90, but only the vertical chart is
                    // mirrored and moves its Y axis to the left.
                    case 270:
                        HorizontalGraphAnnotation = yCoordinate;
                        VerticalGraphAnnotation = xCoordinate;
                        HorizontalSciChartScaleTransformScaleX = 1;
                        HorizontalNumericYAxis = 1;
                        VerticalSciChartScaleTransformScaleX = VerticalSciChartScaleTransformScaleY = -1;
                        VerticalYAxisAlignment = AxisAlignment.Left;
                        HorizontalYAxisAlignment = AxisAlignment.Right;
                        AnnotationLabelScaleTransform = 1;
                        break;
                }


                // Drops the regions from the previous cursor position so that the following
                // UpdateCrossCursorProfileRoi calls start from an empty list.
                _rois.Clear();
            }
        }

        /// <summary>
        /// Builds one line region from (x1, y1) to (x2, y2) for the given frame and queues it for
        /// UpdateCrossCursorProfileLine. A null frame adds nothing.
        /// </summary>
        internal void UpdateCrossCursorProfileRoi(ImageFrame currentFrame, string deviceName, double x1, double y1, double x2, double y2,
            string sciChartName)
        {
            if (currentFrame == null)
                return;
            var start = new Point(x1, y1);
            var end = new Point(x2, y2);

            // A new Guid is used as the Id on every call, so each cursor move produces new keys in
            // _dictProfileMinMax, and the old ones are pruned later.
            var roi = new RegionOfInterest(Guid.NewGuid().ToString(), 1, deviceName, RoiType.Line, null);
            // The DisplayName set from sciChartName is what UpdateCrossCursorProfileLine compares
            // against "horizontalProfileLine" to choose the chart.
            var roiConnection = new RegionOfInterestConnection(roi)
            {
                StartPoint = start,
                EndPoint = end,
                DisplayName = sciChartName
            };

            // Copies the frame's LUT, size and temperature limits into the region.
            // UpdateCrossCursorProfileLineDataSeries later reads the LUT and Min/MaxTempC from the
            // region rather than from the frame.
            roi.MetaData.CameraMinTempC = currentFrame.MetaData.CameraMinTempC;
            roi.MetaData.CameraMaxTempC = currentFrame.MetaData.CameraMaxTempC;
            roi.MetaData.FrameLUT = currentFrame.MetaData.FrameLUT;
            roi.MetaData.FrameWidth = currentFrame.MetaData.FrameWidth;
            roi.MetaData.FrameHeight = currentFrame.MetaData.FrameHeight;
            roi.MetaData.MaxTempC = currentFrame.MetaData.MaxTempC;
            roi.MetaData.MinTempC = currentFrame.MetaData.MinTempC;
            // Computes the pixel indices along the line for a frame of this width and height.
            // These indices are later used to index the frame's raw values.
            roi.GeneratePixelList(currentFrame.MetaData.FrameWidth, currentFrame.MetaData.FrameHeight);

            _rois.Add(roi);
        }

        /// <summary>
        /// Rebuilds both chart series collections from _rois. It replaces the collections rather
        /// than editing them, then raises PropertyChanged so the charts rebind to the new objects.
        /// </summary>
        internal void UpdateCrossCursorProfileLine()
        {
            var horizontalProfileLine = new ObservableCollection<IRenderableSeriesViewModel>();
            var verticalProfileLine = new ObservableCollection<IRenderableSeriesViewModel>();

            foreach (var roi in _rois)
            {
                var data = new CrosshairCursorRenderableSeriesViewModel(roi);

                // A region goes to the horizontal chart only when its DisplayName is exactly
                // "horizontalProfileLine". Every other name, including null, goes to the vertical
                // chart.
                if (roi.DisplayName == "horizontalProfileLine")
                {
                    horizontalProfileLine.Add(data);
                    // A new region gets a (0, 0) placeholder until
                    // UpdateCrossCursorProfileLineDataSeries stores its real min and max. Existing
                    // keys are kept as they are.
                    if (!_dictProfileMinMax.ContainsKey(data.Roi.Id)) _dictProfileMinMax.Add(data.Roi.Id, new Tuple<ushort, ushort>(0, 0));
                }
                else
                {
                    verticalProfileLine.Add(data);
                    if (!_dictProfileMinMax.ContainsKey(data.Roi.Id)) _dictProfileMinMax.Add(data.Roi.Id, new Tuple<ushort, ushort>(0, 0));
                }
            }

            // Ids of the regions now in either chart. Any table entry not in this list belongs to
            // an earlier cursor position and is removed.
            var activeIds = horizontalProfileLine.Concat(verticalProfileLine)
                .OfType<CrosshairCursorRenderableSeriesViewModel>().Select(d => d.Roi.Id).ToList();
            lock (_videoUpdateLock)
            {
                // ToList takes a copy of the stale keys first, because removing entries while
                // enumerating the dictionary's own Keys would throw.
                foreach (var key in _dictProfileMinMax.Keys.Except(activeIds).ToList())
                    _dictProfileMinMax.Remove(key);
            }

            _horizontalProfileLineDataSeries = horizontalProfileLine;
            _verticalProfileLineDataSeries = verticalProfileLine;
            RaisePropertyChanged(nameof(HorizontalProfileLineDataSeries));
            RaisePropertyChanged(nameof(VerticalProfileLineDataSeries));

        }

        /// <summary>
        /// Fills the visible profile series for one cursor line with temperatures in the configured
        /// display unit, then sets that chart's axis ranges. height, width and y1 are used only
        /// when the view is zoomed. Everything runs under _videoUpdateLock.
        /// </summary>
        internal void UpdateCrossCursorProfileLineDataSeries(ImageFrame currentFrame, VideoZoomControlViewModel videoZoomControlVM,
            PaletteControlViewModel paletteControlVM, double height, double width, double y1, CursorLine Line, RoiGraphSource source)
        {
            lock (_videoUpdateLock)
            {
                var displaySettings = ServiceLocator.Current.GetInstance<SettingsBase>().DisplaySettings;
                var displayUnit = displaySettings.TemperatureUnits;
                var data = currentFrame.FrameData.IntegratedRawValues;
                // Starts with min above max (65535 > 0). If no series with a LUT updates these
                // values, the min <= max check below skips storing them.
                ushort minDeciKelvin = 65535;
                ushort maxDeciKelvin = 0;

                var cameraMinDeciKelvin = TemperatureConverter.ConvertCelsiusToDeciKelvin(currentFrame.MetaData.CameraMinTempC);
                var cameraMaxDeciKelvin = TemperatureConverter.ConvertCelsiusToDeciKelvin(currentFrame.MetaData.CameraMaxTempC);

                var pixelCount = 0;
                // Works on a copy of the collection filtered to visible series, so a later
                // replacement of the field by UpdateCrossCursorProfileLine does not disturb this
                // loop.
                IEnumerable<IRenderableSeriesViewModel> profileLineDataSeries =
                    new ObservableCollection<IRenderableSeriesViewModel>(_horizontalProfileLineDataSeries).Where(x => x.IsVisible);

                // When the image is turned by 90 or 270, the horizontal cursor line reads the
                // vertical series list and the vertical cursor line reads the horizontal list. At
                // 0 or 180, the vertical cursor line reads the vertical list. Every other case
                // keeps the horizontal list.
                if ((Line == CursorLine.Vertical &&
                     (videoZoomControlVM.ImageRotation == 0 || videoZoomControlVM.ImageRotation == 180)) ||
                    (Line == CursorLine.Horizontal &&
                     (videoZoomControlVM.ImageRotation == 90 || videoZoomControlVM.ImageRotation == 270)))
                    profileLineDataSeries =
                        new ObservableCollection<IRenderableSeriesViewModel>(_verticalProfileLineDataSeries).Where(x => x.IsVisible);

                // Records whether any usable series was seen. Without one, the axis ranges are
                // left unchanged.
                var found = false;
                foreach (var lineDataSeries in profileLineDataSeries)
                    if (lineDataSeries is CrosshairCursorRenderableSeriesViewModel lineSeries &&
                        lineSeries.DataSeries is XyDataSeries<int, double> s)
                    {
                        found = true;
                        // Suspends chart redraws while the series is cleared and refilled, so the
                        // chart shows one update rather than one per appended point.
                        using (s.SuspendUpdates())
                        {
                            s.Clear();
                            var lut = lineSeries.Roi.MetaData.FrameLUT;
                            // A region without a LUT is left cleared and adds nothing to
                            // pixelCount.
                            if (lut != null)
                            {
                                var pixels = lineSeries.Roi.Pixels;
                                var count = pixels.Length;
                                // Min and max come from the region's stored metadata, not from the
                                // pixels read here. A later series overwrites these locals, but
                                // each series stores its own pair before the next one is read.
                                maxDeciKelvin = TemperatureConverter.ConvertCelsiusToDeciKelvin(lineSeries.Roi.MetaData.MaxTempC);
                                minDeciKelvin = TemperatureConverter.ConvertCelsiusToDeciKelvin(lineSeries.Roi.MetaData.MinTempC);
                                for (var i = 0; i < count; i++)
                                {
                                    var index = pixels[i];
                                    // Indices outside the raw data are skipped, so the X values
                                    // (i) can have gaps while staying aligned with the positions
                                    // along the line.
                                    if (index < data.Length)
                                    {
                                        var temperature = lut.GetTemperatureDeciK(data[index]);
                                        // Readings outside the camera range are pinned one
                                        // deciKelvin beyond it. For example, with
                                        // cameraMinDeciKelvin 2500, a reading of 2400 becomes
                                        // 2499, which places it just outside the range instead of
                                        // at its real value.
                                        if (temperature < cameraMinDeciKelvin)
                                            temperature = (ushort)(cameraMinDeciKelvin - 1);
                                        else if (temperature > cameraMaxDeciKelvin)
                                            temperature = (ushort)(cameraMaxDeciKelvin + 1);
                                        // Dividing by 10 turns deciKelvin into Kelvin (2981
                                        // becomes 298.1 K) before converting to the display unit.
                                        var converted = TemperatureConverter.ConvertValue(temperature / 10.0, TemperatureUnits.K, displayUnit);
                                        s.Append(i, converted);
                                    }
                                }

                                // Keeps the longest line length, which becomes the X range when
                                // the view is not zoomed.
                                if (count > pixelCount) pixelCount = count;
                            }

                        }

                        // Stores the pair only for regions still in the table, that is, regions
                        // not pruned by UpdateCrossCursorProfileLine.
                        if (minDeciKelvin <= maxDeciKelvin && _dictProfileMinMax.ContainsKey(lineSeries.Roi.Id))
                            _dictProfileMinMax[lineSeries.Roi.Id] = new Tuple<ushort, ushort>(minDeciKelvin, maxDeciKelvin);
                    }

                if (found && _dictProfileMinMax.Count > 0)
                {
                    // The auto Y range spans all regions in the table, not only the series just
                    // drawn. An entry still holding its (0, 0) placeholder pulls the minimum to 0,
                    // which ValidateDisplayValue then raises to cameraMinDeciKelvin - 1.
                    var minDisplayValue = (int)TemperatureConverter.ConvertValue(
                        ValidateDisplayValue(_dictProfileMinMax.Values.Min(x => x.Item1), cameraMinDeciKelvin, cameraMaxDeciKelvin) / 10.0,
                        TemperatureUnits.K, displayUnit);
                    var maxDisplayValue = (int)TemperatureConverter.ConvertValue(
                        ValidateDisplayValue(_dictProfileMinMax.Values.Max(x => x.Item2), cameraMinDeciKelvin, cameraMaxDeciKelvin) / 10.0,
                        TemperatureUnits.K, displayUnit);

                    // Chooses which chart's axes to set, using the same rotation swap as the
                    // series selection above.
                    if ((Line == CursorLine.Horizontal &&
                         (videoZoomControlVM.ImageRotation == 0 || videoZoomControlVM.ImageRotation == 180)) ||
                        (Line == CursorLine.Vertical &&
                         (videoZoomControlVM.ImageRotation == 90 || videoZoomControlVM.ImageRotation == 270)))
                    {
                        // When zoomed, the X range follows the zoom window instead of the full
                        // line length.
                        if (videoZoomControlVM.IsZoomed)
                        {
                            switch (ImageRotation)
                            {
                                case 90:
                                    // At 90 the zoom window is measured from the opposite edge.
                                    // For example, with height 480, ZoomX 100 and ZoomWidth 200,
                                    // flippedZoomX is 180 and the range is 180..380.
                                    var flippedZoomX = height - (videoZoomControlVM.ZoomX + videoZoomControlVM.ZoomWidth);
                                    HorizontalXAxisRange.SetMinMax(flippedZoomX, flippedZoomX + videoZoomControlVM.ZoomWidth);
                                    break;
                                case 180:
                                    // At 180 the same flip uses width. With width 640, ZoomX 100
                                    // and ZoomWidth 200, the range is 340..540.
                                    var flippedZoomX2 = width - (videoZoomControlVM.ZoomX + videoZoomControlVM.ZoomWidth);
                                    HorizontalXAxisRange.SetMinMax(flippedZoomX2, flippedZoomX2 + videoZoomControlVM.ZoomWidth);
                                    break;
                                case 270:
                                    HorizontalXAxisRange.SetMinMax(videoZoomControlVM.ZoomX,
                                        videoZoomControlVM.ZoomX + videoZoomControlVM.ZoomWidth);
                                    break;
                                default:
                                    HorizontalXAxisRange.SetMinMax(videoZoomControlVM.ZoomX,
                                        videoZoomControlVM.ZoomX + videoZoomControlVM.ZoomWidth);
                                    break;
                            }
                        }
                        else
                        {
                            HorizontalXAxisRange.SetMinMax(0, pixelCount);
                        }

                        // In continuous-auto mode the Y range pads the data by 10 display units on
                        // each side. For example, min 20 and max 35 give 10..45. Otherwise the
                        // palette's own range is used.
                        if (paletteControlVM.IsContinuousAuto)
                            HorizontalYAxisRange.SetMinMax(minDisplayValue - 10, maxDisplayValue + 10);
                        else
                            HorizontalYAxisRange.SetMinMax(paletteControlVM.PaletteRangeMin, paletteControlVM.PaletteRangeMax);
                    }
                    else
                    {
                        if (videoZoomControlVM.IsZoomed)
                        {
                            switch (ImageRotation)
                            {
                                case 90:
                                    VerticalXAxisRange.SetMinMax(videoZoomControlVM.ZoomY,
                                        videoZoomControlVM.ZoomY + videoZoomControlVM.ZoomHeight);
                                    break;
                                case 180:
                                    // At 180 and 270 the zoomed vertical range starts at the
                                    // caller's y1 rather than at ZoomY, and keeps the zoom height
                                    // as its length.
                                    VerticalXAxisRange.SetMinMax(y1, y1 + videoZoomControlVM.ZoomHeight);
                                    break;
                                case 270:
                                    VerticalXAxisRange.SetMinMax(y1, y1 + videoZoomControlVM.ZoomHeight);
                                    break;
                                default:
                                    VerticalXAxisRange.SetMinMax(videoZoomControlVM.ZoomY,
                                        videoZoomControlVM.ZoomY + videoZoomControlVM.ZoomHeight);
                                    break;
                            }
                        }
                        else
                        {
                            VerticalXAxisRange.SetMinMax(0, pixelCount);
                        }

                        if (paletteControlVM.IsContinuousAuto)
                            VerticalYAxisRange.SetMinMax(minDisplayValue - 10, maxDisplayValue + 10);
                        else
                            VerticalYAxisRange.SetMinMax(paletteControlVM.PaletteRangeMin, paletteControlVM.PaletteRangeMax);
                    }
                }
            }

        }

        /// <summary>
        /// Applies the same pinning as the per-pixel loop. A value above max becomes max + 1 and a
        /// value below min becomes min - 1; for example, with min 2500 and max 3000, 3100 becomes
        /// 3001 and 0 becomes 2499.
        /// </summary>
        private static ushort ValidateDisplayValue(ushort value, ushort min, ushort max)
        {
            if (value > max)
                value = (ushort)(max + 1);
            else if (value < min)
                value = (ushort)(min - 1);

            return value;
        }
    }
}

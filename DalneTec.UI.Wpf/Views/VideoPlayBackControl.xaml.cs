/*
 * Code-behind for a WPF playback view. It binds a view model, either built from the configuration
 * or passed in, to a Telerik diagram that draws ROI shapes over the video image, and adds a zoom
 * selection box, frame-step buttons and a cursor temperature readout. Mouse, keyboard and diagram
 * events become view model calls; ROI edits end in UpdateRoi, which marks the ROI's pixels as
 * stale and has the view model refresh the current frame. Three System.Timers timers run off the
 * UI thread and marshal their work back through Dispatcher.Invoke. MouseMove writes the cursor
 * pixel fields that the cursor timer later reads.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.AOI;
using DalneTec.UI.Wpf.Managers;
using DalneTec.UI.Wpf.HelperClasses;
using DalneTec.UI.Wpf.ViewModels;
using Telerik.Windows.Diagrams.Core;
using Timer = System.Timers.Timer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for VideoPlayBackControl.xaml
    /// </summary>
    public partial class VideoPlayBackControl: IConfigurableView, IDisposable
    {
        /// <summary>
        /// View model
        /// </summary>
        VideoPlayBackControlViewModel _videoPlayBackControlVM;

        /// <summary>
        /// Timers used when cursor moves over the video pane
        /// </summary>
        Timer _csrTempUpdateTimer = new Timer(100);

        /// <summary>
        ///  Timer to play the frame backwards or forward
        /// </summary>
        Timer _nextFrameButtonPressTimer = new Timer(200), _prevFrameButtonPressTimer = new Timer(200);

        /// <summary>
        /// Dispose flag
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Service used to enable roi dragging on diagram
        /// </summary>
        private ROIDraggingService _roiDraggingService;

        /// <summary>
        /// Service used to enable manipulation of diagram while running
        /// </summary>
        ManipulationPointService _manipulationService;

        /// <summary>
        /// Is forward playback ongoing
        /// </summary>
        private bool _nextButtonPressed;

        /// <summary>
        /// Is backward playback ongoing
        /// </summary>
        private bool _prevButtonPressed;

        ///<summary>
        ///X Coordinate of cursor inside the image
        ///Used when updating the profile when image is rotated.
        ///</summary>
        int _csrXCoordinate, _csrYCoordinate;

        /// <summary>
        /// View Id
        /// </summary>
        private string _viewId;

        /// <summary>
        /// View name
        /// </summary>
        private string _viewName;

        /// <summary>
        /// Adner layer
        /// </summary>
        AdornerLayer _aLayer;

        /// <summary>
        /// Starting point
        /// </summary>
        Point _startPoint;

        /// <summary>
        /// Left of adorner
        /// </summary>
        double _originalLeft;

        /// <summary>
        /// Top of adorner
        /// </summary>
        double _originalTop;

        /// <summary>
        /// Keeps track of mouse down on adorner
        /// </summary>
        bool _isDragging = false;

        /// <summary>
        /// Previous cursor
        /// </summary>
        private System.Windows.Input.Cursor _prevCursor;

        /// <summary>
        /// Raw graph source of ROIs
        /// </summary>
        RoiGraphSource _source => _videoPlayBackControlVM.RoiGraphSource;

        //ViewConfiguration
        public ViewConfiguration ViewConfiguration { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="viewConfiguration"></param>
        public VideoPlayBackControl(ViewConfiguration viewConfiguration)
        {
            ViewConfiguration = viewConfiguration;

            // This constructor builds its own view model from the configuration's ViewId and
            // ViewName; the overload below takes one from the caller instead.
            _videoPlayBackControlVM = new VideoPlayBackControlViewModel(viewConfiguration.ViewId,viewConfiguration.ViewName);

            // Must run after _videoPlayBackControlVM is set, because
            // InitializeVideoPlayBackControl reads it straight away.
            InitializeVideoPlayBackControl();
        }


        /// <summary>
        /// The injected view model must not be null, since initialization reads its RoiControlVM
        /// and other members at once.
        /// </summary>
        public VideoPlayBackControl(ViewConfiguration viewConfiguration, VideoPlayBackControlViewModel videoPlayBackControlViewModel)
        {
            ViewConfiguration = viewConfiguration;

            //Constructor Injection for VideoPlaybackControlVM
            _videoPlayBackControlVM = videoPlayBackControlViewModel;

            InitializeVideoPlayBackControl();

        }

        private void InitializeVideoPlayBackControl()
        {
            // Must come first so that the named XAML elements used below (ROIVideoDiagram,
            // PlaybackNextButton, PlaybackPreviousButton) exist.
            InitializeComponent();

            // Gives the control the current culture's language so bound values are formatted with
            // local conventions rather than the WPF default of en-US.
            Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);

            // Both ROI view models use the same diagram as their host, so they edit the same set
            // of shapes.
            _videoPlayBackControlVM.RoiControlVM.HostDiagram = _videoPlayBackControlVM.RectangleRoiEditorControlVM.HostDiagram = ROIVideoDiagram;

            _videoPlayBackControlVM.RoiControlVM.HostDiagram = this.ROIVideoDiagram;

            PreviewKeyDown += VideoPlayBackControl_PreviewKeyDown;

            // Registering this service replaces the diagram's default IDraggingService. ROI drags
            // then go through ROIDraggingService, whose DragAllowedArea SetRestrictRect keeps up
            // to date when the viewport changes.
            _roiDraggingService = new ROIDraggingService(this.ROIVideoDiagram);

            ROIVideoDiagram.ServiceLocator.Register<IDraggingService>(_roiDraggingService);

            // The service registered with the diagram must be a ManipulationPointService, because
            // the result of the cast is used on the next line. Dispose removes the subscription.
            _manipulationService = this.ROIVideoDiagram.ServiceLocator.GetService<IManipulationPointService>() as ManipulationPointService;

            _manipulationService.ManipulationCompleted += ManipulationService_ManipulationCompleted;

            DataContext = _videoPlayBackControlVM;

            // VideoZoomControlVM reads through the view model. This subscription lasts until
            // Dispose, which removes it before it clears the view model.
            VideoZoomControlVM.ZoomDiagramRectChanged += VideoZoomControlVM_ZoomDiagramRectChanged;

            // The cursor timer is started in MouseEnter and stopped in MouseLeave, so it polls
            // only while the mouse is over the image.
            _csrTempUpdateTimer.Elapsed += CsrTempUpdateTimer_Elapsed;

            // With AutoReset off, each step timer fires once. Its Elapsed handler re-arms it while
            // the button is still held, which gives press-and-hold repeat.
            _nextFrameButtonPressTimer.AutoReset = false;
            _prevFrameButtonPressTimer.AutoReset = false;
            _nextFrameButtonPressTimer.Elapsed += NextFrameButtonPressTimer_Elapsed;
            _prevFrameButtonPressTimer.Elapsed += PrevFrameButtonPressTimer_Elapsed;

            // Passing true for handledEventsToo makes these handlers run even though a Button
            // marks left mouse down and up as handled while it processes Click.
            PlaybackNextButton.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(PlaybackNextButton_MouseLeftButtonDown), true);

            PlaybackNextButton.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(PlaybackNextButton_MouseLeftButtonUp), true);

            PlaybackPreviousButton.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(PlaybackPreviousButton_MouseLeftButtonDown), true);

            PlaybackPreviousButton.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(PlaybackPreviousButton_MouseLeftButtonUp), true);
        }

        /// <summary>
        /// Returns null once Dispose has cleared the view model, so callers that use the result
        /// must allow for null.
        /// </summary>
        public VideoZoomControlViewModel VideoZoomControlVM { get => _videoPlayBackControlVM?.VideoZoomControlVM; }

        #region Playback button events
        private void PlaybackNextButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Setting Interval on a running System.Timers.Timer restarts the count, so the first
            // repeated step comes 500 ms after the press. The Elapsed handler then steps every 33
            // ms, so holding for one second gives one step at 500 ms and about 15 more after it.
            _nextFrameButtonPressTimer.Start();
            _nextFrameButtonPressTimer.Interval = 500;
            _nextButtonPressed = true;
        }

        private void PlaybackNextButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the flag after Stop means an Elapsed that is already running does not
            // re-arm the timer when it checks _nextButtonPressed.
            _nextFrameButtonPressTimer.Stop();
            _nextButtonPressed = false;
        }

        private void PlaybackPreviousButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same as the next-frame press: a 500 ms first delay, then 33 ms repeats from the
            // Elapsed handler.
            _prevFrameButtonPressTimer.Start();
            _prevFrameButtonPressTimer.Interval = 500;
            _prevButtonPressed = true;
        }

        private void PlaybackPreviousButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Stops backward repeat; the cleared flag keeps a running Elapsed from re-arming the
            // timer.
            _prevFrameButtonPressTimer.Stop();
            _prevButtonPressed = false;
        }

        private void NextFrameButtonPressTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on a thread pool thread. Dispatcher.Invoke waits until PlaybackNext has
            // finished on the UI thread, so the 33 ms re-arm below counts from the end of each
            // step and steps never overlap.
            Dispatcher.Invoke(() =>
            {
                _videoPlayBackControlVM?.PlaybackNext();
            });
            // Re-arms at 33 ms, roughly 30 steps per second, only while the button is still held.
            if (_nextButtonPressed)
            {
                _nextFrameButtonPressTimer.Start();
                _nextFrameButtonPressTimer.Interval = 33;
            }
        }

        private void PrevFrameButtonPressTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Backward counterpart of the next-frame timer: steps on the UI thread and re-arms at
            // 33 ms while the previous button is held.
            Dispatcher.Invoke(() =>
            {
                _videoPlayBackControlVM?.PlaybackPrevious();
            });
            if (_prevButtonPressed)
            {
                _prevFrameButtonPressTimer.Start();
                _prevFrameButtonPressTimer.Interval = 33;
            }
        }
        #endregion

        /// <summary>
        /// Clean up function
        /// </summary>
        private void StopTimers()
        {
            // Each timer is stopped, unhooked, disposed and set to null. The null checks make a
            // second call do nothing.
            if (_csrTempUpdateTimer != null)
            {
                _csrTempUpdateTimer.Stop();
                _csrTempUpdateTimer.Elapsed -= CsrTempUpdateTimer_Elapsed;
                _csrTempUpdateTimer.Dispose();
                _csrTempUpdateTimer = null;
            }

            if (_nextFrameButtonPressTimer != null)
            {
                _nextFrameButtonPressTimer.Stop();
                _nextFrameButtonPressTimer.Elapsed -= NextFrameButtonPressTimer_Elapsed;
                _nextFrameButtonPressTimer.Dispose();
                _nextFrameButtonPressTimer = null;
            }

            if (_prevFrameButtonPressTimer != null)
            {
                _prevFrameButtonPressTimer.Stop();
                _prevFrameButtonPressTimer.Elapsed -= PrevFrameButtonPressTimer_Elapsed;
                _prevFrameButtonPressTimer.Dispose();
                _prevFrameButtonPressTimer = null;
            }
        }

        private void VideoPlayBackControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            //setting the visual element for image pan
            _videoPlayBackControlVM.VisualElement = viewBox;
            // The cross-cursor chart widths follow the viewbox's size at load time plus a fixed
            // 13. This handler does not recompute them on later resizes.
            _videoPlayBackControlVM.VideoCrossCursorControlVM.HorizontalSciChartWidth = viewBox.ActualWidth + 13;
            _videoPlayBackControlVM.VideoCrossCursorControlVM.VerticalSciChartWidth = viewBox.ActualHeight + 13;
        }

        /// <summary>
        /// Image mouse enter to start cursor temperature updates
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageVideoPane_MouseEnter(object sender, MouseEventArgs e)
        {
            // Saves the current cursor so MouseLeave can restore it, then shows a crosshair and
            // starts the 100 ms temperature poll.
            _prevCursor = Cursor;
            Cursor = Cursors.Cross;
            _csrTempUpdateTimer.Start();
        }

        /// <summary>
        /// Image mouse move to update temperature
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageVideoPane_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // The position is taken in imageVideoPane coordinates. The view model maps it to
                // frame pixel coordinates using the pane and viewbox sizes, and writes them
                // through the out parameters into the fields that the cursor timer reads. Any
                // exception is swallowed, so a failed mapping never escapes the mouse handler.
                var loc = Mouse.GetPosition(imageVideoPane);
                _videoPlayBackControlVM.UpdateTemperatureAtPosition(loc, imageVideoPane.ActualWidth, imageVideoPane.ActualHeight, viewBox.ActualWidth, viewBox.ActualHeight, _videoPlayBackControlVM.CurrentFrame, _videoPlayBackControlVM.VideoStatusPlayBackControlVM, out _csrXCoordinate, out _csrYCoordinate);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Image mouse leave to update ROI's and clear cursor temperature
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageVideoPane_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the cursor saved on MouseEnter, clears the status readout and stops the
            // poll, so no cursor reading is shown outside the image.
            Cursor = _prevCursor;
            _videoPlayBackControlVM.VideoStatusPlayBackControlVM.ClearCursorStatus();
            _csrTempUpdateTimer.Stop();

            // The sender's DataContext is cast to the view model and all of its ROI nodes are
            // visited. Line and polyline ROIs refresh their end points and the other kinds refresh
            // their selected properties. Each ROI then goes through UpdateRoi, so leaving the
            // image refreshes the frame once per ROI.
            foreach (IRegionOfInterestNode currentRoi in ((((Viewbox)e.Source).DataContext as VideoPlayBackControlViewModel).RoiGraphSource.RoiNodes))
            {
                if (currentRoi != null)
                {
                    if (currentRoi.RoiType == RoiType.Line || currentRoi.RoiType == RoiType.Polyline)
                    {
                        _videoPlayBackControlVM.UpdateRoiEndPoint(currentRoi);
                    }
                    else
                    {
                        _videoPlayBackControlVM.UpdateSelectedROIProperties(currentRoi);
                    }

                    UpdateRoi(currentRoi);
                }
            }

        }

        /// <summary>
        /// Diagram view port changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ROIVideoDiagram_ViewportChanged(object sender, PropertyEventArgs<System.Windows.Rect> e)
        {
            if (VideoZoomControlVM != null)
            {
                // The box's Canvas left and top are scaled by 10 and rounded before UpdateZoom.
                // For example, a left of 12.34 gives 123.4, which Convert.ToInt32 rounds to 123.
                // The new viewport rect then becomes the area in which ROIs may be dragged.
                VideoZoomControlVM.UpdateZoom(Convert.ToInt32(Canvas.GetLeft(ZoomSelectionBox) * 10), Convert.ToInt32(Canvas.GetTop(ZoomSelectionBox) * 10), VideoZoomControlVM.ZoomSelectionBoxWidth * 10, VideoZoomControlVM.ZoomSelectionBoxHeight * 10);
                SetRestrictRect(e.NewValue);
            }
        }

        /// <summary>
        /// Restrict to allow dragging within a certain rect only based on the zoom level
        /// </summary>
        /// <param name="rect"></param>
        private void SetRestrictRect(Rect rect)
        {
            // The rect comes from the diagram viewport, so when zoomed in, ROI drags are confined
            // to the part that is visible.
            if (_roiDraggingService != null)
            {
                _roiDraggingService.DragAllowedArea = rect;
            }
        }

        private void ROIVideoDiagram_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Loads the ROIs into the view model once the diagram has loaded.
            _videoPlayBackControlVM.LoadRegionsOfInterest();
        }

        /// <summary>
        /// Timer event to update temperature and set visibility for cross cursor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CsrTempUpdateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The whole tick runs on the UI thread through Invoke, so it reads the cursor fields
            // and view model in order with the UI handlers. The null check covers a tick that
            // arrives after Dispose has cleared the view model.
            Dispatcher.Invoke(() =>
            {
                if (_videoPlayBackControlVM == null)
                {
                    return;
                }
                // Row-major pixel index: with a frame Width of 640, x 10 and y 2 it is 2 × 640 + 10 =
                // 1290. The coordinates come from the last MouseMove; this timer polls them every
                // 100 ms, also while the mouse is still.
                var index = _csrYCoordinate * (int)_videoPlayBackControlVM.Width + _csrXCoordinate;

                // Only a positive index updates the status line. At x 0 and y 0 the index is 0, so
                // the status keeps its previous text.
                if (index > 0)
                {
                    _videoPlayBackControlVM.VideoStatusPlayBackControlVM.UpdateCursorStatus(_csrXCoordinate.ToString(), _csrYCoordinate.ToString(), _videoPlayBackControlVM.GetTemperatureAt(index));
                }
                // Profiles are drawn only when the cross cursor is on and both a graph source and
                // a current frame exist. In both branches the horizontal profile gets the cursor's
                // Y row and the vertical one gets 0. At 90 and 270 degrees the vertical profile is
                // computed first; otherwise the horizontal one is.
                if (_videoPlayBackControlVM.VideoControlVM.IsShowCrossCursor && _source != null && _videoPlayBackControlVM.CurrentFrame != null)
                {
                    _videoPlayBackControlVM.VideoCrossCursorControlVM.AnnotationLabelToolTip = _videoPlayBackControlVM.GetTemperatureAt(index);
                    if (VideoZoomControlVM.ImageRotation == 90 || VideoZoomControlVM.ImageRotation == 270)
                    {
                        _videoPlayBackControlVM.VideoCrossCursorControlVM.UpdateCrossCursorProfileLineDataSeries(_videoPlayBackControlVM.CurrentFrame, _videoPlayBackControlVM.VideoZoomControlVM,_videoPlayBackControlVM.PaletteControlVM, _videoPlayBackControlVM.Height, _videoPlayBackControlVM.Width, 0, CursorLine.Vertical, _source);
                        _videoPlayBackControlVM.VideoCrossCursorControlVM.UpdateCrossCursorProfileLineDataSeries(_videoPlayBackControlVM.CurrentFrame, _videoPlayBackControlVM.VideoZoomControlVM, _videoPlayBackControlVM.PaletteControlVM, _videoPlayBackControlVM.Height, _videoPlayBackControlVM.Width, _csrYCoordinate, CursorLine.Horizontal, _source);
                    }
                    else
                    {
                        _videoPlayBackControlVM.VideoCrossCursorControlVM.UpdateCrossCursorProfileLineDataSeries(_videoPlayBackControlVM.CurrentFrame, _videoPlayBackControlVM.VideoZoomControlVM, _videoPlayBackControlVM.PaletteControlVM, _videoPlayBackControlVM.Height, _videoPlayBackControlVM.Width, _csrYCoordinate, CursorLine.Horizontal, _source);
                        _videoPlayBackControlVM.VideoCrossCursorControlVM.UpdateCrossCursorProfileLineDataSeries(_videoPlayBackControlVM.CurrentFrame, _videoPlayBackControlVM.VideoZoomControlVM, _videoPlayBackControlVM.PaletteControlVM, _videoPlayBackControlVM.Height, _videoPlayBackControlVM.Width, 0, CursorLine.Vertical, _source);
                    }
                }

            });
        }

        /// <summary>
        /// On preview key down ROI delete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoPlayBackControl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // PreviewKeyDown tunnels, so this handler sees Delete before child controls do. A
            // deletion happens only when the ROI view model has a selection.
            if (e.Key == Key.Delete)
            {
                var roiControl = _videoPlayBackControlVM?.RoiControlVM;
                if (roiControl != null)
                {
                    if (roiControl.HasSelection)
                    {
                        roiControl.OnDeleteFromKeyBoard();
                    }
                }
            }
        }

        /// <summary>
        /// Clear Adnorner
        /// </summary>
        private void ClearAdorner()
        {
            // Ends the drag. On the zoom box, GetAdorners returns null when there are no adorners;
            // otherwise the first one is removed, which is the ResizingAdorner added on mouse
            // down.
            _isDragging = false;
            if (ZoomSelectionBox != null)
            {
                UIElement viewbox1 = ZoomSelectionBox as UIElement;
                _aLayer = AdornerLayer.GetAdornerLayer(ZoomSelectionBox);
                Adorner[] toRemove = _aLayer.GetAdorners(viewbox1);
                if (toRemove != null)
                {
                    _aLayer.Remove(toRemove[0]);
                }
            }
        }

        /// <summary>
        /// Update diagram Viewport
        /// </summary>
        /// <param name="rectangleView"></param>
        private void UpdateDiagramZoom(Rect rectangleView)
        {
            // The cross cursor gets the current rotation before the viewport moves.
            _videoPlayBackControlVM.VideoCrossCursorControlVM.ImageRotation = VideoZoomControlVM.ImageRotation;

            // The viewport moves only when the diagram's size, truncated to whole units, equals
            // the video size. The rotated branches map the zoom rect from rotated-image
            // coordinates back to diagram coordinates.
            if ((int)ROIVideoDiagram.ActualHeight == _videoPlayBackControlVM.VideoHeight && (int)ROIVideoDiagram.ActualWidth == _videoPlayBackControlVM.VideoWidth)
            {
                if (VideoZoomControlVM.ImageRotation == 90 && VideoZoomControlVM.IsZoomed)
                {
                    // At 90 degrees, X and Y swap, as do width and height. For example, with
                    // Height 480, ZoomWidth 160 and a view of (40, 20, 160, 120), newHeight is 320
                    // and the rect is (20, 280, 120, 160).
                    var newHeight = _videoPlayBackControlVM.Height - VideoZoomControlVM.ZoomWidth;
                    var rect = new Rect(rectangleView.Y, newHeight - rectangleView.X, rectangleView.Height, rectangleView.Width);
                    ROIVideoDiagram.BringIntoView(rect, false); //Points rotate with diagram rotation
                }
                else if (VideoZoomControlVM.ImageRotation == 180 && VideoZoomControlVM.IsZoomed)
                {
                    // At 180 degrees both axes are mirrored. For example, with Width 640, Height
                    // 480, ZoomWidth 160, ZoomHeight 120 and a view of (40, 20, 160, 120), the
                    // rect is (440, 340, 160, 120).
                    var newHeight = _videoPlayBackControlVM.Height - VideoZoomControlVM.ZoomHeight;
                    var newWidth = _videoPlayBackControlVM.Width - VideoZoomControlVM.ZoomWidth;
                    var rect = new Rect(newWidth - rectangleView.X, newHeight - rectangleView.Y, rectangleView.Width, rectangleView.Height);
                    ROIVideoDiagram.BringIntoView(rect, false);
                }
                else if (VideoZoomControlVM.ImageRotation == 270 && VideoZoomControlVM.IsZoomed)
                {
                    // At 270 degrees, X and Y swap and X is mirrored. For example, with Width 640,
                    // ZoomHeight 120 and a view of (40, 20, 160, 120), newWidth is 520 and the
                    // rect is (500, 40, 120, 160).
                    var newWidth = _videoPlayBackControlVM.Width - VideoZoomControlVM.ZoomHeight;
                    var rect = new Rect(newWidth - rectangleView.Y, rectangleView.X, rectangleView.Height, rectangleView.Width);
                    ROIVideoDiagram.BringIntoView(rect, false);
                }
                else
                {
                    // With no rotation, or when not zoomed, the rect is used as it is.
                    ROIVideoDiagram.BringIntoView(rectangleView, false);
                }
            }
        }

        /// <summary>
        /// Returns back the connection end point back to diagram bounds
        /// </summary>
        /// <param name="connectorPoint"></param>
        /// <returns></returns>
        private Point ValidateConnectorPoint(Point connectorPoint)
        {
            // The coordinates are rounded to whole numbers for the comparison. Only a coordinate
            // that rounds to exactly the video width or height is moved to the last pixel. For
            // example, X 639.6 with VideoWidth 640 rounds to 640 and becomes 639. Every other
            // value is returned unchanged.
            var endX = Convert.ToInt32(connectorPoint.X);
            var endY = Convert.ToInt32(connectorPoint.Y);
            if (endX == _videoPlayBackControlVM.VideoWidth)
            {
                connectorPoint.X = (_videoPlayBackControlVM.VideoWidth) - 1;
            }
            if (endY == _videoPlayBackControlVM.VideoHeight)
            {
                connectorPoint.Y = (_videoPlayBackControlVM.VideoHeight) - 1;
            }
            return connectorPoint;
        }

        /// <summary>
        /// Left button down
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ZoomSelectionBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Adds the resize adorner and records the grab point in ZoomGrid coordinates along
            // with the box's Canvas left and top, so MouseMove can keep the same grab offset.
            // Handled stops the press from bubbling to the grid.
            _aLayer = AdornerLayer.GetAdornerLayer(sender as Visual);
            _aLayer.Add(new ResizingAdorner(sender as UIElement));
            _startPoint = e.GetPosition(ZoomGrid);
            _originalLeft = Canvas.GetLeft(sender as UIElement);
            _originalTop = Canvas.GetTop(sender as UIElement);
            _isDragging = true;
            e.Handled = true;
        }

        /// <summary>
        /// Mouse move 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ZoomSelectionBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDragging)
            {
                Point curPos = e.GetPosition(ZoomGrid);

                // Finds the grid's bounding size after rotation: width is |W cos − H sin| and
                // height is |W sin + H cos|. For a 64 by 48 grid, 0 degrees gives 64 by 48 and 90
                // degrees gives 48 by 64, so the two sides swap.
                double angleRad = VideoZoomControlVM.ImageRotation * (Math.PI / 180);
                double rectW = VideoZoomControlVM.ZoomGridWidth;
                double rectH = VideoZoomControlVM.ZoomGridHeight;
                double rotatedWidth = Math.Abs(rectW * Math.Cos(angleRad) - rectH * Math.Sin(angleRad));
                double rotatedHeight = Math.Abs(rectW * Math.Sin(angleRad) + rectH * Math.Cos(angleRad));

                // The new position is the cursor minus the grab offset. For example, grabbed at
                // (30, 20) with the box at (10, 5) and the cursor now at (50, 25), x is 30 and y
                // is 10. The far-edge clamps run after the zero clamps, so they decide when both
                // apply.
                double y = curPos.Y - (_startPoint.Y - _originalTop);
                double x = curPos.X - (_startPoint.X - _originalLeft);
                double senderWidth = (sender as FrameworkElement).Width;
                double senderHeight = (sender as FrameworkElement).Height;
                if (y < 0)
                {
                    y = 0;
                }
                if (x < 0)
                {
                    x = 0;
                }
                if (y + senderHeight >= rotatedHeight)
                {
                    y = rotatedHeight - senderHeight;
                }
                if (x + senderWidth >= rotatedWidth)
                {
                    x = rotatedWidth - senderWidth;
                }
                Canvas.SetTop(sender as UIElement, y);
                Canvas.SetLeft(sender as UIElement, x);
                // The zoom is pushed on every drag move, scaled by 10 as in the viewport handler.
                VideoZoomControlVM.UpdateZoom(Convert.ToInt32(Canvas.GetLeft(ZoomSelectionBox) * 10), Convert.ToInt32(Canvas.GetTop(ZoomSelectionBox) * 10), VideoZoomControlVM.ZoomSelectionBoxWidth * 10, VideoZoomControlVM.ZoomSelectionBoxHeight * 10);
            }
            // Handled is set even when no drag is under way, so moves over the box never reach the
            // grid.
            e.Handled = true;
        }

        /// <summary>
        /// Mouse left button up
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ZoomSelectionBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Removes the adorner, then sends a final zoom. Here the box width and height go
            // through Convert.ToInt32 before being multiplied by 10.
            ClearAdorner();
            e.Handled = true;
            VideoZoomControlVM.UpdateZoom(Convert.ToInt32(Canvas.GetLeft(ZoomSelectionBox) * 10), Convert.ToInt32(Canvas.GetTop(ZoomSelectionBox) * 10), Convert.ToInt32(VideoZoomControlVM.ZoomSelectionBoxWidth )* 10, Convert.ToInt32(VideoZoomControlVM.ZoomSelectionBoxHeight) * 10);
        }

        /// <summary>
        /// Grid mouse wheel for zooming
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ZoomGrid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A positive delta zooms in; zero or a negative delta zooms out.
            if (e.Delta > 0)
            {
                VideoZoomControlVM.ZoomIn();
            }
            else
            {
                VideoZoomControlVM.ZoomOut();
            }
        }

        /// <summary>
        /// Zoom diagram rectangle changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoZoomControlVM_ZoomDiagramRectChanged(object sender, Rect e)
        {
            // The zoom view model raises this when its target rect changes. It is subscribed
            // during initialization and removed in Dispose.
            UpdateDiagramZoom(e);
        }

        private void ROIVideoDiagram_Resize(object sender, Telerik.Windows.Controls.Diagrams.ResizeRoutedEventArgs e)
        {
            // Items whose content is not an ROI node are skipped. Resized ROIs refresh their
            // selected properties before they are marked for recalculation.
            foreach (IDiagramItem item in e.Items)
            {
                var roi = item.Content as IRegionOfInterestNode;
                if (roi != null)
                {
                    _videoPlayBackControlVM.UpdateSelectedROIProperties(roi);
                    UpdateRoi(roi);
                }
            }
        }


        private void ROIVideoDiagram_Rotate(object sender, Telerik.Windows.Controls.Diagrams.RotateRoutedEventArgs e)
        {
            // Rotated ROIs are only marked for recalculation; their properties are not refreshed
            // here.
            foreach (IDiagramItem item in e.Items)
            {
                var roi = item.Content as IRegionOfInterestNode;
                if (roi != null)
                {
                    UpdateRoi(roi);
                }
            }
        }

        private void ROIVideoDiagram_Drag(object sender, Telerik.Windows.Controls.Diagrams.DragRoutedEventArgs e)
        {
            foreach (IDiagramItem item in e.Items)
            {
                // For connections, the diagram's points are copied into the ROI model by index.
                // The loop is bounded by the shape's count, so the model's list must hold at least
                // as many entries. The end point is then passed through ValidateConnectorPoint.
                var shape = item as Telerik.Windows.Controls.RadDiagramConnection;
                if (shape != null)
                {
                    var lineRoi = item.Content as RegionOfInterestConnection;
                    if (lineRoi != null)
                    {
                        for (int ii = 0; ii < shape.ConnectionPoints.Count; ii++)
                        {
                            lineRoi.ConnectionPoints[ii] = shape.ConnectionPoints[ii];
                        }
                        lineRoi.StartPoint = shape.StartPoint;
                        lineRoi.EndPoint = ValidateConnectorPoint(shape.EndPoint);
                    }
                }
                // A line ROI also passes this cast, because RegionOfInterestConnection is used as
                // an IRegionOfInterestNode, so it is updated here as well.
                var roi = item.Content as IRegionOfInterestNode;
                if (roi != null)
                {
                    UpdateRoi(roi);
                }
            }
        }

        private void ManipulationService_ManipulationCompleted(object sender, ManipulationEventArgs e)
        {
            var position = e.CurrentPosition;
            // The bounds are inclusive. With VideoWidth 640, X 640 is accepted and 640.5 cancels
            // the edit.
            if (position.X < 0 || position.Y < 0 || position.X > _videoPlayBackControlVM.VideoWidth || position.Y > _videoPlayBackControlVM.VideoHeight)
            {
                e.Cancel = true;
                return;
            }

            var lineRoi = e.Connection.Content as RegionOfInterestConnection;
            if (lineRoi != null)
            {
                // For a straight Line, the end that was not dragged is first copied from the
                // connection into the model, and the connection's dragged end moves to the drop
                // position. The block below then stores the dragged end in the model for any
                // connection ROI.
                if (lineRoi.RoiType == RoiType.Line)
                {
                    if (e.ManipulationPoint.Type == ManipulationPointType.First)
                    {
                        lineRoi.EndPoint = e.Connection.EndPoint;
                        e.Connection.StartPoint = position;
                    }
                    else if (e.ManipulationPoint.Type == ManipulationPointType.Last)
                    {
                        lineRoi.StartPoint = e.Connection.StartPoint;
                        e.Connection.EndPoint = position;
                    }
                }
                if (e.ManipulationPoint.Type == ManipulationPointType.First)
                {
                    lineRoi.StartPoint = position;
                }
                else if (e.ManipulationPoint.Type == ManipulationPointType.Last)
                {
                    lineRoi.EndPoint = position;
                }
                else if (e.ManipulationPoint.Type == ManipulationPointType.Intermediate)
                {
                    // The intermediate point's index comes from the manipulation service. A drop
                    // with an index outside the model's list changes no point, but the ROI is
                    // still updated.
                    if (_manipulationService.PointIndex < lineRoi.ConnectionPoints.Count)
                    {
                        lineRoi.ConnectionPoints[_manipulationService.PointIndex] = position;
                    }
                }

                UpdateRoi(lineRoi);
            }
        }

        void UpdateRoi(IRegionOfInterestNode roi)
        {
            // Marks the ROI's pixel set as stale, then has the view model refresh the frame at its
            // current index so the change takes effect.
            roi.RegionOfInterest.IsRoiPixelsCalculationNeeded = true;
            _videoPlayBackControlVM.UpdatePlaybackFrameAtIndex();
        }

        public void UnloadPlaybackFile(){
            // The playback file is unloaded before the image.
            _videoPlayBackControlVM.UnloadPlaybackFile();
            _videoPlayBackControlVM.UnloadImage();
        }

        public void UpdateControlSetting()
        {
            // After Dispose the view model is null and this call does nothing.
            if(_videoPlayBackControlVM != null)
                _videoPlayBackControlVM.UpdateControlSetting();
        }


        private void ROIVideoDiagram_PreviewSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Newly added items are marked as selected and removed items as not selected, in that
            // order.
            _videoPlayBackControlVM?.UpdateSelectedROIs(e.AddedItems, true);
            _videoPlayBackControlVM?.UpdateSelectedROIs(e.RemovedItems, false);
        }

        /// <summary>
        /// IDispose Method
        /// </summary>
        public void Dispose()
        {
            // The _disposed flag makes repeated calls do nothing. The manipulation handler is
            // removed first, and the timers are stopped before the view model is disposed.
            if (!_disposed)
            {
                _disposed = true;

                if (this._manipulationService != null)
                {
                    this._manipulationService.ManipulationCompleted -= this.ManipulationService_ManipulationCompleted;
                }

                if (this._videoPlayBackControlVM != null)
                {
                    StopTimers();

                    // Must come before the view model is set to null, because VideoZoomControlVM
                    // reads through it and would then return null.
                    VideoZoomControlVM.ZoomDiagramRectChanged -= VideoZoomControlVM_ZoomDiagramRectChanged;

                    _videoPlayBackControlVM.Dispose();
                    _videoPlayBackControlVM = null;
                }
            }
        }
    }
}

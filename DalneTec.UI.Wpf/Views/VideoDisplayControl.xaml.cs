/*
 * WPF code-behind for a video view that shows frames together with an editable region-of-interest
 * diagram, a draggable zoom selection box and a live cursor temperature readout. Almost all state
 * and logic sits in a VideoDisplayControlViewModel, and this control forwards mouse, keyboard,
 * diagram and timer events to it. Mouse moves over the image store the cursor's pixel coordinates
 * in two fields. A 100 ms timer reads those fields on the UI thread to refresh the status bar and
 * the cross-cursor profiles. The zoom box and the diagram viewport drive each other through
 * UpdateZoom and the ZoomDiagramRectChanged event. Dispose detaches handlers, stops the timer and
 * disposes the view model.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Tags;
using DalneTec.UI.Wpf;
using DalneTec.UI.Wpf.HelperClasses;
using DalneTec.UI.Wpf.Views;
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.AOI;
using DalneTec.UI.Wpf.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows.Diagrams.Core;
using Point = System.Windows.Point;
using System.Drawing;
using BitmapSource = System.Windows.Media.Imaging.BitmapSource;
using DalneTec.UI.Wpf.Managers;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for VideoDisplayControl.xaml
    /// </summary>
    public partial class VideoDisplayControl : UserControl, IConfigurableView, IDisposable, IReportableView, IReportAnalysisConfiguration, IPaletteConfiguration, IGettablePaletteSettings
    {
        /// <summary>
        /// Set in both constructors. Dispose sets it to null, so handlers that check for null do
        /// nothing afterwards.
        /// </summary>
        private VideoDisplayControlViewModel _videoDisplayControlVM;
        private bool _disposed = false;
        private System.Timers.Timer _csrTempUpdateTimer;
        /// <summary>
        /// Written by ImageVideoPane_MouseMove through out parameters and read by the timer
        /// callback; together with _csrYCoordinate these are the only way cursor position reaches
        /// the timer.
        /// </summary>
        private int _csrXCoordinate;
        private int _csrYCoordinate;
        /// <summary>
        /// _aLayer, _startPoint, _originalLeft, _originalTop and _isDragging hold the state of one
        /// zoom-box drag, from ZoomSelectionBox_MouseDown through MouseMove to MouseUp.
        /// </summary>
        private AdornerLayer _aLayer;
        private Point _startPoint;
        private double _originalLeft;
        private double _originalTop;
        private bool _isDragging = false;
        /// <summary>
        /// Cursor in effect before the pointer entered the image pane, restored on MouseLeave.
        /// </summary>
        private Cursor _prevCursor;
        /// <summary>
        /// Reads through the view model on each access, so it must not be used once Dispose has set
        /// the view model to null.
        /// </summary>
        private RoiGraphSource _source => _videoDisplayControlVM.RoiGraphSource;
        private ROIDraggingService _roiDraggingService;
        private ManipulationPointService _manipulationService;

        #region constructor, initialization

        /// <summary>
        /// Builds its own view model from the device name and view id of the configuration.
        /// InitializeVideoDisplayControl loads the XAML.
        /// </summary>
        public VideoDisplayControl(ViewConfiguration viewConfiguration)
        {
            ViewConfiguration = viewConfiguration;
            this._videoDisplayControlVM = new VideoDisplayControlViewModel(viewConfiguration.DeviceName, ViewConfiguration.ViewId);
            this.InitializeVideoDisplayControl();
        }

        /// <summary>
        /// Uses a view model supplied by the caller, for example one shared with another view.
        /// </summary>
        public VideoDisplayControl(ViewConfiguration viewConfiguration, VideoDisplayControlViewModel viewModel)
        {
            this.InitializeComponent();
            ViewConfiguration = viewConfiguration;
            // WPF uses en-US formatting unless Language is set, so this makes bound numbers and
            // dates follow the current culture.
            this.Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
            this._videoDisplayControlVM = viewModel;
            this.InitializeVideoDisplayControl();
        }

        /// <summary>
        /// Display message box to notify user about ROI related errors 
        /// </summary>
        /// <param name="message">Error message</param>
        private void ShowMessageBox(string message)
        {
            // Centered on this control and shown with no cancel button, so the user can only
            // acknowledge the message.
            var messageBox = new RadMessageBox();
            messageBox.Owner = this;
            messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            messageBox.CancelButtonVisibility = Visibility.Collapsed;
            messageBox.DisplayDialog(message);
        }
        private void InitializeVideoDisplayControl()
        {
            // The XAML must be loaded before the named elements (ROIVideoDiagram, viewBox and
            // others) are touched below.
            InitializeComponent();
            this.Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);

            // Chained assignment, so both the ROI control and the rectangle editor work on the
            // same diagram instance.
            this._videoDisplayControlVM.RoiControlVM.HostDiagram = this._videoDisplayControlVM.RectangleRoiEditorControlVM.HostDiagram = this.ROIVideoDiagram;

            PreviewKeyDown += VideoDisplayControl_PreviewKeyDown;

            // Custom dragging service replaces the diagram's default one.
            // ROIVideoDiagram_ViewportChanged later limits its DragAllowedArea to the visible
            // viewport.
            _roiDraggingService = new ROIDraggingService(this.ROIVideoDiagram);
            this.ROIVideoDiagram.ServiceLocator.Register<IDraggingService>(_roiDraggingService);

            // The cast must succeed, because ManipulationService_ManipulationCompleted reads
            // PointIndex from this concrete type.
            _manipulationService = this.ROIVideoDiagram.ServiceLocator.GetService<IManipulationPointService>() as ManipulationPointService;
            _manipulationService.ManipulationCompleted += ManipulationService_ManipulationCompleted;

            // The DataContext is set after the services are wired, so XAML bindings resolve
            // against this view model.
            this.DataContext = _videoDisplayControlVM;
            VideoZoomControlVM.ZoomDiagramRectChanged += VideoZoomControlVM_ZoomDiagramRectChanged;
            _videoDisplayControlVM.MessageBoxRequest += (sender, e) =>
            {
                ShowMessageBox(e);
            };
            // Only creates the timer without starting it. It runs just while the pointer is over
            // the image pane, started on MouseEnter and stopped on MouseLeave.
            StartCsrTempUpdateTimer();

            // Called last, after the zoom view model's event has a handler, so any diagram rect it
            // raises reaches UpdateDiagramZoom.
            VideoZoomControlVM.SetDisplaySettings();
        }

        #endregion


        #region properties
        public ViewConfiguration ViewConfiguration { get; set; }
        public VideoZoomControlViewModel VideoZoomControlVM
        {
            get { return this._videoDisplayControlVM.VideoZoomControlVM; }
        }
        #endregion

        private void StartCsrTempUpdateTimer()
        {
            if (_csrTempUpdateTimer == null)
            {
                // 100 ms interval. Elapsed fires on a thread-pool thread, which is why the handler
                // marshals through the Dispatcher.
                _csrTempUpdateTimer = new System.Timers.Timer(100);
                _csrTempUpdateTimer.Elapsed += CsrTempUpdateTimer_Elapsed;
            }
        }

        private void StopCsrTempUpdateTimer()
        {
            if (_csrTempUpdateTimer != null)
            {
                // Stops the timer first and then detaches the handler, so no new Elapsed reaches
                // this control. Setting the field to null lets StartCsrTempUpdateTimer create a
                // fresh timer if it is called again.
                _csrTempUpdateTimer.Stop();
                _csrTempUpdateTimer.Elapsed -= CsrTempUpdateTimer_Elapsed;

                _csrTempUpdateTimer.Dispose();
                _csrTempUpdateTimer = null;
            }
        }

        #region mouse event handlers

        private void VideoDisplayCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_videoDisplayControlVM != null)
            {
                // GetBitmapSource renders this element, so snapshots are only possible after
                // Loaded has run.
                _videoDisplayControlVM.VisualElement = viewBox;
                // The profile chart sizes are taken from the viewbox once, at load time, each
                // increased by a fixed 13. Later resizes do not update them.
                _videoDisplayControlVM.VideoCrossCursorControlVM.HorizontalSciChartWidth = viewBox.ActualWidth + 13;
                _videoDisplayControlVM.VideoCrossCursorControlVM.VerticalSciChartWidth = viewBox.ActualHeight + 13;
            }
        }

        private void ImageVideoPane_MouseEnter(object sender, MouseEventArgs e)
        {
            _prevCursor = Cursor;
            Cursor = Cursors.Cross;
            // Polling starts only now, so the cursor status is refreshed on the timer even when
            // the mouse stays still while frames change.
            _csrTempUpdateTimer.Start();
        }

        private void ImageVideoPane_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // update status bar
                Point pos = Mouse.GetPosition(imageVideoPane);

                // Maps the pane position into frame pixel coordinates using both the pane and
                // viewbox sizes, and stores the result in _csrXCoordinate and _csrYCoordinate for
                // the timer. Any exception is swallowed so a bad position or frame does not end
                // mouse handling.
                _videoDisplayControlVM.UpdateTemperatureAtPosition(pos, imageVideoPane.ActualWidth, imageVideoPane.ActualHeight,
                    viewBox.ActualWidth, viewBox.ActualHeight, _videoDisplayControlVM.CurrentFrame,
                    _videoDisplayControlVM.VideoStatusLiveControlVM, out _csrXCoordinate, out _csrYCoordinate);
            }
            catch (Exception)
            {
                //Do nothing, just avoid dying
            }
        }

        private void ImageVideoPane_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the cursor saved on MouseEnter and clears the status before polling stops,
            // so no stale temperature stays visible.
            this.Cursor = _prevCursor;
            _videoDisplayControlVM.VideoStatusLiveControlVM.ClearCursorStatus();
            _csrTempUpdateTimer.Stop();
            // Relies on the handler's source being a Viewbox whose DataContext is this view model.
            // Each ROI node is re-synchronised when the pointer leaves.
            foreach (var roiNode in (((System.Windows.Controls.Viewbox)e.Source).DataContext as VideoDisplayControlViewModel).RoiGraphSource.RoiNodes)
            {
                if (roiNode != null)
                {
                    // Ellipse and rectangle ROIs recompute their end point, and other types
                    // refresh their selected-properties data. UpdateROI then runs for every
                    // non-null node.
                    if (roiNode.RoiType == RoiType.Ellipse || roiNode.RoiType == RoiType.Rectangle)
                    {
                        _videoDisplayControlVM.UpdateRoiEndPoint(roiNode);
                    }
                    else
                    {
                        _videoDisplayControlVM.UpdateSelectedROIProperties(roiNode);
                    }
                    _videoDisplayControlVM.UpdateROI(roiNode);
                }
            }
        }

        private void ROIVideoDiagram_ViewportChanged(object sender, PropertyEventArgs<Rect> e)
        {
            // Box position and size are scaled by 10 before being passed on. Convert.ToInt32
            // rounds half to even, so a left of 4.25 gives 42.5 and becomes 42.
            VideoZoomControlVM.UpdateZoom(Convert.ToInt32(Canvas.GetLeft(ZoomSelectionBox) * 10),
                Convert.ToInt32(Canvas.GetTop(ZoomSelectionBox) * 10),
                VideoZoomControlVM.ZoomSelectionBoxWidth * 10, VideoZoomControlVM.ZoomSelectionBoxHeight * 10);

            // The new viewport becomes the drag limit, so ROIs cannot be dragged outside the
            // visible area.
            this.SetRestrictRect(e.NewValue);
        }

        private void SetRestrictRect(Rect rect)
        {
            if (this._roiDraggingService != null)
            {
                this._roiDraggingService.DragAllowedArea = rect;
            }
        }

        #endregion

        private void ROIVideoDiagram_Loaded(object sender, RoutedEventArgs e)
        {
            if (this._videoDisplayControlVM != null)
            {
                // ROIs are loaded only once the diagram exists visually, so their diagram items
                // can be created.
                this._videoDisplayControlVM.LoadRegionsOfInterest();
            }
        }

        private void CsrTempUpdateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Invoke blocks the timer thread until the UI work finishes. The null check covers a
            // tick that arrives after Dispose.
            Dispatcher.Invoke(() =>
            {
                if (_videoDisplayControlVM == null)
                {
                    return;
                }
                // Row-major pixel index: row times frame width plus column. For example, with
                // Width 640 and the cursor at (10, 2), the index is 2 * 640 + 10 = 1290.
                // Indices of zero or below are not written to the status, so the last shown value
                // stays.
                var pixelindex = _csrYCoordinate * (int)_videoDisplayControlVM.Width + _csrXCoordinate;
                if (pixelindex > 0)
                {
                    _videoDisplayControlVM.VideoStatusLiveControlVM.UpdateCursorStatus(_csrXCoordinate.ToString(), _csrYCoordinate.ToString(),
                        _videoDisplayControlVM.GetTemperatureAt(pixelindex));
                }

                // Profiles are computed only when the cross cursor is on and both an ROI graph
                // source and a current frame exist.
                if (_videoDisplayControlVM.VideoControlVM.IsShowCrossCursor && this._source != null && _videoDisplayControlVM.CurrentFrame != null)
                {
                    // Uses the same pixel index as the status bar, but without the positive-index
                    // check above.
                    _videoDisplayControlVM.VideoCrossCursorControlVM.AnnotationLabelToolTip = _videoDisplayControlVM.GetTemperatureAt(pixelindex);

                    // Both branches compute the same two series with the same arguments:
                    // horizontal with 0 and vertical with the cursor row. For rotations of 90 and
                    // 270 the horizontal series goes first, and for other rotations the vertical
                    // one does.
                    if (VideoZoomControlVM.ImageRotation == 90 || VideoZoomControlVM.ImageRotation == 270)
                    {
                        _videoDisplayControlVM.VideoCrossCursorControlVM.UpdateCrossCursorProfileLineDataSeries(
                            _videoDisplayControlVM.CurrentFrame, _videoDisplayControlVM.VideoZoomControlVM,
                            _videoDisplayControlVM.PaletteControlVM, _videoDisplayControlVM.Height,
                            _videoDisplayControlVM.Width, 0, CursorLine.Horizontal, this._source);

                        _videoDisplayControlVM.VideoCrossCursorControlVM.UpdateCrossCursorProfileLineDataSeries(
                            _videoDisplayControlVM.CurrentFrame, _videoDisplayControlVM.VideoZoomControlVM,
                            _videoDisplayControlVM.PaletteControlVM, _videoDisplayControlVM.Height,
                            _videoDisplayControlVM.Width, _csrYCoordinate, CursorLine.Vertical, this._source);

                    }
                    else
                    {
                        _videoDisplayControlVM.VideoCrossCursorControlVM.UpdateCrossCursorProfileLineDataSeries(
                            _videoDisplayControlVM.CurrentFrame, _videoDisplayControlVM.VideoZoomControlVM,
                            _videoDisplayControlVM.PaletteControlVM, _videoDisplayControlVM.Height,
                            _videoDisplayControlVM.Width, _csrYCoordinate, CursorLine.Vertical, this._source);

                        _videoDisplayControlVM.VideoCrossCursorControlVM.UpdateCrossCursorProfileLineDataSeries(
                            _videoDisplayControlVM.CurrentFrame, _videoDisplayControlVM.VideoZoomControlVM,
                            _videoDisplayControlVM.PaletteControlVM, _videoDisplayControlVM.Height,
                            _videoDisplayControlVM.Width, 0, CursorLine.Horizontal, this._source);
                    }
                }
            });
        }

        #region preview controls event handler

        /// <summary>
        /// Delete selected node or connection by pressing the delete key without menu item click event.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">KeyEvent Args</param>
        private void VideoDisplayControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled in the tunnelling preview phase so Delete removes ROIs no matter which child
            // has focus. Without a selection the key is left unhandled and passes on.
            if (e.Key == Key.Delete)
            {
                var roiControlViewModel = _videoDisplayControlVM?.RoiControlVM;
                if (roiControlViewModel != null && roiControlViewModel.HasSelection)
                {
                    e.Handled = true;
                    roiControlViewModel.OnDeleteFromKeyBoard();
                }
            }
        }

        #endregion

        private void FullScreenButton_Click(object sender, RoutedEventArgs e)
        {
            // Modal window sharing this view model, so changes made full-screen show here when it
            // closes.
            var newWindow = new FullScreenView(this._videoDisplayControlVM);
            newWindow.ShowDialog();
        }

        /// <summary>
        /// Method to Clear adorners
        /// </summary>
        private void ClearAdorner()
        {
            // Ends any zoom-box drag even when no adorner is found.
            _isDragging = false;

            if (ZoomSelectionBox != null)
            {
                UIElement ctrl = ZoomSelectionBox;
                _aLayer = AdornerLayer.GetAdornerLayer(ZoomSelectionBox);
                var adorners = _aLayer.GetAdorners(ctrl);
                if (adorners != null)
                {
                    // Removes only the first adorner, which is the ResizingAdorner added in
                    // ZoomSelectionBox_MouseDown.
                    _aLayer.Remove(adorners[0]);
                }
            }
        }

        /// <summary>
        /// Method to update zoom in diagram window
        /// </summary>
        /// <param name="rectangleView">rectangle view</param>
        private void UpdateDiagramZoom(Rect rectangleView)
        {
            // Keeps the cross-cursor view model's rotation in step with the zoom view model before
            // any view change.
            this._videoDisplayControlVM.VideoCrossCursorControlVM.ImageRotation = VideoZoomControlVM.ImageRotation;
            // Full screen at 180 degrees mirrors only the vertical offset: with Height 480,
            // ZoomHeight 120 and Y 100, the top becomes 480 - 120 - 100 = 260. X is kept.
            if (VideoZoomControlVM.ShowFullScreen && VideoZoomControlVM.ImageRotation == 180)
            {
                var yValue = _videoDisplayControlVM.Height - VideoZoomControlVM.ZoomHeight;
                var roiZoomWindowRectangleView = new Rect(rectangleView.X, yValue - rectangleView.Y, rectangleView.Width, rectangleView.Height);
                ROIVideoDiagram.BringIntoView(roiZoomWindowRectangleView, false);
            }
            else if ((int)ROIVideoDiagram.ActualHeight == _videoDisplayControlVM.VideoHeight && (int)ROIVideoDiagram.ActualWidth == _videoDisplayControlVM.VideoWidth)
            {
                if (VideoZoomControlVM.ImageRotation == 90 && VideoZoomControlVM.IsZoomed)
                {
                    // At 90 degrees X and Y and the sizes are swapped, and the new top is
                    // mirrored. With Height 480, ZoomWidth 160 and rect (40, 20, 160, 120), the
                    // result is (20, 280, 120, 160).
                    var yValue = _videoDisplayControlVM.Height - VideoZoomControlVM.ZoomWidth;
                    var roiZoomWindowRectangleView = new Rect(rectangleView.Y, yValue - rectangleView.X, rectangleView.Height, rectangleView.Width);
                    ROIVideoDiagram.BringIntoView(roiZoomWindowRectangleView, false);
                }
                else if (VideoZoomControlVM.ImageRotation == 180 && VideoZoomControlVM.IsZoomed)
                {
                    var yValue = _videoDisplayControlVM.Height - VideoZoomControlVM.ZoomHeight;
                    // At 180 degrees both offsets are mirrored within the space left after the
                    // zoom size, and the size is unchanged.
                    var xValue = _videoDisplayControlVM.Width - VideoZoomControlVM.ZoomWidth;
                    var roiZoomWindowRectangleView = new Rect(xValue - rectangleView.X, yValue - rectangleView.Y, rectangleView.Width, rectangleView.Height);
                    ROIVideoDiagram.BringIntoView(roiZoomWindowRectangleView, false);
                }
                else if (VideoZoomControlVM.ImageRotation == 270 && VideoZoomControlVM.IsZoomed)
                {
                    // At 270 degrees the sizes are swapped, the new left mirrors the rect's Y, and
                    // the new top is the rect's X.
                    var xValue = _videoDisplayControlVM.Width - VideoZoomControlVM.ZoomHeight;
                    var roiZoomWindowRectangleView = new Rect(xValue - rectangleView.Y, rectangleView.X, rectangleView.Height, rectangleView.Width);
                    ROIVideoDiagram.BringIntoView(roiZoomWindowRectangleView, false);
                }
                else
                    ROIVideoDiagram.BringIntoView(rectangleView, false);
            }
        }

        /// <summary>
        /// Pulls a point that rounds exactly onto the right or bottom edge back onto the last
        /// pixel. With VideoWidth 640, an X of 639.6 rounds to 640 and becomes 639. Only equality
        /// is checked, so values beyond the edge are returned unchanged.
        /// </summary>
        private Point ValidateConnectorPoint(Point connectorPoint)
        {
            var x = Convert.ToInt32(connectorPoint.X);
            var y = Convert.ToInt32(connectorPoint.Y);
            if (x == _videoDisplayControlVM.VideoWidth)
            {
                connectorPoint.X = _videoDisplayControlVM.VideoWidth - 1;
            }
            if (y == _videoDisplayControlVM.VideoHeight)
            {
                connectorPoint.Y = _videoDisplayControlVM.VideoHeight - 1;
            }
            return connectorPoint;
        }

        #region Zoom events

        /// <summary>
        /// Handler for resize zoom region
        /// </summary>
        /// <param name="sender">sender object </param>
        /// <param name="e">MouseEventArgs</param>
        private void ZoomSelectionBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The adorner shows resize handles while the box is pressed, and ClearAdorner removes
            // it on MouseUp.
            _aLayer = AdornerLayer.GetAdornerLayer(sender as Visual);
            _aLayer.Add(new ResizingAdorner(sender as UIElement));

            // The grab point and the box's original canvas position are kept so that moves keep
            // the offset between pointer and box.
            _startPoint = e.GetPosition(ZoomGrid);
            _originalLeft = Canvas.GetLeft(sender as UIElement);
            _originalTop = Canvas.GetTop(sender as UIElement);
            _isDragging = true;
            e.Handled = true;
        }

        /// <summary>
        /// Event handler for changing canvas set bounds
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">MouseEventArgs</param>
        private void ZoomSelectionBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDragging == true)
            {
                Point position = Mouse.GetPosition(ZoomGrid);
                // Size of the rotated grid's bounding box. At 0 degrees this is width by height.
                // At 90 degrees the cosine is nearly 0 and the sine is 1, so a 320 by 240 grid
                // gives rotatedWidth 240 and rotatedHeight 320.
                double angleInRadians = VideoZoomControlVM.ImageRotation * (Math.PI / 180);
                double imageWidth = VideoZoomControlVM.ZoomGridWidth;
                double imageHeight = VideoZoomControlVM.ZoomGridHeight;
                double rotatedWidth = Math.Abs(imageWidth * Math.Cos(angleInRadians) - imageHeight * Math.Sin(angleInRadians));
                double rotatedHeight = Math.Abs(imageWidth * Math.Sin(angleInRadians) + imageHeight * Math.Cos(angleInRadians));
                // New position is the pointer minus the grab offset. With start (50, 40), original
                // left 30 and top 20, a pointer at (70, 45) gives left 50 and top 25.
                double top = position.Y - (_startPoint.Y - _originalTop);
                double left = position.X - (_startPoint.X - _originalLeft);
                double width = (sender as FrameworkElement).Width;
                double height = (sender as FrameworkElement).Height;

                if (top < 0)
                {
                    // target is floating outside the top of the canvas, correct it by setting the target position to 0 
                    top = 0;
                }
                if (left < 0)
                {
                    // target is floating outside the left of the canvas, correct it by setting the target position to 0
                    left = 0;
                }
                // The far-edge checks run after the zero checks, so they take precedence when the
                // box is larger than the rotated area.
                if (top + height >= rotatedHeight)
                {
                    // target is floating outside the actual canvas height, correct it by setting the actual target top position to the difference between the height and it's height
                    top = rotatedHeight - height;
                }
                if (left + width >= rotatedWidth)
                {
                    // target is floating outside the actual canvas width, correct it by setting the actual target left position to the difference between the width and it's width
                    left = rotatedWidth - width;
                }

                Canvas.SetTop(sender as UIElement, top);
                Canvas.SetLeft(sender as UIElement, left);
                // The view model gets the same values, scaled by 10, as in
                // ROIVideoDiagram_ViewportChanged, so the diagram viewport follows the box while
                // it is dragged.
                VideoZoomControlVM.UpdateZoom(Convert.ToInt32(Canvas.GetLeft(ZoomSelectionBox) * 10),
                    Convert.ToInt32(Canvas.GetTop(ZoomSelectionBox) * 10),
                    VideoZoomControlVM.ZoomSelectionBoxWidth * 10, VideoZoomControlVM.ZoomSelectionBoxHeight * 10);
            }
            // Marked handled even when no drag is in progress, so the move does not reach parent
            // elements.
            e.Handled = true;
        }

        /// <summary>
        /// Event handler for zoom selection change
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">MouseEventArgs</param>
        private void ZoomSelectionBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ClearAdorner();
            e.Handled = true;
            // Sends the final box position after the drag ends, so the zoom matches where the box
            // was released.
            VideoZoomControlVM.UpdateZoom(Convert.ToInt32(Canvas.GetLeft(ZoomSelectionBox) * 10),
                Convert.ToInt32(Canvas.GetTop(ZoomSelectionBox) * 10),
                VideoZoomControlVM.ZoomSelectionBoxWidth * 10, VideoZoomControlVM.ZoomSelectionBoxHeight * 10);
        }

        /// <summary>
        /// Event handler for zooming diagram roi
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">MouseWheelEventArgs</param>
        private void ZoomGrid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A Delta of zero counts as zooming out.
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
        /// Event handler for zoom roi change
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">rect</param>
        private void VideoZoomControlVM_ZoomDiagramRectChanged(object sender, Rect e)
        {
            // The zoom view model raises this with the rectangle to show, and UpdateDiagramZoom
            // maps it through the current rotation onto the diagram.
            UpdateDiagramZoom(e);
        }

        #endregion

        #region roi events
        /// <summary>
        /// Event handler for resizing region of interest
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">ResizeRoutedEventArgs</param>
        private void ROIVideoDiagram_Resize(object sender, Telerik.Windows.Controls.Diagrams.ResizeRoutedEventArgs e)
        {
            foreach (IDiagramItem item in e.Items)
            {
                // Diagram items whose content is not an ROI node are skipped.
                var region = (item.Content as IRegionOfInterestNode);
                if (region != null)
                {
                    // A resize changes geometry, so the selected-properties data is refreshed
                    // before the ROI itself is updated.
                    _videoDisplayControlVM.UpdateSelectedROIProperties(region);
                    _videoDisplayControlVM.UpdateROI(region);
                }
            }
        }

        /// <summary>
        /// Event handler for rotating region of interest
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">RotateRoutedEventArgs</param>
        private void ROIVideoDiagram_Rotate(object sender, Telerik.Windows.Controls.Diagrams.RotateRoutedEventArgs e)
        {
            foreach (IDiagramItem item in e.Items)
            {
                var region = (item.Content as IRegionOfInterestNode);
                if (region != null)
                {
                    // Rotation only needs the ROI updated, not the selected-properties refresh
                    // used on resize.
                    _videoDisplayControlVM.UpdateROI(region);
                }
            }
        }

        /// <summary>
        /// Event handler for dragging region of interest
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">DragRoutedEventArgs</param>
        private void ROIVideoDiagram_Drag(object sender, Telerik.Windows.Controls.Diagrams.DragRoutedEventArgs e)
        {
            foreach (IDiagramItem diagramItemConnection in e.Items)
            {
                var connection = diagramItemConnection as Telerik.Windows.Controls.RadDiagramConnection;
                if (connection != null)
                {
                    var regionOfInterestConnection = diagramItemConnection.Content as RegionOfInterestConnection;
                    if (regionOfInterestConnection != null)
                    {
                        // Copies each connection point from the diagram connection into the ROI
                        // connection by index, so both lists are expected to have at least this
                        // many entries.
                        for (int i = 0; i < connection.ConnectionPoints.Count; i++)
                        {
                            regionOfInterestConnection.ConnectionPoints[i] = connection.ConnectionPoints[i];
                        }

                        regionOfInterestConnection.StartPoint = connection.StartPoint;
                        // Only the end point is pulled back from the right and bottom edges. The
                        // start point is copied as it is.
                        regionOfInterestConnection.EndPoint = ValidateConnectorPoint(connection.EndPoint);
                    }
                }
                // Checked separately from the connection branch, so an item is updated whenever
                // its content is an ROI node.
                var regionOfInterest = diagramItemConnection.Content as IRegionOfInterestNode;
                if (regionOfInterest != null)
                {
                    _videoDisplayControlVM.UpdateROI(regionOfInterest);
                }
            }
        }

        /// <summary>
        /// Event handler for selection change region of interest
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void ROIVideoDiagram_PreviewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Added items are marked selected and removed items unselected. The null-conditional
            // makes this a no-op after Dispose.
            _videoDisplayControlVM?.UpdateSelectedROIs(e.AddedItems, true);
            _videoDisplayControlVM?.UpdateSelectedROIs(e.RemovedItems, false);
        }

        private void ManipulationService_ManipulationCompleted(object sender, ManipulationEventArgs e)
        {
            var newPosition = e.CurrentPosition;

            // preventing moving manipulator points outside the map
            if (newPosition.X < 0 || newPosition.Y < 0 ||
                newPosition.X > _videoDisplayControlVM.VideoWidth ||
                newPosition.Y > _videoDisplayControlVM.VideoHeight)
            {
                e.Cancel = true;

                return;
            }

            var confRoi = ((IDiagramItem)e.Connection).Content as RegionOfInterestConnection;
            if (confRoi != null)
            {
                // For a line, moving one end first copies the other end from the diagram
                // connection into the ROI, and also moves the diagram connection, so the two stay
                // matched.
                if (confRoi.RoiType == RoiType.Line)
                {
                    if (e.ManipulationPoint.Type == ManipulationPointType.StartPoint)
                    {
                        confRoi.EndPoint = e.Connection.EndPoint;
                        e.Connection.StartPoint = newPosition;
                    }
                    else if (e.ManipulationPoint.Type == ManipulationPointType.EndPoint)
                    {
                        confRoi.StartPoint = e.Connection.StartPoint;
                        e.Connection.EndPoint = newPosition;
                    }
                }

                // The ROI's own stored point is updated for every ROI type, lines included.
                if (e.ManipulationPoint.Type == ManipulationPointType.StartPoint)
                {
                    confRoi.StartPoint = newPosition;
                }
                else if (e.ManipulationPoint.Type == ManipulationPointType.EndPoint)
                {
                    confRoi.EndPoint = newPosition;
                }
                else if (e.ManipulationPoint.Type == ManipulationPointType.Connection &&
                        _manipulationService.PointIndex < confRoi.ConnectionPoints.Count)
                {
                    confRoi.ConnectionPoints[_manipulationService.PointIndex] = newPosition;
                }

                // Marks the ROI pixel set for recalculation and redraws the paused frame, so a
                // stopped video shows the new shape at once.
                confRoi.RegionOfInterest.IsRoiPixelsCalculationNeeded = true;
                _videoDisplayControlVM.UpdatePausedFrame();
            }
        }

        #endregion
        /// <summary>
        /// Create bitmap source from the Video Pane
        /// </summary>
        /// <returns>new bitmap source</returns>
        public BitmapSource GetBitmapSource()
        {
            BitmapSource source = null;
            try
            {
                if (_videoDisplayControlVM != null)
                {
                    // Renders the element stored as VisualElement on Loaded. It returns null after
                    // Dispose or if rendering throws.
                    source = Helper.CreateBitmapFromVisual(this._videoDisplayControlVM.VisualElement);
                }
                return source;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Get the Analysis Configuration
        /// </summary>
        /// <returns>tuple with Iframe and corresponding ROi configuration</returns>
        public Tuple<ImageFrame, RoiConfiguration> GetAnalysisConfiguration()
        {
            try
            {
                if (_videoDisplayControlVM != null)
                {
                    // Delegates to the view model, and yields null after Dispose or on any
                    // exception, so callers must handle null.
                    return _videoDisplayControlVM.GetAnalysisConfiguration();
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void UpdateControlSetting()
        {
            if (_videoDisplayControlVM != null)
            {
                _videoDisplayControlVM.UpdateControlSetting();
            }
        }

        public PaletteSettings GetPaletteSettings()
        {
            if (_videoDisplayControlVM != null && _videoDisplayControlVM.PaletteControlVM != null)
            {
                var paletteSettingVm = _videoDisplayControlVM.PaletteControlVM;
                // The five isotherm color settings are new default instances and are not read from
                // the palette view model. Only range, palette, inversion and split values come
                // from its current state.
                var isothermColorSettingsL1 = new IsothermColorSettings();
                var isothermColorSettingsL2 = new IsothermColorSettings();
                var isothermColorSettingsH1 = new IsothermColorSettings();
                var isothermColorSettingsH2 = new IsothermColorSettings();
                var isothermColorSettingsAt = new IsothermColorSettings();
                return new PaletteSettings(paletteSettingVm.PaletteState
                    , paletteSettingVm.PaletteRangeMin, paletteSettingVm.PaletteRangeMax,
                    paletteSettingVm.SelectedPalette, paletteSettingVm.IsPaletteInverted,
                    paletteSettingVm.PaletteSplitTop, paletteSettingVm.PaletteSplitMid,
                    isothermColorSettingsL1, isothermColorSettingsL2,
                    isothermColorSettingsH1, isothermColorSettingsH2, isothermColorSettingsAt);
            }
            else
            {
                return null;
            }
        }

        public RotationAndFlipInfo GetRotationAndFlipInformation()
        {
            if (_videoDisplayControlVM != null && _videoDisplayControlVM.VideoZoomControlVM != null)
            {
                var videoZoomControlVm = _videoDisplayControlVM.VideoZoomControlVM;
                // Passed in the order rotation, Y transform, then X transform.
                return new RotationAndFlipInfo(videoZoomControlVm.ImageRotation,
                    videoZoomControlVm.ImageTransformY,
                    videoZoomControlVm.ImageTransformX);
            }
            return null;
        }

        public float GetDisplayScale()
        {
            // Falls back to a scale of 3 when the view model or its zoom view model is missing,
            // for example after Dispose.
            return _videoDisplayControlVM?.VideoZoomControlVM?.ZoomedValue ?? 3f;
        }

        public void Dispose()
        {
            // The flag makes repeated calls no-ops.
            if (!this._disposed)
            {
                this._disposed = true;

                if (this._manipulationService != null)
                {
                    this._manipulationService.ManipulationCompleted -= ManipulationService_ManipulationCompleted;
                }

                // The timer is stopped before the view model is released, so no tick runs against
                // a disposed model.
                this.StopCsrTempUpdateTimer();

                if (this._videoDisplayControlVM != null)
                {
                    VideoZoomControlVM.ZoomDiagramRectChanged -= VideoZoomControlVM_ZoomDiagramRectChanged;
                    this._videoDisplayControlVM.MessageBoxRequest -= (sender, e) =>
                    {
                        ShowMessageBox(e);
                    };
                    // The view model is disposed and the field cleared last. Null checks elsewhere
                    // depend on this field being null afterwards.
                    this._videoDisplayControlVM.Dispose();
                    this._videoDisplayControlVM = null;
                }                
            }
        }
    }
}

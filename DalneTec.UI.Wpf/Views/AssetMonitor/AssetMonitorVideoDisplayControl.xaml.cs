/*
 * Hosts a live video pane with a temperature readout under the cursor, a draggable zoom selection
 * box and two diagrams that show regions of interest (ROIs) over the video. The constructor builds
 * a view model, subscribes it to the tag store, swaps in an AOI dragging service and listens for
 * manipulation-point edits. It also wires view-model events to ROI drawing and diagram zoom.
 * Pointer moves map screen positions to video pixels, and a 100 ms timer refreshes the reading at
 * the last mapped pixel. Each diagram edit recomputes that ROI's pixels in the view model, and
 * Dispose detaches all of this and disposes the view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Diagrams.Core;
using DalneTec.Common;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.DALTATO.Common;
using DalneTec.Tags;
using DalneTec.UI.Wpf.AOI;
using DalneTec.UI.Wpf.ViewModels.AssetMonitor;
using CommonServiceLocator;

namespace DalneTec.UI.Wpf.Views.AssetMonitor
{
    /// <summary>
    /// Interaction logic for AssetMonitorVideoDisplayControl.xaml
    /// </summary>
    public partial class AssetMonitorVideoDisplayControl : UserControl, IConfigurableView, IDisposable
    {
        #region Fields

        private AssetMonitorVideoDisplayControlViewModel _viewModel;
        private IDisposable _unsubscriber;
        private bool _disposed = false;

        private DALTATO.PresentationLayer.UIControlPlugins.AOIDraggingService _AOIDraggingService;
        private ManipulationPointService _manipulationService;

        /// <summary>
        /// Created once by StartCsrTempUpdateTimer, and only started and stopped by the pointer
        /// entering and leaving the video pane.
        /// </summary>
        private Timer _CsrTempUpdateTimer;
        /// <summary>
        /// Last video pixel under the pointer, written by MouseMove and read by the timer callback
        /// so the reading refreshes while the pointer stays still.
        /// </summary>
        private int _csrXCoordinate;
        private int _csrYCoordinate;

        private AdornerLayer _aLayer;
        private bool _mouseDown;
        /// <summary>
        /// Drag anchors for the zoom selection box: the pointer position and the box's
        /// Canvas.Left/Top, all captured on mouse down.
        /// </summary>
        private Point _mouseDownPos;
        private Point _startPoint;
        private double _originalLeft;
        private double _originalTop;
        private bool _isDragging;
        private Cursor _prevCursor;
        #endregion

        #region Public Method

        public void ChangeDeviceName(string deviceName)
        {
            // Does nothing when the name is unchanged, so the view model does not rebind to the
            // device it already uses.
            if (deviceName != ViewConfiguration.DeviceName)
            {
                ViewConfiguration.DeviceName = deviceName;
                _viewModel.UpdateDevice(deviceName);
            }
        }
 
        /// <summary>
        /// Ends a zoom-box drag and removes the first adorner found on the box, the one
        /// ZoomSelectionBox_MouseDown added.
        /// </summary>
        private void ClearAdorner()
        {
            _isDragging = false;
            if(this.ZoomSelectionBox != null)
            {
                UIElement _clickedShape = this.ZoomSelectionBox;
                _aLayer = AdornerLayer.GetAdornerLayer(_clickedShape);
                Adorner[] adorners = _aLayer.GetAdorners(_clickedShape);
                if (adorners != null)
                {
                    _aLayer.Remove(adorners[0]);
                }
            }
        }
        #endregion

        #region Constructor

        public AssetMonitorVideoDisplayControl(ViewConfiguration viewConfig)
        {
            // Must run first because the setup below uses the diagrams and other named elements
            // created from the XAML.
            InitializeComponent();

            ViewConfiguration = viewConfig;
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
            // Needs ViewConfiguration set just above, because it reads ViewId from it.
            InitializeVideoDisplayControl(viewConfig.DeviceName);
        }

        /// <summary>
        /// Initialize the Video Display Control with the output data
        /// </summary>
        /// <param name="deviceName"></param>
        private void InitializeVideoDisplayControl(string deviceName)
        {
            // Create new view model
            _viewModel = new AssetMonitorVideoDisplayControlViewModel(deviceName, ViewConfiguration.ViewId);
            // The ROI view model and the view model are handed the diagrams themselves, so they
            // must exist before any ROI is drawn or zoomed.
            AOIVideoDiagram.PreviewAdditionalContentActivated += OnPreviewAdditionalContentActivated;
            _viewModel.RoiVM.HostDiagram = AOIVideoDiagram;
            _viewModel.RoiProcessingDiagram = AOIProcessingDiagram;

            //Subscribing to tag store changes (updating live video display)
            var tagStore = ServiceLocator.Current.GetInstance<TagStore>();
            // The returned handle is kept so Dispose can end the tag store subscription.
            _unsubscriber = tagStore.Subscribe(_viewModel);
            // Registering this service replaces the diagram's dragging service, so drags can be
            // confined to the area that SetRestrictRect sets.
            _AOIDraggingService = new DALTATO.PresentationLayer.UIControlPlugins.AOIDraggingService(AOIVideoDiagram);
            AOIVideoDiagram.ServiceLocator.Register<IDraggingService>(_AOIDraggingService);
            _manipulationService = AOIVideoDiagram.ServiceLocator.GetService<IManipulationPointService>() as ManipulationPointService;
            // The handler reads the service's PointIndex, so it needs this concrete
            // ManipulationPointService and not just the interface.
            _manipulationService.ManipulationCompleted += _manipulationService_ManipulationCompleted;

            //Load control setting
            _viewModel.SettingConfig = EntityBase<ControlSettingsConfiguration>.ReadFromString(DeviceTagsPathHelper.CameraSettingsConfigurationPath);

            // Settings are loaded before the view model becomes the DataContext, so the first
            // bindings already see them.
            DataContext = _viewModel;

            RegisterEvents();

            // Only creates the timer; it starts when the pointer enters the video pane.
            StartCsrTempUpdateTimer();
            _viewModel.SetDisplaySettings();
        }

        private void RoiConfiguration_RoiConfigurationChanged(object sender, RoiConfigurationChangedEventArgs e)
        {
            if (e.RoiChangeType == RoiChangeType.Add)
            {
                DrawRoi(e.Roi);
            }
            else if (e.RoiChangeType == RoiChangeType.Remove)
            {
                RemoveRoi(e.Roi);
            }
        }

        /// <summary>
        /// Lets the diagram's additional content open only when the first context item is an ROI
        /// shape, and makes that shape the active one. Every other case is marked handled, which
        /// suppresses it.
        /// </summary>
        private void OnPreviewAdditionalContentActivated(object sender, AdditionalContentActivatedEventArgs e)
        {
            if (e.ContextItems != null)
            {
                RadDiagramItem diagramItem = e.ContextItems.FirstOrDefault() as RadDiagramItem;
                if (diagramItem != null)
                {
                    RegionOfInterestShape roi = diagramItem.DataContext as RegionOfInterestShape;
                    if (roi != null)
                    {
                        _viewModel.ActiveRoiShape = roi;
                        return;
                    }
                }
            }
            e.Handled = true;
        }
        #endregion

        #region Properties

        public ViewConfiguration ViewConfiguration { get; set; }
        #endregion

        #region Temperature and Cursor
        private void imgVideoPane_MouseEnter(object sender, MouseEventArgs e)
        {
            // The current cursor is saved so MouseLeave can restore it after the crosshair.
            _prevCursor = Cursor;
            Cursor = Cursors.Cross;
            _CsrTempUpdateTimer.Start();
            tbxCursor.Visibility = Visibility.Visible;
        }

        private void imgVideoPane_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                var p = Mouse.GetPosition(imgVideoPane);

                // Maps the pane position into the zoomed video window. For example, with ZoomX
                // 100, ZoomWidth 320 and a pane 640 wide, p.X 200 gives 100 + 200 × 0.5 = 200.
                var xCoordinate = Convert.ToInt32(_viewModel.ZoomX + p.X * (_viewModel.ZoomWidth / imgVideoPane.ActualWidth));
                // Clamps only the upper end, to the last column, since rounding at the right or
                // bottom edge can reach VideoWidth or VideoHeight.
                xCoordinate = (xCoordinate < _viewModel.VideoWidth) ? xCoordinate : _viewModel.VideoWidth - 1;
                var yCoordinate = Convert.ToInt32(_viewModel.ZoomY + p.Y * (_viewModel.ZoomHeight / imgVideoPane.ActualHeight));
                yCoordinate = (yCoordinate < _viewModel.VideoHeight) ? yCoordinate : _viewModel.VideoHeight - 1;
                _csrXCoordinate = xCoordinate;
                _csrYCoordinate = yCoordinate;
                // Temperatures are read from a row-major buffer. With VideoWidth 640, pixel (200,
                // 10) is index 10 × 640 + 200 = 6600.
                tbxTemperature.Text = _viewModel.GetTemperatureAt((yCoordinate * _viewModel.VideoWidth) + xCoordinate);
            }
            catch (Exception)
            {
            }
        }

        private void imgVideoPane_MouseLeave(object sender, MouseEventArgs e)
        {
            Cursor = _prevCursor;
            _CsrTempUpdateTimer.Stop();
            tbxCursor.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// System.Timers raises Elapsed on a pool thread, so the text box update is marshalled to
        /// the UI thread. The null check covers a tick that arrives after Dispose has cleared the
        /// view model.
        /// </summary>
        private void CsrTempUpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (_viewModel == null)
                {
                    return;
                }
                tbxTemperature.Text = _viewModel.GetTemperatureAt((_csrYCoordinate * _viewModel.VideoWidth) + _csrXCoordinate);

            }));
        }
        #endregion

        #region Resizable Adorner

        /// <summary>
        /// Adds a resizing adorner and records the drag anchors. Handling the event keeps the click
        /// from reaching the grid or diagram underneath.
        /// </summary>
        private void ZoomSelectionBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _aLayer = AdornerLayer.GetAdornerLayer(sender as Visual);
            _aLayer.Add(new DALTATO.PresentationLayer.UIControlPlugins.ResizingAdorner(sender as UIElement));
            _startPoint = e.GetPosition(ZoomGrid);
            _originalLeft = Canvas.GetLeft(sender as UIElement);
            _originalTop = Canvas.GetTop(sender as UIElement);
            _isDragging = true;
            e.Handled = true;
        }

        private void ZoomSelectionBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDragging)
            {
                Point p = Mouse.GetPosition(ZoomGrid);
                // Keeps the offset between the pointer and the box's corner. With start X 50,
                // original left 30 and pointer X 70, the new left is 70 − 20 = 50.
                double newTop = p.Y - (_startPoint.Y - _originalTop);
                double newLeft = p.X - (_startPoint.X - _originalLeft);
                double rectWidth = (sender as FrameworkElement).Width;
                double rectHeight = (sender as FrameworkElement).Height;

                // A move is applied only if the whole box stays inside the zoom grid, with left
                // and top strictly above zero; otherwise the box stays put.
                if (newLeft > 0 && (newLeft + rectWidth) <= _viewModel.ZoomGridWidth && newTop > 0 &&  (newTop + rectHeight) <= _viewModel.ZoomGridHeight)
                {
                    Canvas.SetTop(sender as UIElement, p.Y - (_startPoint.Y - _originalTop));
                    Canvas.SetLeft(sender as UIElement, p.X - (_startPoint.X - _originalLeft));
                }
            }
            e.Handled = true;
        }

        private void ZoomSelectionBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ClearAdorner();
            e.Handled = true;
            // The box position and size are scaled by 10 before being passed as the zoom
            // rectangle.
            _viewModel.UpdateZoom(Convert.ToInt32(Canvas.GetLeft(ZoomSelectionBox)*10), Convert.ToInt32(Canvas.GetTop(ZoomSelectionBox)*10), Convert.ToInt32(_viewModel.ZoomSelectionBoxWidth)*10, Convert.ToInt32(_viewModel.ZoomSelectionBoxHeight)*10);
        }

        /// <summary>
        /// A positive wheel delta zooms in, and zero or negative zooms out.
        /// </summary>
        private void ZoomGrid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                _viewModel.ZoomIn();
            }
            else
            {
                _viewModel.ZoomOut();
            }
        }
        #endregion

        #region Zoom

        private void UpdateDiagramZoom(Rect rectangleView)
        {
            // Pans only when the diagram's laid-out size, truncated to whole pixels, equals the
            // video size, so the rectangle's video coordinates line up with diagram coordinates.
            if ((int)AOIVideoDiagram.ActualHeight == _viewModel.VideoHeight && (int)AOIVideoDiagram.ActualWidth == _viewModel.VideoWidth)
            {
               AOIVideoDiagram.BringIntoView(rectangleView, false);
               AOIProcessingDiagram.BringIntoView(rectangleView, false);
            }
        }

        private void OnUpdateZoomDiagramRequest(object sender, Rect rectangleView)
        {
            UpdateDiagramZoom(rectangleView);
        }

        private void AOIVideoDiagram_ViewportChanged(object sender, PropertyEventArgs<Rect> e)
        {
            // Dragging is limited to the visible viewport, so ROIs cannot be dragged out of view.
            SetRestrictRect(e.NewValue);
        }

        private void AOIProcessingDiagram_Loaded(object sender, RoutedEventArgs e)
        {
            LoadRegionsOfInterest();
        }

        private void OnVideoPaneReset(object sender, EventArgs e)
        {
            LoadRegionsOfInterest();
        }

        private void SetRestrictRect(Rect rect)
        {
            if (_AOIDraggingService != null)
            {
                _AOIDraggingService.DragAllowedArea = rect;
            }
        }
        #endregion

        /// <summary>
        /// Every handler added here is removed in UnregisterEvents, which Dispose calls before
        /// disposing the view model.
        /// </summary>
        private void RegisterEvents()
        {
            _viewModel.RoiVM.ShapeComplete += RoiVM_ShapeComplete;
            _viewModel.UpdateZoomDiagramRequest += OnUpdateZoomDiagramRequest;
            _viewModel.DeviceConfiguration.RoiConfiguration.RoiConfigurationChanged += RoiConfiguration_RoiConfigurationChanged;
            _viewModel.VideoPaneReset += OnVideoPaneReset;
        }

        private void UnregisterEvents()
        {
            _viewModel.UpdateZoomDiagramRequest -= OnUpdateZoomDiagramRequest;
            _viewModel.VideoPaneReset -= OnVideoPaneReset;
            if (_viewModel.RoiVM != null)
            {
                _viewModel.RoiVM.ShapeComplete -= RoiVM_ShapeComplete;
            }
            if (_viewModel.DeviceConfiguration != null)
            {
                _viewModel.DeviceConfiguration.RoiConfiguration.RoiConfigurationChanged -= RoiConfiguration_RoiConfigurationChanged;
            }
        }

        #region IDisposable

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;

                // The tag store subscription ends first, so the view model gets no more tag
                // updates while it is being torn down.
                if (_unsubscriber != null)
                {
                    _unsubscriber.Dispose();
                    _unsubscriber = null;
                }
                if (_manipulationService != null)
                {
                    _manipulationService.ManipulationCompleted -= _manipulationService_ManipulationCompleted;
                }

                StopCsrTempUpdateTimer();

                //Dispose View Model
                if (_viewModel != null)
                {
                    // Must run while _viewModel is still set, because it removes handlers from the
                    // view model's members.
                    UnregisterEvents();
                    _viewModel.Dispose();
                    _viewModel = null;
                }
            }
        }
        #endregion

        #region Roi Methods

        /// <summary>
        /// Redraws every configured ROI, both when the processing diagram loads and when the view
        /// model resets the video pane. A list copy is iterated so the source collection is not
        /// enumerated while shapes are added.
        /// </summary>
        private void LoadRegionsOfInterest()
        {
            var rois = _viewModel.DeviceConfiguration.RoiConfiguration.Rois.ToList();
            foreach (var roi in rois)
            {
                DrawRoi(roi);
            }
        }

        /// <summary>
        /// Removal is skipped if the video diagram's graph source is not an RoiGraphSource.
        /// </summary>
        private void RemoveRoi(RegionOfInterest roi)
        {
            (AOIVideoDiagram.GraphSource as RoiGraphSource)?.RemoveRoi(roi);
        }

        private void DrawRoi(RegionOfInterest roi)
        {
            IRegionOfInterestNode roiNode;
            // Connection-type ROIs are drawn as diagram connections and all other ROI types as
            // shapes. Both are added through the graph source, so nothing is drawn if it is not an
            // RoiGraphSource.
            if (roi.RoiType.IsConnectionType())
            {
                roiNode = new RegionOfInterestConnection(roi);
            }
            else
            {
                roiNode = new RegionOfInterestShape(roi);
            }
            (AOIVideoDiagram.GraphSource as RoiGraphSource)?.AddRoi(roiNode);
        }

        /// <summary>
        /// When a newly drawn shape completes, its pixel set is computed from the final geometry.
        /// </summary>
        private void RoiVM_ShapeComplete(object sender, ShapeCompleteEventArgs e)
        {
            if (e.Shape != null)
            {
                _viewModel.CalculateRoiPixels(e.Shape.RegionOfInterest);
            }
        }

        /// <summary>
        /// Each resized ROI gets its pixels recomputed; other diagram items are ignored.
        /// </summary>
        private void AOIVideoDiagram_Resize(object sender, ResizeRoutedEventArgs e)
        {
            foreach (IDiagramItem diagramElement in e.Items)
            {
                IRegionOfInterestNode roiNode = diagramElement.Content as IRegionOfInterestNode;
                if(roiNode != null)
                {
                    _viewModel.CalculateRoiPixels(roiNode.RegionOfInterest);
                 }
            }
        }
        private void AOIVideoDiagram_Rotate(object sender, RotateRoutedEventArgs e)
        {
            foreach (IDiagramItem diagramElement in e.Items)
            {
                IRegionOfInterestNode roiNode = diagramElement.Content as IRegionOfInterestNode;
                if (roiNode != null)
                {
                    _viewModel.CalculateRoiPixels(roiNode.RegionOfInterest);
                }
            }
        }
        /// <summary>
        /// For a dragged connection, the start, end and intermediate points are copied from the
        /// diagram connection into the ROI model first, so the pixel recalculation below sees the
        /// new position.
        /// </summary>
        private void AOIVideoDiagram_Drag(object sender, DragRoutedEventArgs e)
        {
            foreach (IDiagramItem diagramElement in e.Items)
            {
                RadDiagramConnection connectModel = diagramElement as RadDiagramConnection;
                if (connectModel != null)
                {
                    RegionOfInterestConnection connection = diagramElement.Content as RegionOfInterestConnection;
                    if (connection != null)
                    {
                        connection.StartPoint = connectModel.StartPoint;
                        connection.EndPoint = connectModel.EndPoint;
                        connection.ConnectionPoints = new ObservableCollection<Point>(connectModel.ConnectionPoints);
                    }
                }

                IRegionOfInterestNode roiNode = diagramElement.Content as IRegionOfInterestNode;
                if (roiNode != null)
                {
                    _viewModel.CalculateRoiPixels(roiNode.RegionOfInterest);
                }
            }
        }

        private void _manipulationService_ManipulationCompleted(object sender, ManipulationEventArgs e)
        {
            Point point = e.ManipulationPoint.Position;

            // Edits that put a point outside the video are cancelled. The bounds are inclusive, 0
            // to VideoWidth and 0 to VideoHeight.
            if (point.X < 0 || point.Y < 0 || point.X > _viewModel.VideoWidth || point.Y > _viewModel.VideoHeight)
            {
                e.Cancel = true;
                return;
            }

            RegionOfInterestConnection connection = e.Connection.Content as RegionOfInterestConnection;
            if (connection != null)
            {
                if (connection.RoiType == RoiType.Directed)
                {
                    if (e.ManipulationPoint.Type == ManipulationPointType.StartPoint)
                    {
                        connection.EndPoint = point;
                        e.Connection.EndPoint = point;
                    }
                    else if (e.ManipulationPoint.Type == ManipulationPointType.EndPoint)
                    {
                        connection.StartPoint = point;
                        e.Connection.StartPoint = point;
                    }
                }

                if (e.ManipulationPoint.Type == ManipulationPointType.StartPoint)
                {
                    connection.StartPoint = point;
                }
                else if (e.ManipulationPoint.Type == ManipulationPointType.EndPoint)
                {
                    connection.EndPoint = point;
                }
                else if (e.ManipulationPoint.Type == ManipulationPointType.Custom)
                {
                    // For a custom (intermediate) point, the service's PointIndex picks the point
                    // to replace, and an index past the end of the list is ignored.
                    if (_manipulationService.PointIndex < connection.ConnectionPoints.Count)
                    {
                        connection.ConnectionPoints[_manipulationService.PointIndex] = point;
                    }
                }
                 
                // Pixels are recomputed after any edit to an ROI connection.
                _viewModel.CalculateRoiPixels(connection.RegionOfInterest);
            }
        }
        #endregion

        private void StartCsrTempUpdateTimer()
        {
            if (_CsrTempUpdateTimer == null)
            {
                // Set to 100 ms, so the cursor reading refreshes up to ten times a second while
                // the pointer is over the video.
                _CsrTempUpdateTimer = new Timer(100);
                _CsrTempUpdateTimer.Elapsed += CsrTempUpdateTimer_Elapsed;
            }
        }

        private void StopCsrTempUpdateTimer()
        {
            // Safe to call more than once, because the field is cleared after the timer is
            // disposed.
            if (_CsrTempUpdateTimer != null)
            {
                _CsrTempUpdateTimer.Stop();
                _CsrTempUpdateTimer.Elapsed -= CsrTempUpdateTimer_Elapsed;
                _CsrTempUpdateTimer.Dispose();
                _CsrTempUpdateTimer = null;
            }
        }


        /// <summary>
        /// Forwards to the view model, and does nothing once Dispose has cleared it.
        /// </summary>
        public void Initialise()
        {
            _viewModel?.Initialise();
        }

        public void UpdateControlSetting()
        {
            if (_viewModel != null)
            {
                _viewModel.UpdateControlSetting();
            }
        }
    }
}
